using System.Drawing;

namespace GuiTemplates
{
    /// <summary>
    /// The colours of the product's look. The blue and the red are the link and active-link
    /// colours that the designer files give; the others are plain colours, distinct from each
    /// other.
    /// </summary>
    public static class TemplateColors
    {
        public static readonly Color TELVOTRO_BLUE = Color.FromArgb(43, 152, 212);
        public static readonly Color TELVOTRO_RED = Color.FromArgb(194, 41, 42);
        public static readonly Color TELVOTRO_GREEN = Color.FromArgb(46, 160, 67);
        public static readonly Color TELVOTRO_TURQOISE = Color.FromArgb(0, 168, 168);
        public static readonly Color BGS_GREY = Color.FromArgb(128, 128, 128);
        public static readonly Color BGS_RED = Color.FromArgb(220, 0, 0);
        /// <summary>Thin separating lines and panel borders.</summary>
        public static readonly Color BORDER_LIGHT = Color.FromArgb(210, 210, 210);
        /// <summary>Background of a selected element, such as the chosen menu button.</summary>
        public static readonly Color SELECTIONCOLOR = Color.FromArgb(226, 239, 250);
        /// <summary>Background of an input that still needs a value.</summary>
        public static readonly Color UI_ELEMENT_WARNING_YELLOW = Color.FromArgb(255, 243, 160);
    }
}
