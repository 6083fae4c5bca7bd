using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Talvotra.Manager.Lib
{
    public class UITools
    {
        /// <summary>
        /// Asks whether to reload after an outside change; reload runs on Yes.
        /// </summary>
        public static void RequestReloadMessageBox(Control owner, string message, EventHandler reload)
        {
            if (MessageBox.Show(owner, message + "\nReload it and lose your changes?", "Reload",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                reload(owner, EventArgs.Empty);
        }

        /// <summary>
        /// Uses Verdana at size 9 when it is installed, otherwise Microsoft Sans Serif at size 8.
        /// </summary>
        public static void SetGoodFont(Control control)
        {
            if (control == null) return;
            string fn = "Microsoft Sans Serif";
            int fs = 8;
            InstalledFontCollection ifc = new InstalledFontCollection();
            foreach (FontFamily f in ifc.Families)
            {
                if (f.Name.Equals("Verdana"))
                {
                    fn = f.Name;
                    fs = 9;
                    break;
                }
            }
            control.Font = new Font(fn, fs);
        }
    }
}
