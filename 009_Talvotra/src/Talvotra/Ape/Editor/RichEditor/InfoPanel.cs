/*
 * Shows a read-only, colour-coded message strip above a neighbouring control. The strip pushes
 * that control down and shrinks it by the strip height plus a 4-pixel gap, and the shift is undone
 * when the strip is hidden. Enabled doubles as the "currently shown" flag: HideInfo moves the
 * neighbour back only when it is set. ShowInfo calls HideInfo first, so the neighbour is restored
 * using the old height before the new one is applied. The panel's width follows the neighbour
 * through the neighbour's Resize event.
 */
using System;
using System.Windows.Forms;

using Talvotra.Ape.Editor.Controls;

namespace Talvotra.Ape.Editor.RichEditor
{
    internal class InfoPanel : TableLayoutPanel
    {
        private readonly Control _neighbour;

        private TextBox _textBox;

        public InfoPanel(Control neighbour)
        {
            _neighbour = neighbour;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Visible = false;
            this.Enabled = false;

            this.Name = "_infoPanel";
            this.Padding = new System.Windows.Forms.Padding(0);
            this.Margin = new System.Windows.Forms.Padding(0);

            _neighbour.Resize += new System.EventHandler(_neighbour_Resize);
            UITools.SetGoodFont(this);

            _textBox = new TextBox();
            _textBox.ReadOnly = true;
            _textBox.Multiline = true;
            _textBox.Margin = new System.Windows.Forms.Padding(0);
            _textBox.Padding = new System.Windows.Forms.Padding(2);

            _textBox.Dock = DockStyle.Fill;
            _textBox.ScrollBars = ScrollBars.Vertical;
            _textBox.TabStop = false;
        }

        private void _neighbour_Resize(object sender, EventArgs e)
        {
            this.Width = _neighbour.Width;
        }

        public void ShowInfo(string text, EInfoType infoType)
        {
            HideInfo();

            this.SuspendLayout();

            // Height must be set before ResizeNieghbour runs, because that method reads it to
            // decide how far to move and shrink the neighbour.
            this.Height = CalculateHeight(text);
            ResizeNieghbour();

            this.Controls.Clear();

            ColumnStyles.Clear();

            ColumnCount = 1;
            RowCount = 1;
            RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));


            this.Controls.Add(_textBox);

            _textBox.Text = text;

            switch (infoType)
            {
                case EInfoType.INFO:
                    _textBox.BackColor = System.Drawing.Color.LightGreen;
                    break;
                case EInfoType.WARNING:
                    _textBox.BackColor = System.Drawing.Color.FromArgb(255, 255, 206, 83);
                    break;
                case EInfoType.ERROR:
                // ERROR and any unlisted type fall through to pink.
                default:
                    _textBox.BackColor = System.Drawing.Color.Pink;
                    break;
            }

            this.Visible = true;
            this.Enabled = true;

            this.ResumeLayout();
        }

        /// <summary>
        /// Trims the text, counts the newline-separated lines with a cap of five, multiplies by the
        /// font height and adds 6 pixels. For example, "a\nb\n" trims to two lines, so with a
        /// 13-pixel font the height is 2*13+6 = 32.
        /// </summary>
        private int CalculateHeight(string s)
        {
            s = s.Trim();
            int numLines = s.Split(new char[] { '\n' }).Length;
            if (numLines > 5)
            {
                numLines = 5;
            }
            return numLines * this.FontHeight + 6;
        }

        private void ResizeNieghbour()
        {
            this.Size = new System.Drawing.Size(_neighbour.Width, this.Height);

            _neighbour.Location = new System.Drawing.Point(0, _neighbour.Location.Y + this.Height + 4);
            _neighbour.Size = new System.Drawing.Size(_neighbour.Width, _neighbour.Height - this.Height - 4);
        }

        public void HideInfo()
        {
            if (this.Enabled)
            {
                // This reverses exactly the move made in ResizeNieghbour, so it depends on Height
                // being unchanged since the strip was shown.
                _neighbour.Location = new System.Drawing.Point(0, _neighbour.Location.Y - this.Height - 4);
                _neighbour.Size = new System.Drawing.Size(_neighbour.Width, _neighbour.Height + this.Height + 4);

                this.Visible = false;
                this.Enabled = false;
            }
        }
    }
}
