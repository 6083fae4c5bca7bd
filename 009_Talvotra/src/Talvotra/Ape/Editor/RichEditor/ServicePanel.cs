/*
 * A one-row TableLayoutPanel placed over an EditorTextBox that rebuilds itself as a find bar, a
 * find-and-replace bar or a go-to-line bar. _state records which layout is showing. The find and
 * replace show methods skip the rebuild when _state already matches, erasePanel resets it to None,
 * and the click handlers dispatch on it. The same label, box and button instances are reused in
 * every layout, with _bNext acting as Go in go-to mode. The search term is kept in _search and
 * refreshed on each search, so it carries over between shows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Talvotra.Ape.Editor.Controls;

namespace Talvotra.Ape.Editor.RichEditor
{
	/// <summary>
	/// Summary description for ServicePanel.
	/// </summary>
	class ServicePanel : TableLayoutPanel
	{
		#region Control initialization
		/// <summary>
		/// Compared by the show methods to skip rebuilding, reset to None by erasePanel, and read
		/// by the click handlers to choose between searching and going to a line.
		/// </summary>
		private EServicePanelState _state;

        Label _title;
        TextBox _text;
        Label _replace;
        TextBox _rtext;
        Button _bNext;
        Button _bPrev;
        Button _bReplace;
        Button _bReplaceAll;
        CheckBox _chMatchCase;

        public EServicePanelState State { get { return _state; } }

        public ServicePanel(RichTextBox textBox)
        {
            // The as cast yields null for a RichTextBox that is not an EditorTextBox, and the show
            // and search methods dereference _textbox, so callers must pass an EditorTextBox.
            _textbox = textBox as EditorTextBox;

            // InitializeComponent creates imageList, which the Next and Previous buttons below
            // take their arrow images from, so it has to run first.
            InitializeComponent();
            Padding = new Padding(0);
            UITools.SetGoodFont(this);
            // Shrinks the font to 80% of the size SetGoodFont chose; the child controls created
            // afterwards inherit it.
            Font = new Font(Font.FontFamily, Font.Size * 0.8f);

            _title = new Label();
            _title.TextAlign = ContentAlignment.MiddleCenter;
            _title.Dock = DockStyle.Fill;

            _text = new TextBox();
            _text.Dock = DockStyle.Fill;
            // Pressing Return in the search box runs the same action as the Next button, through
            // _text_KeyDown.
            _text.KeyDown += new KeyEventHandler(_text_KeyDown);

            _replace = new Label();
            _replace.TextAlign = ContentAlignment.MiddleCenter;
            _replace.Dock = DockStyle.Fill;

            _rtext = new TextBox();
            _rtext.Dock = DockStyle.Fill;

            _bNext = new Button();
            _bNext.Dock = DockStyle.Fill;
            _bNext.FlatStyle = FlatStyle.Popup;
            _bNext.Cursor = Cursors.Hand;
			_bNext.TextAlign = ContentAlignment.MiddleRight;
            _bNext.ImageList = imageList;
            // Indexes 0 and 1 are the bitmaps keyed next.bmp and prev.bmp in InitializeComponent.
            _bNext.ImageIndex = 0;
            _bNext.ImageAlign = ContentAlignment.MiddleLeft;
            _bNext.Click += new EventHandler(_bNext_Click);

            _bPrev = new Button();
            _bPrev.Dock = DockStyle.Fill;
            _bPrev.FlatStyle = FlatStyle.Popup;
            _bPrev.Cursor = Cursors.Hand;
			_bPrev.TextAlign = ContentAlignment.MiddleRight;
            _bPrev.ImageList = imageList;
            _bPrev.ImageIndex = 1;
            _bPrev.ImageAlign = ContentAlignment.MiddleLeft;
            _bPrev.Click += new EventHandler(_bPrev_Click);

            _bReplace = new Button();
            _bReplace.Dock = DockStyle.Fill;
            _bReplace.FlatStyle = FlatStyle.Popup;
            _bReplace.Cursor = Cursors.Hand;
			_bReplace.TextAlign = ContentAlignment.MiddleRight;
            _bReplace.Click += new EventHandler(_bReplace_Click);

            _bReplaceAll = new Button();
            _bReplaceAll.Dock = DockStyle.Fill;
            _bReplaceAll.FlatStyle = FlatStyle.Popup;
            _bReplaceAll.Cursor = Cursors.Hand;
			_bReplaceAll.TextAlign = ContentAlignment.MiddleRight;
            _bReplaceAll.Click += new EventHandler(_bReplaceAll_Click);

            _chMatchCase = new CheckBox();
            _chMatchCase.Dock = DockStyle.Fill;
            _chMatchCase.Cursor = Cursors.Hand;
            _chMatchCase.FlatStyle = FlatStyle.Popup;

            // Focus entering the panel moves straight to the search box.
            Enter += new EventHandler(ServicePanel_Enter);
        }

        void ServicePanel_Enter(object sender, EventArgs e)
        {
            _text.Focus();
        }

        public void showFindPanel()
        {
            // The panel is rebuilt only when switching from another layout; calling this again
            // while in Find mode just refreshes the text and focus.
            if (EServicePanelState.Find != _state)
            {
                SuspendLayout();
                erasePanel();
                ColumnCount = 5;
                RowCount = 1;
                RowStyles.Add(new RowStyle(SizeType.Percent, 100.0f));
                ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,  40.0f));
                ColumnStyles.Add(new ColumnStyle(SizeType.Percent,   20));
                ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,  64));   // Next
                ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,  84));  // Prev
                ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));   // Match

                _title.Text     = "Find:";
                _bNext.Text     = "Next";
                _bPrev.Text     = "Previous";
                _chMatchCase.Text  = "Match case";

                // The controls fill the five columns left to right in the order they are added:
                // label, search box, Next, Previous and Match case.
                Controls.Add(_title);
                Controls.Add(_text);
                Controls.Add(_bNext);
                Controls.Add(_bPrev);
                Controls.Add(_chMatchCase);
                ResumeLayout();
            }

            Visible = true;
            // With no earlier search, a selection under 40 characters seeds the box, trimmed.
            // Otherwise the last search term is restored, so a new selection is not used once a
            // term has been set.
            if (string.IsNullOrEmpty(_search))
            {
                string txt = _textbox.SelectedText;
                if (!string.IsNullOrEmpty(txt) && txt.Length < 40)
                {
                    _search = txt.Trim();
                    _text.Text = _search;
                }
            }
            else
				_text.Text = _search;
            _text.Focus();
            _state = EServicePanelState.Find;
        }

        public void showReplacePanel()
        {
            if (EServicePanelState.Replace != _state)
            {
                SuspendLayout();
                erasePanel();
                // The Previous button is not placed in this layout, so reverse search in Replace
                // mode is reachable only through findPrev.
                ColumnCount = 9;
                RowCount = 1;
                RowStyles.Add(new RowStyle(SizeType.Percent, 100.0f));
                ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,  40.0f));
                ColumnStyles.Add(new ColumnStyle(SizeType.Percent,   15));
                ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,  60.0f));
                ColumnStyles.Add(new ColumnStyle(SizeType.Percent,   15.0f));
                ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,  60));
                ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,  64));   // Next
                ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,  82));   // Replace
                ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,  90));   // All

                _title.Text         = "Find:";
                _replace.Text       = "Replace:";
                _bNext.Text         = "Next";
                _bPrev.Text         = "Previous";
                _bReplace.Text      = "Replace";
                _bReplaceAll.Text   = "Replace All";
                _chMatchCase.Text   = "Match case";

                Controls.Add(_title);
                Controls.Add(_text);
                Controls.Add(_replace);
                Controls.Add(_rtext);
                Controls.Add(_bNext);
                Controls.Add(_bReplace);
                Controls.Add(_bReplaceAll);
                Controls.Add(_chMatchCase);
                ResumeLayout();
            }

            Visible = true;
            if (string.IsNullOrEmpty(_search))
            {
                string txt = _textbox.SelectedText;
                if (!string.IsNullOrEmpty(txt) && txt.Length < 40)
                {
                    _search = txt.Trim();
                    _text.Text = _search;
                }
            }
            else
				_text.Text = _search;
            _text.Focus();
            _state = EServicePanelState.Replace;
        }

        public void showGotoPanel()
        {
            // There is no state check here, so the go-to layout is rebuilt on every call and the
            // line box is always refilled.
            SuspendLayout();
            erasePanel();
            RowCount = 1;
            ColumnCount = 4;
            RowStyles.Add(new RowStyle(SizeType.Percent, 160.0f));
            ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,  40.0f));
            ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,  64));
            ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,  64));  // Go
            ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            _title.Text     = "Line:";
            // GetLineFromCharIndex is zero-based and gives the line the caret is on.
            _text.Text      = _textbox.GetLineFromCharIndex(_textbox.SelectionStart).ToString();
            // _bNext doubles as the Go button; _bNext_Click sends it to gotoLine while _state is
            // Goto.
            _bNext.Text     = "Go to";

            Controls.Add(_title);
            Controls.Add(_text);
            Controls.Add(_bNext);

            Visible = true;
            ResumeLayout();
            _text.Focus();
            _state = EServicePanelState.Goto;
        }

        #endregion
        #region Search and replace functionality

        /// <summary>
        /// Lets the owner run Next or Previous without a click; the handlers ignore sender and
        /// args, so passing nulls works.
        /// </summary>
        public void findNext()
        {
            _bNext_Click(null, null);
        }

        public void findPrev()
        {
            _bPrev_Click(null, null);
        }

        #endregion
        # region Events
        private void _bNext_Click(object sender, EventArgs e)
        {
            // Next searches forward in both the find and replace modes and jumps to the typed line
            // in go-to mode; in any other state it does nothing.
            if (EServicePanelState.Find == _state || EServicePanelState.Replace == _state)
                findText(false);
            else if (EServicePanelState.Goto == _state)
                gotoLine();
        }

        private void _bPrev_Click(object sender, EventArgs e)
        {
            // Previous applies only to the search modes; in go-to mode it is ignored.
            if (EServicePanelState.Find == _state || EServicePanelState.Replace == _state )
                findText(true);
        }

        private void _bReplace_Click(object sender, EventArgs e)
        {
            // Replace changes the selection only when it currently equals the search term, so the
            // first click on an unmatched selection just moves to the next match.
            replaceText();
            findNext();
        }

        private void _bReplaceAll_Click(object sender, EventArgs e)
        {
            // After the first replace and search, the loop keeps replacing and searching forward.
            // When Find fails, findText restores the earlier selection, and the loop ends once
            // replaceText sees a selection that differs from the search term.
            replaceText();
            findNext();
            while (replaceText())
            {
                findNext();
            }
        }

        #endregion
        #region Help methods

        private ImageList imageList;
        private EditorTextBox _textbox;
        /// <summary>
        /// The last trimmed search text, set by findText and by seeding from the selection; it is
        /// kept while the panel is hidden and between modes.
        /// </summary>
        private string _search;

        public void hidePanel()
        {
            // Hiding keeps the controls and _state, so reopening the same find or replace mode
            // skips the rebuild.
            Visible = false;
        }

        void erasePanel()
        {
            // Controls.Clear detaches the children without disposing them, and the fields keep
            // them for reuse in the next layout. Resetting to None is what makes the next show
            // method rebuild.
            if (EServicePanelState.None != _state)
            {
                Controls.Clear();
                ColumnStyles.Clear();
                _state = EServicePanelState.None;
            }
        }

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Creates imageList from the resources for ServicePanel, treating white as transparent and
        /// keying the two images next.bmp and prev.bmp.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServicePanel));
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.White;
            this.imageList.Images.SetKeyName(0, "next.bmp");
            this.imageList.Images.SetKeyName(1, "prev.bmp");
            this.ResumeLayout(false);

        }

        private bool replaceText()
        {
			// The comparison is chosen from the same checkbox that sets the MatchCase flag in
			// findText.
			StringComparison StringComparison = _chMatchCase.Checked ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			// Returns true only after replacing a selection equal to _search; the replacement is
			// the replace box's text as typed, without trimming.
			if (!string.IsNullOrEmpty(_textbox.SelectedText) && string.Compare(_textbox.SelectedText, _search, StringComparison) == 0)
			{
                _textbox.SelectedText = _rtext.Text;
                return true;
            }
			return false;
        }

        void _text_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyData includes modifier keys, so only a bare Return triggers Next; setting Handled
            // stops the box from processing the key further.
            if (Keys.Return == e.KeyData)
            {
                _bNext_Click(sender, e);
                e.Handled = true;
            }
        }

        private void findText(bool reverse)
        {
            // The selection is saved so it can be restored when nothing is found.
            int selectionStart = _textbox.SelectionStart;
            int selectionLength = _textbox.SelectionLength;

            // The term is re-read and trimmed on every search, so edits to the box take effect on
            // the next search.
            _search = _text.Text.Trim();
			RichTextBoxFinds searchOptions = RichTextBoxFinds.None;

            // Starting one character past a selection skips the current match so Next moves on; with
            // no selection or at the end of the text there is nothing to skip.
            int searchStart = _textbox.SelectionStart + (_textbox.SelectionLength == 0 || _textbox.SelectionStart == _textbox.TextLength ? 0 : 1);
			int searchEnd = _textbox.TextLength;

			if (_chMatchCase.Checked)
                searchOptions |= RichTextBoxFinds.MatchCase;

			// Reverse search covers 0 up to the selection start and finds the nearest match before
			// the current selection; e.g. with the selection starting at 120, the range is 0 to
			// 120.
			if (reverse)
            {
                searchOptions |= RichTextBoxFinds.Reverse;
				searchStart = 0;
				searchEnd = _textbox.SelectionStart;
			}

			// RichTextBox.Find selects the match and returns its index, or -1 when the range holds
			// no match.
			int foundIndex = _textbox.Find(_search, searchStart, searchEnd, searchOptions);

            if (foundIndex >= 0)
            {
                // Focus returns to the search box so that Return repeats the search.
                _text.Focus();
                return;
            }

            // On a miss, the previous selection is put back.
            _textbox.SelectionStart = selectionStart;
            _textbox.SelectionLength = selectionLength;
            _text.Focus();
        }

        private void gotoLine()
        {
            int line;
            // Non-numeric text is ignored and the panel stays open.
            if (int.TryParse(_text.Text, out line))
            {
                try
                {
                    // An out-of-range line from GotoLine is swallowed, leaving the panel open for
                    // another try.
                    _textbox.GotoLine(line);
                }
                catch (ArgumentOutOfRangeException)
                {
                    return;
                }
                
                // After a successful jump, the hosting EditorTab, if there is one, gets EscapeKey;
                // any other parent gets no call.
                EditorTab tab = Parent as EditorTab;
                if(null != tab)
                    tab.EscapeKey();
            }
        }
        #endregion
    }
}
