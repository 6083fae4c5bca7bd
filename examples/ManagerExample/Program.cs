using System;
using System.Windows.Forms;

namespace ManagerExample
{
    static class Program
    {
        /// <summary>
        /// Start in the program's folder (the plug-ins read their settings files from the working
        /// directory) with TALVOTRA_APPHOST_CONFIG naming the IIS configuration.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
