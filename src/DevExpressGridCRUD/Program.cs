using System;
using System.Windows.Forms;

namespace DevExpressGridCRUD
{
    internal static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment for COM-based features such as the
        /// clipboard and common dialogs.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This must run before any window is created, or it throws.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new TestUltimateGridForm());
        }
    }
}
