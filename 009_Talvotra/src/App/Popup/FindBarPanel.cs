/*
 * A find, replace and go-to-line bar docked over an editor's RichTextBox, built as a one-row
 * TableLayoutPanel. ShowFindBar and ShowReplaceBar rebuild the columns and child controls only
 * when the mode changes, then seed the find box from a short selection or from the remembered
 * search text. The buttons, the Enter key and the public FindNext/FindPrevious wrappers all route
 * through the click handlers, which branch on mode. Searches run through RichTextBox.Find, which
 * selects the match, and replacement acts on that selection.
 */
namespace App.Popup
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Talvotra.Ape.Editor.Controls;

	internal class FindBarPanel : TableLayoutPanel
	{
		/// <summary>
		/// Current layout; None means no controls are attached. The Show methods and ResetLayout
		/// set it, and the handlers branch on it.
		/// </summary>
		private Mode mode;
		private readonly Label findLabel;
		private readonly TextBox findTextBox;
		private readonly Label replaceLabel;
		private readonly TextBox replaceTextBox;
		private readonly Button findNextButton;
		private readonly Button findPreviousButton;
		private readonly Button replaceButton;
		private readonly Button replaceAllButton;
		private readonly CheckBox matchCaseCheckBox;
		/// <summary>
		/// Created in InitializeComponent, so it must exist before the constructor assigns it to
		/// the two find buttons.
		/// </summary>
		private ImageList imageList;
		private IContainer components;
		/// <summary>
		/// The editor being searched, passed in by the caller; the panel reads and changes its
		/// selection but never replaces it.
		/// </summary>
		private readonly RichTextBox textBox;
		/// <summary>
		/// Last search string, stored trimmed; it is kept across hides and shows and is what
		/// ReplaceSelection compares against, not the find box's live text.
		/// </summary>
		private string searchText;

		/// <summary>
		/// Read-only view of the current mode.
		/// </summary>
		public Mode State
		{
			get
			{
				return mode;
			}
		}
		public FindBarPanel(RichTextBox textBox)
		{
			this.textBox = textBox;
			// Must run before the buttons are built, otherwise their ImageList would be null and
			// ImageIndex would show nothing.
			InitializeComponent();

			this.Padding = new Padding(0);
			UITools.SetGoodFont(this);
			// Scales whatever font the previous call set to 80%, so a 10pt font becomes 8pt.
			this.Font = new Font(this.Font.FontFamily, this.Font.Size * 0.8f);

			findLabel = new Label();
			findLabel.TextAlign = ContentAlignment.MiddleCenter;
			findLabel.Dock = DockStyle.Fill;

			findTextBox = new TextBox();
			findTextBox.Dock = DockStyle.Fill;
			findTextBox.KeyDown += new KeyEventHandler(OnFindTextKeyDown);

			replaceLabel = new Label();
			replaceLabel.TextAlign = ContentAlignment.MiddleCenter;
			replaceLabel.Dock = DockStyle.Fill;

			replaceTextBox = new TextBox();
			replaceTextBox.Dock = DockStyle.Fill;

			findNextButton = new Button();
			findNextButton.Dock = DockStyle.Fill;
			findNextButton.FlatStyle = FlatStyle.Popup;
			findNextButton.Cursor = Cursors.Hand;
			findNextButton.TextAlign = ContentAlignment.MiddleRight;
			findNextButton.ImageList = imageList;
			findNextButton.ImageIndex = 0;
			findNextButton.ImageAlign = ContentAlignment.MiddleLeft;
			findNextButton.Click += new EventHandler(OnFindNextClick);

			findPreviousButton = new Button();
			findPreviousButton.Dock = DockStyle.Fill;
			findPreviousButton.FlatStyle = FlatStyle.Popup;
			findPreviousButton.Cursor = Cursors.Hand;
			findPreviousButton.TextAlign = ContentAlignment.MiddleRight;
			findPreviousButton.ImageList = imageList;
			findPreviousButton.ImageIndex = 1;
			findPreviousButton.ImageAlign = ContentAlignment.MiddleLeft;
			findPreviousButton.Click += new EventHandler(OnFindPreviousClick);

			replaceButton = new Button();
			replaceButton.Dock = DockStyle.Fill;
			replaceButton.FlatStyle = FlatStyle.Popup;
			replaceButton.Cursor = Cursors.Hand;
			replaceButton.TextAlign = ContentAlignment.MiddleRight;
			replaceButton.Click += new EventHandler(OnReplaceClick);

			replaceAllButton = new Button();
			replaceAllButton.Dock = DockStyle.Fill;
			replaceAllButton.FlatStyle = FlatStyle.Popup;
			replaceAllButton.Cursor = Cursors.Hand;
			replaceAllButton.TextAlign = ContentAlignment.MiddleRight;
			replaceAllButton.Click += new EventHandler(OnReplaceAllClick);

			matchCaseCheckBox = new CheckBox();
			matchCaseCheckBox.Dock = DockStyle.Fill;
			matchCaseCheckBox.Cursor = Cursors.Hand;
			matchCaseCheckBox.FlatStyle = FlatStyle.Popup;

			// Entering the panel from anywhere forwards focus to the find box.
			this.Enter += new EventHandler(OnPanelEnter);
		}
		private void OnPanelEnter(object sender, EventArgs e)
		{
			findTextBox.Focus();
		}
		public void ShowFindBar()
		{
			// Skips the rebuild when the find layout is already in place, so repeated calls only
			// re-show and refocus.
			if (Mode.SearchMode != mode)
			{
				this.SuspendLayout();
				ResetLayout();

				// Columns, left to right: 40px label, 20% text box, then 64, 84 and 100px for the
				// two buttons and the check box; controls fill them in the order they are added.
				this.ColumnCount = 5;
				this.RowCount = 1;
				this.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
				this.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40));
				this.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20));
				this.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 64));
				this.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 84));
				this.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));

				findLabel.Text = StringTable.bjd();
				findNextButton.Text = StringTable.bjf();
				findPreviousButton.Text = StringTable.bjg();
				matchCaseCheckBox.Text = StringTable.bjj();

				this.Controls.Add(findLabel);
				this.Controls.Add(findTextBox);
				this.Controls.Add(findNextButton);
				this.Controls.Add(findPreviousButton);
				this.Controls.Add(matchCaseCheckBox);
				this.ResumeLayout();
			}

			base.Visible = true;

			// With no remembered text, a selection under 40 characters seeds the search, so a
			// selection of "  foo " becomes "foo"; longer selections leave the box unchanged.
			if (string.IsNullOrEmpty(searchText))
			{
				string text = textBox.SelectedText;
				if (!string.IsNullOrEmpty(text) && text.Length < 40)
				{
					this.searchText = text.Trim();
					findTextBox.Text = this.searchText;
				}
			}
			else
			{
				findTextBox.Text = this.searchText;
			}

			findTextBox.Focus();
			mode = Mode.SearchMode;
		}

		/// <summary>
		/// Same flow as ShowFindBar with nine columns that hold both text boxes, Replace and
		/// Replace All; Find Previous is not placed in this layout.
		/// </summary>
		public void ShowReplaceBar()
		{
			if (Mode.ReplaceMode != mode)
			{
				this.SuspendLayout();
				ResetLayout();

				this.ColumnCount = 9;
				this.RowCount = 1;
				this.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
				this.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40));
				this.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 15));
				this.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60));
				this.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 15));
				this.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60));
				this.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 64));
				this.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 82));
				this.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90));

				findLabel.Text = StringTable.bjd();
				replaceLabel.Text = StringTable.bje();
				findNextButton.Text = StringTable.bjf();
				findPreviousButton.Text = StringTable.bjg();
				replaceButton.Text = StringTable.bjh();
				replaceAllButton.Text = StringTable.bji();
				matchCaseCheckBox.Text = StringTable.bjj();

				this.Controls.Add(findLabel);
				this.Controls.Add(findTextBox);
				this.Controls.Add(replaceLabel);
				this.Controls.Add(replaceTextBox);
				this.Controls.Add(findNextButton);
				this.Controls.Add(replaceButton);
				this.Controls.Add(replaceAllButton);
				this.Controls.Add(matchCaseCheckBox);
				this.ResumeLayout();
			}

			base.Visible = true;

			if (string.IsNullOrEmpty(searchText))
			{
				string text = textBox.SelectedText;
				if (!string.IsNullOrEmpty(text) && text.Length < 40)
				{
					this.searchText = text.Trim();
					findTextBox.Text = this.searchText;
				}
			}
			else
			{
				findTextBox.Text = this.searchText;
			}

			findTextBox.Focus();
			mode = Mode.ReplaceMode;
		}

		public void FindNext()
		{
			OnFindNextClick(null, null);
		}

		public void FindPrevious()
		{
			OnFindPreviousClick(null, null);
		}

		/// <summary>
		/// Only hides; mode and controls stay, so a later show in the same mode skips the rebuild.
		/// </summary>
		public void HideBar()
		{
			base.Visible = false;
		}

		/// <summary>
		/// Clears the controls and column styles and marks the mode None, which forces the next
		/// Show method to rebuild.
		/// </summary>
		private void ResetLayout()
		{
			if (Mode.None != mode)
			{
				this.Controls.Clear();
				this.ColumnStyles.Clear();
				mode = Mode.None;
			}
		}
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(FindBarPanel));
			this.imageList = new ImageList(this.components);
			this.SuspendLayout();
			this.imageList.ImageStream = (ImageListStreamer)componentResourceManager.GetObject(StringTable.biy());
			this.imageList.TransparentColor = Color.White;
			this.imageList.Images.SetKeyName(0, StringTable.biz());
			this.imageList.Images.SetKeyName(1, StringTable.bja());
			base.ResumeLayout(false);
		}
		/// <summary>
		/// In FSMode the find box holds a line number and the Next button jumps to that line
		/// instead of searching.
		/// </summary>
		private void OnFindNextClick(object sender, EventArgs e)
		{
			if (Mode.SearchMode == mode || Mode.ReplaceMode == mode)
			{
				Find(false);
				return;
			}
			if (Mode.FSMode == mode)
			{
				GoToLine();
			}
		}
		private void OnFindPreviousClick(object sender, EventArgs e)
		{
			if (Mode.SearchMode == mode || Mode.ReplaceMode == mode)
			{
				Find(true);
			}
		}
		/// <summary>
		/// Replaces the selection only if it still matches, then moves on to the next match.
		/// </summary>
		private void OnReplaceClick(object sender, EventArgs e)
		{
			ReplaceSelection();
			FindNext();
		}
		/// <summary>
		/// After each replacement FindNext selects the next match, and the loop runs until
		/// ReplaceSelection finds the selection no longer matches, as when Find finds nothing and
		/// puts back the previous selection.
		/// </summary>
		private void OnReplaceAllClick(object sender, EventArgs e)
		{
			ReplaceSelection();
			FindNext();
			while (ReplaceSelection())
			{
				FindNext();
			}
		}

		private void OnFindTextKeyDown(object sender, KeyEventArgs e)
		{
			// KeyData equality means only Enter with no modifier keys triggers Find Next.
			if (Keys.Return == e.KeyData)
			{
				OnFindNextClick(sender, e);
				e.Handled = true;
			}
		}

		private bool ReplaceSelection()
		{
			// The Match case check box sets both the comparison here and the flags in Find.
			StringComparison type = this.matchCaseCheckBox.Checked ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			if (!string.IsNullOrEmpty(textBox.SelectedText) && string.Compare(textBox.SelectedText, searchText, type) == 0)
			{
				textBox.SelectedText = replaceTextBox.Text;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Saves the selection first so a failed search can restore it, because RichTextBox.Find
		/// returns -1 on no match and selects the text on a hit.
		/// </summary>
		private void Find(bool backward)
		{
			int selectionStart = textBox.SelectionStart;
			int selectionLength = textBox.SelectionLength;
			this.searchText = findTextBox.Text.Trim();
			RichTextBoxFinds richTextBoxFinds = RichTextBoxFinds.None;
			// Starting one character past a non-empty selection keeps a repeated Find Next from
			// matching the current selection again; with no selection the search starts at the
			// caret. At the end of the text the offset stays 0 so
			// the start never passes TextLength.
			int num = textBox.SelectionStart + ((textBox.SelectionStart == textBox.TextLength || textBox.SelectionLength == 0) ? 0 : 1);
			int num2 = textBox.TextLength;
			if (this.matchCaseCheckBox.Checked)
			{
				richTextBoxFinds |= RichTextBoxFinds.MatchCase;
			}
			// Backward search covers 0 up to the selection start with Reverse. For example, with
			// the caret at 50 it looks at 0..50 and selects the last match there.
			if (backward)
			{
				richTextBoxFinds |= RichTextBoxFinds.Reverse;
				num = 0;
				num2 = textBox.SelectionStart;
			}
			int num3 = textBox.Find(searchText, num, num2, richTextBoxFinds);
			if (num3 >= 0)
			{
				findTextBox.Focus();
				return;
			}
			textBox.SelectionStart = selectionStart;
			textBox.SelectionLength = selectionLength;
			// Focus goes back to the find box on both paths so the user can keep pressing Enter.
			findTextBox.Focus();
		}
		private void GoToLine()
		{
			int lineNum;
			// Non-numeric text does nothing. The typed number is 1-based, so "12" goes to the
			// first character of line index 11.
			if (int.TryParse(findTextBox.Text, out lineNum))
			{
				try
				{
					textBox.SelectionStart = textBox.GetFirstCharIndexFromLine(lineNum - 1);
				}
				catch (ArgumentOutOfRangeException)
				{
					// An out-of-range line throws here, leaving the caret where it was and focus
					// in the bar.
					return;
				}
				// Focus moves to the document only when the panel sits directly inside an
				// EditorTab.
				EditorTab tab = this.Parent as EditorTab;
				if (null != tab)
				{
					tab.FocusDocument();
				}
			}
		}
	}
}
