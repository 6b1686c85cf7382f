/*
 * Lazily created single ChartController that builds line chart frames after turning on visual
 * styles and runs a given form as the application's message loop.
 */
using System.Windows.Forms;

namespace ChartLib.Controller
{
    public class ChartController
    {
        private static ChartController instance = null;

        private ChartController()
        {
        }

        public static ChartController getInstance()
        {
            if (instance == null)
            {
                instance = new ChartController();
            }

            return instance;
        }

        public Elements.LineChartFrame buildLineChartFrame()
        {
            Application.EnableVisualStyles();
            Elements.LineChartFrame chartFrame = new Elements.LineChartFrame();
            return chartFrame;
        }

        public void show(Form f)
        {
            // Application.Run blocks until the form closes, so show returns only after that.
            Application.Run(f);
        }

        static void Main(string[] args)
        {
        }
    }
}
