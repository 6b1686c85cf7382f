using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ChartLib.Elements;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using ZedGraph;

namespace ChartLib.PDF
{
    /// <summary>
    /// Collects chart panes and writes them into one PDF: each pane is drawn at its own size and
    /// the panes are laid out left to right and top to bottom, a new page starting when the
    /// page is full.
    /// </summary>
    public class PDFBuilder
    {
        /// <summary>
        /// Space in points around and between the charts.
        /// </summary>
        private const double MARGIN = 20;

        /// <summary>
        /// Size used for a pane that has not been laid out yet.
        /// </summary>
        private const int DEFAULT_PANE_SIZE = 400;

        private readonly string title;
        private readonly string author;
        private double pageWidth = 842;
        private double pageHeight = 595;
        private readonly List<GraphPane> panes = new List<GraphPane>();

        public PDFBuilder(string title, string author)
        {
            this.title = title;
            this.author = author;
        }

        /// <summary>
        /// Page size in points.
        /// </summary>
        public void setPageSize(double width, double height)
        {
            pageWidth = width;
            pageHeight = height;
        }

        public void add(GraphPane pane)
        {
            if (pane != null)
            {
                panes.Add(pane);
            }
        }

        public void build(string path)
        {
            using (PdfDocument document = new PdfDocument())
            {
                document.Info.Title = title;
                document.Info.Author = author;

                PdfPage page = null;
                XGraphics graphics = null;
                double x = MARGIN, y = MARGIN, rowHeight = 0;
                foreach (GraphPane pane in panes)
                {
                    int width = pane.Rect.Width >= 50 ? (int)pane.Rect.Width : DEFAULT_PANE_SIZE;
                    int height = pane.Rect.Height >= 50 ? (int)pane.Rect.Height : DEFAULT_PANE_SIZE;
                    // A chart larger than the page is scaled down to fit.
                    double scale = Math.Min(1, Math.Min((pageWidth - 2 * MARGIN) / width, (pageHeight - 2 * MARGIN) / height));
                    double drawWidth = width * scale, drawHeight = height * scale;

                    if (page != null && x + drawWidth > pageWidth - MARGIN)
                    {
                        x = MARGIN;
                        y += rowHeight + MARGIN;
                        rowHeight = 0;
                    }
                    if (page == null || y + drawHeight > pageHeight - MARGIN)
                    {
                        if (graphics != null)
                        {
                            graphics.Dispose();
                        }
                        page = document.AddPage();
                        page.Width = XUnit.FromPoint(pageWidth);
                        page.Height = XUnit.FromPoint(pageHeight);
                        graphics = XGraphics.FromPdfPage(page);
                        x = MARGIN;
                        y = MARGIN;
                        rowHeight = 0;
                    }

                    using (Bitmap bitmap = ImageExportPanel.getImage(pane, width, height))
                    using (MemoryStream stream = new MemoryStream())
                    {
                        bitmap.Save(stream, ImageFormat.Png);
                        stream.Position = 0;
                        using (XImage image = XImage.FromStream(stream))
                        {
                            graphics.DrawImage(image, x, y, drawWidth, drawHeight);
                        }
                    }
                    x += drawWidth + MARGIN;
                    rowHeight = Math.Max(rowHeight, drawHeight);
                }
                if (graphics != null)
                {
                    graphics.Dispose();
                }
                // A PDF needs at least one page, so an empty report gets a blank one.
                if (document.PageCount == 0)
                {
                    PdfPage blank = document.AddPage();
                    blank.Width = XUnit.FromPoint(pageWidth);
                    blank.Height = XUnit.FromPoint(pageHeight);
                }
                document.Save(path);
            }
        }
    }
}
