/*
 * Entry point: enables visual styles, then runs MainWindow as the main form until it closes.
 */
using System;
using System.Windows.Forms;

namespace SelsaRa
{
    internal static class _Main
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainWindow());
        }
    }
}
