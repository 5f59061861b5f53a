/*
 * Starts the program by creating the main form, keeping it in MainForm and running its message
 * loop.
 */
namespace NRAR.RestAPI.Server
{
    using System;
    using System.Windows.Forms;

    public static class Program
    {
        public static frmMain MainForm;

        [STAThread]
        public static void Main()
        {
            MainForm = new frmMain();
            Application.Run(MainForm);
        }
    }
}
