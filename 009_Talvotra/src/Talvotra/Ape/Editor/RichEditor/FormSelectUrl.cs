using System.Collections.Generic;
using System.Windows.Forms;

namespace Talvotra.Ape.Editor.RichEditor
{
    /// <summary>
    /// Lets the user pick one of the site's URLs; SelectedUrlIndex is the index given to AddUrl for
    /// the chosen line, or -1.
    /// </summary>
    internal class FormSelectUrl : Form
    {
        private readonly ListBox list = new ListBox();
        private readonly List<int> indexes = new List<int>();

        public FormSelectUrl()
        {
            Text = "Select URL";
            StartPosition = FormStartPosition.CenterParent;
            list.Dock = DockStyle.Fill;
            list.DoubleClick += delegate { DialogResult = DialogResult.OK; Close(); };
            Controls.Add(list);
        }

        public void AddUrl(string display, string url, int idx)
        {
            list.Items.Add(display);
            indexes.Add(idx);
        }

        public int SelectedUrlIndex
        {
            get { return list.SelectedIndex < 0 ? -1 : indexes[list.SelectedIndex]; }
        }
    }
}
