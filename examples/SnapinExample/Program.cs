using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Talvotra.Ape.Manager;

namespace SnapinExample
{
    static class Program
    {
        /// <summary>
        /// Registers the snap-in as the installer does (002 SnapinRegistrator, in the administration.config
        /// beside the applicationHost.config TALVOTRA_APPHOST_CONFIG names), then shows its page.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            string editor = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Talvotra.Ape.Editor.dll");
            new SnapinRegistrator().Register(AssemblyName.GetAssemblyName(editor).Version.ToString());
            Application.Run(new MainForm(SnapinHost.LoadProvider()));
        }
    }
}
