/*
 * Starts the emulator. It turns on visual styles and sets controls to GDI text rendering before
 * any window exists, then runs the main window's message loop until that window closes.
 */
using System;
using System.Windows.Forms;

namespace lorreVik
{
    static class Program
    {
        /// <summary>
        /// Точка входа: главное окно эмулятора.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}
