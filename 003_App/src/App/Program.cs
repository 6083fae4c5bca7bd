using System;
using System.Windows.Forms;
using App.SiteTree;
using Talvotra.Ape.Editor.Controls;

namespace App
{
    static class Program
    {
        /// <summary>
        /// Shows the EULA until it is accepted, then the site tree window (or, with file arguments,
        /// a bare editor). The window's constructor closes it when it cannot start, and a closed
        /// form is not run.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // An unreadable flag counts as not accepted, so the EULA is shown again.
            bool accepted = false;
            try { accepted = FormEULA.checkEULAAccepted(); }
            catch (Exception) { }
            if (!accepted)
            {
                using (FormEULA eula = new FormEULA())
                {
                    if (eula.ShowDialog() != DialogResult.Yes)
                        return;
                }
                try { FormEULA.acceptEULA(); }
                catch (Exception) { }
            }

            MainForm form = new MainForm(args);
            if (!form.IsDisposed)
                Application.Run(form);
        }
    }
}
