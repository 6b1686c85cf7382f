using System;
using System.Windows.Forms;

namespace ProteomicsTools.TestApplication
{
    /// <summary>
    /// Start of the LPPID to CLPPID column tool: shows the TestApplication form.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new TestApplication());
        }
    }
}
