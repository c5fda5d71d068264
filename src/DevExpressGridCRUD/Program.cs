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
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // This must run before any window is created, or it throws.
            Application.SetCompatibleTextRenderingDefault(false);
            // The argument MainForm opens the schema-driven screen instead of the test form.
            if (args.Length > 0 && args[0] == "MainForm")
                Application.Run(new MainForm());
            else
                Application.Run(new TestUltimateGridForm());
        }
    }
}
