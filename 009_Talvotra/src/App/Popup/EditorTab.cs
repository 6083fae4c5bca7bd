/*
 * Hosts one editable document in a tab page and moves its text between the editor control and an
 * IFileSystemWorker that may be local or remote. The constructor picks an editor subclass by file
 * suffix, loads the text and, for local files, starts a FileSystemWatcher plus a one-second timer.
 * The watcher handlers only set pending message strings, and the timer later shows them in the
 * status panel. Saving can stamp a version header line into keyword-highlighted documents.
 * Commands from the context menu are forwarded to the parent EditorControl as synthetic key
 * presses.
 */
namespace App.Popup
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    using Talvotra.Ape.Editor;
    using Talvotra.Ape.Editor.RichEditor;

    using KeyRegistration;

    internal partial class EditorTab : TabPage, IMovingAutocompleteForm
    {
        #region Properties

        public bool IsMagnetOn => magnetOn;

        public CodeTextBox CurrentDocument => editorBox;

        public string Filename { get; private set; }

        public string SaveDirectory
        {
            get
            {
                return saveDirectory;
            }

            set
            {
                saveDirectory = value;
            }
        }

        public bool IsLocalFile => fsWorker.IsLocal;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the shared header regexes once per type. Both are formatted around the same
        /// escaped header pattern. MaxPromptSize is 5 × 1024 × 1024 = 5242880 bytes (5 MiB), the
        /// size above which GetExportPath asks before returning a path.
        /// </summary>
        static EditorTab()
        {
            headerPattern = (string)StringTable.bhj();
            headerRegex = new Regex(
                string.Format((string)StringTable.bhk(), headerPattern.Replace((string)StringTable.bhl(), (string)StringTable.bhm())),
                RegexOptions.IgnoreCase | RegexOptions.Multiline);
            secondaryHeaderRegex = new Regex(
                string.Format((string)StringTable.bhn(), headerPattern.Replace((string)StringTable.bhl(), (string)StringTable.bhm())),
                RegexOptions.IgnoreCase | RegexOptions.Multiline);
            remoteAdminDir = (string)StringTable.bho();
            MaxPromptSize = 5242880L;
        }

        /// <summary>
        /// abe() runs before LoadFile, and LoadFile dereferences editorBox, statusPanel and
        /// filenameTextBox, so these have to exist by the time abe() returns. versionHeaderRegex is
        /// assigned only after LoadFile, which works because LoadFile checks the header with the
        /// static headerRegex.
        /// </summary>
        public EditorTab(EditorControl parentEditorControl, string filename, string virtualPath, IFileSystemWorker fsWorker, List<string> bindings)
        {
            this.parentEditorControl = parentEditorControl;
            Filename = filename;
            this.virtualPath = virtualPath;
            this.bindings = bindings;

            // Environment variables are expanded only for a non-null name, so a name such as
            // "%TEMP%\x.txt" becomes a concrete path before any file-system call.
            if (Filename != null)
            {
                Filename = Environment.ExpandEnvironmentVariables(Filename);
            }

            this.fsWorker = fsWorker;

            abe();
            LoadFile();

            version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            versionHeaderRegex = new Regex(
                $"{StringTable.biw()}{EditorControl.VERSION_LINE}{StringTable.bix()}",
                RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Always replaces the editor text, with empty text when there is no filename or the read
        /// fails. It also sets the modified flag to true and refreshes the tab caption.
        /// GetFileEncoding is called outside the try, so any exception it throws reaches the
        /// caller.
        /// </summary>
        private void LoadFile()
        {
            ResetAutocomplete();
            string content = string.Empty;

            if (!string.IsNullOrEmpty(Filename))
            {
                encoding = fsWorker.GetFileEncoding(Filename);

                try
                {
                    if (fsWorker.Exists(Filename))
                    {
                        content = fsWorker.ReadFile(Filename, encoding);
                    }

                    // Highlighting is switched off only on a first load (the editor is still
                    // empty) of text longer than 9000 characters. A reload into a non-empty editor
                    // leaves the setting as it is.
                    if (content.Length > 9000
                        && editorBox.TextLength == 0)
                    {
                        editorBox.Highlighting = false;
                    }

                    // A failure to read attributes is ignored and leaves IsHidden at its previous
                    // value. The saved value is passed back to WriteFile so a hidden file stays
                    // hidden.
                    try
                    {
                        var attributes = (FileAttributes)fsWorker.GetFileAttributes(Filename);
                        IsHidden = (attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
                    }
                    catch (Exception)
                    {
                    }

                    // The watcher is only set up when the read path throws nothing.
                    // FileNotFoundException and WebException are dropped silently; any other
                    // exception is shown in a message box, and the tab still opens with empty
                    // text.
                    SetupWatcher();
                }
                catch (FileNotFoundException)
                {
                }
                catch (System.Net.WebException)
                {
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message, (string)StringTable.biv(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                filenameTextBox.Text = Filename;
            }

            editorBox.SetText(content);
            editorBox.IsModified = true;

            CheckHeader();

            editorBox.SuspendRefresh();
            UpdateTabText();
        }

        private void StopWatching()
        {
            DisableWatcher();
        }

        /// <summary>
        /// Reload goes through CanClose(false) so the user can save or cancel first. CanClose also
        /// stops the current watcher and timer before LoadFile creates new ones.
        /// </summary>
        public void Reload()
        {
            if (!CanClose(false))
            {
                return;
            }

            LoadFile();
        }

        /// <summary>
        /// SynchronizingObject = this raises the watcher events on the UI thread, so the handlers
        /// can touch the editor directly. The Renamed event goes to the RenamedEventArgs overload,
        /// while Changed goes to the FileSystemEventArgs overload.
        /// </summary>
        private void SetupWatcher()
        {
            if (IsLocalFile)
            {
                watcher = new FileSystemWatcher();
                watcher.SynchronizingObject = this;
                watcher.Path = Path.GetDirectoryName(Filename);
                watcher.Filter = Path.GetFileName(Filename);
                watcher.NotifyFilter = NotifyFilters.FileName
                    | NotifyFilters.DirectoryName
                    | NotifyFilters.LastWrite;
                watcher.Changed += EditorTabPage_LocalFileChanged;
                watcher.Deleted += EditorTabPage_LocalFileDeleted;
                watcher.Renamed += EditorTabPage_LocalFileChanged;
                watcher.EnableRaisingEvents = true;

                timer = new System.Windows.Forms.Timer();
                timer.Interval = 1000;
                timer.Tick += Timer_Tick;
                timer.Start();
            }
            else
            {
                watcher = null;
                timer = null;
            }
        }

        /// <summary>
        /// Only stops the timer and turns off event raising. The objects are kept, and SaveDocument
        /// toggles EnableRaisingEvents on the same watcher.
        /// </summary>
        private void DisableWatcher()
        {
            if (timer != null)
            {
                timer.Stop();
            }

            if (watcher != null)
            {
                watcher.EnableRaisingEvents = false;
            }
        }

        /// <summary>
        /// Shows pending watcher messages at most once per tick (Interval 1000). A delete or rename
        /// message goes out before a change message. Each string is cleared after dispatch so it
        /// appears once. The timer is stopped while it works and started again afterwards.
        /// </summary>
        private void Timer_Tick(object sender, System.EventArgs e)
        {
            timer.Stop();

            if (!string.IsNullOrEmpty(deletedMessage))
            {
                DispatchAutocomplete(deletedMessage, Phase.Warning);
                deletedMessage = string.Empty;
            }

            if (!string.IsNullOrEmpty(changedMessage))
            {
                DispatchAutocomplete(changedMessage, Phase.Warning);
                changedMessage = string.Empty;
            }

            timer.Start();
        }

        /// <summary>
        /// Only records the message, so a burst of Changed events during one second gives a single
        /// warning at the next tick.
        /// </summary>
        private void EditorTabPage_LocalFileChanged(object sender, FileSystemEventArgs e)
        {
            changedMessage = (string)StringTable.biu();
        }

        /// <summary>
        /// Clears the modified flag and refreshes the caption before queuing the warning. Per
        /// UpdateTabText, this brings back the caption suffix.
        /// </summary>
        private void EditorTabPage_LocalFileDeleted(object sender, FileSystemEventArgs e)
        {
            editorBox.IsModified = false;
            UpdateTabText();
            deletedMessage = (string)StringTable.bit();
        }

        /// <summary>
        /// The rename handler writes deletedMessage rather than changedMessage. Its warning
        /// therefore shares the delete slot, and a delete and a rename within one tick keep only
        /// the later message.
        /// </summary>
        private void EditorTabPage_LocalFileChanged(object sender, RenamedEventArgs e)
        {
            editorBox.IsModified = false;
            UpdateTabText();
            deletedMessage = (string)StringTable.bis();
        }

        /// <summary>
        /// Picks the editor subclass by case-insensitive filename suffix, and the first matching
        /// suffix wins. An unnamed document, or one whose name matches no suffix, gets a plain
        /// CodeTextBox.
        /// </summary>
        private void CreateEditorBox()
        {
            if (!string.IsNullOrEmpty(Filename))
            {
                var name = Path.GetFileName(Filename);

                if (name.EndsWith((string)StringTable.DecodeAt6188Len18(), StringComparison.OrdinalIgnoreCase))
                {
                    editorBox = new KeywordHighlighter();
                }
                else if (name.EndsWith((string)StringTable.bil(), StringComparison.OrdinalIgnoreCase))
                {
                    editorBox = new ExtendedHighlighter();
                }
                else if (name.EndsWith((string)StringTable.bim(), StringComparison.OrdinalIgnoreCase)
                    || name.EndsWith((string)StringTable.bin(), StringComparison.OrdinalIgnoreCase))
                {
                    editorBox = new CommentToggler();
                }
                else
                {
                    editorBox = new CodeTextBox();
                }
            }
            else
            {
                editorBox = new CodeTextBox();
            }
        }

        /// <summary>
        /// Each menu item has no logic of its own: its click handler sends a key combination to the
        /// parent. Rule testing is disabled up front for remote files, and the Paint handler only
        /// updates it for local files.
        /// </summary>
        private void CreateContextMenu()
        {
            contextMenu = new ContextMenuStrip();

            openFileMenuItem = new ToolStripMenuItem((string)StringTable.bij());
            clearLogMenuItem = new ToolStripMenuItem((string)StringTable.DecodeAt5086Len46());
            menuSeparator = new ToolStripSeparator();
            testRuleMenuItem = new ToolStripMenuItem((string)StringTable.bik());

            contextMenu.Items.AddRange(new ToolStripItem[] { openFileMenuItem, clearLogMenuItem, menuSeparator, testRuleMenuItem });

            contextMenu.Paint += CContextMenu_Paint;

            openFileMenuItem.Click += CmnuOpenFile_Click;
            openFileMenuItem.Image = Resources.document_open_selected;

            clearLogMenuItem.Image = Resources.broom;
            clearLogMenuItem.Click += TClearLogFile_Click;

            testRuleMenuItem.Click += TestInB_Click;
            testRuleMenuItem.Image = Resources.rewriterule_tester;

            if (!IsLocalFile)
            {
                testRuleMenuItem.Enabled = false;
            }
        }

        private void TestInB_Click(object sender, EventArgs e)
        {
            this.SendKeyToParent(new KeyEventArgs(Keys.F4));
        }

        private void CmnuOpenFile_Click(object sender, EventArgs e)
        {
            this.SendKeyToParent(new KeyEventArgs(Keys.O | Keys.Shift | Keys.Control));
        }

        private void TClearLogFile_Click(object sender, EventArgs e)
        {
            this.SendKeyToParent(new KeyEventArgs(Keys.L | Keys.Shift | Keys.Control));
        }

        /// <summary>
        /// Recomputes enabled states on every paint from the current selection or word.
        /// GetExportPath(false) is called here so that no dialogs appear while the menu draws.
        /// </summary>
        private void CContextMenu_Paint(object sender, PaintEventArgs e)
        {
            openFileMenuItem.Enabled = GetExportPath(false) != null;
            clearLogMenuItem.Enabled = GetSelectedFilePath() != null;

            if (IsLocalFile)
            {
                // Enabled only when the caret line, trimmed, starts with a string-table prefix,
                // compared case-insensitively.
                testRuleMenuItem.Enabled = GetCurrentLineText().Trim().StartsWith((string)StringTable.ReadStringAt4126Length22(), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Flips magnetOn and swaps the button image. RemoveAll clears the old tooltip text before
        /// the new one is set.
        /// </summary>
        private void CMagnetize_Click(object sender, EventArgs e)
        {
            if (magnetOn)
            {
                magnetOn = false;
                magnetButton.Image = Resources.magnet_disable;
                toolTip.RemoveAll();
                toolTip.SetToolTip(magnetButton, (string)StringTable.bih());
            }
            else
            {
                magnetOn = true;
                magnetButton.Image = Resources.magnet;
                toolTip.RemoveAll();
                toolTip.SetToolTip(magnetButton, (string)StringTable.bii());
            }
        }

        private void EditorBox_TextChanged(object sender, EventArgs e)
        {
            UpdateTabText();
        }

        public void DispatchAutocomplete(string message, Phase phase)
        {
            statusPanel.xn(message, phase);
        }

        public void ResetAutocomplete()
        {
            statusPanel.xo();
        }

        /// <summary>
        /// Takes the find bar's height from the editor only while the bar is hidden. Repeated find
        /// commands therefore shrink the editor once, and HideFindBar gives the height back only
        /// when the bar was visible.
        /// </summary>
        private void ShrinkEditor()
        {
            if (!findBar.Visible)
            {
                editorBox.Height -= findBar.Height;
            }
        }

        private void HideFindBar()
        {
            if (findBar.Visible)
            {
                findBar.HideBar();
                editorBox.Height += findBar.Height;
            }
        }

        public void FindNext()
        {
            ShrinkEditor();
            findBar.ShowFindBar();
        }

        public void FindPrevious()
        {
            ShrinkEditor();
            findBar.ShowReplaceBar();
        }

        public void ReplaceCurrent()
        {
            ShrinkEditor();
            findBar.cd();
        }

        /// <summary>
        /// Goes through FindNext first so the editor is shrunk and the bar is shown before the
        /// bar's own command runs.
        /// </summary>
        public void ReplaceNext()
        {
            FindNext();
            findBar.FindNext();
        }

        public void ReplaceAll()
        {
            FindNext();
            findBar.FindPrevious();
        }

        public void Undo()
        {
            editorBox.CommentSelection();
        }

        public void Redo()
        {
            editorBox.UncommentSelection();
        }

        /// <summary>
        /// Focuses the editor only when the find bar's State is non-zero. In that case the bar is
        /// hidden first, which restores the editor height.
        /// </summary>
        public void FocusDocument()
        {
            if (findBar.State != 0)
            {
                HideFindBar();
                editorBox.Focus();
            }
        }

        /// <summary>
        /// Maps the caret index to a line with GetLineFromCharIndex. Empty text returns "" so that
        /// the Lines array is never indexed when it is empty.
        /// </summary>
        public string GetCurrentLineText()
        {
            if (editorBox.TextLength == 0)
            {
                return string.Empty;
            }

            return editorBox.Lines[editorBox.GetLineFromCharIndex(editorBox.SelectionStart)];
        }

        /// <summary>
        /// Forwards nothing when there is no parent EditorControl.
        /// </summary>
        private void SendKeyToParent(KeyEventArgs e)
        {
            EditorControl parentEditorControl = getParentEditorControl();

            if (parentEditorControl != null)
            {
                parentEditorControl.Editor_KeyDown(this, e);
            }
        }

        private EditorControl getParentEditorControl()
        {
            return parentEditorControl;
        }

        /// <summary>
        /// Takes the trimmed selection, or the word at the caret when nothing is selected, and
        /// resolves it against the document's directory. Path.Combine returns the second part
        /// unchanged when it is rooted. Any exception, for example from illegal path characters,
        /// yields null.
        /// </summary>
        public string GetExportPath(bool needShowError)
        {
            string line = editorBox.SelectedText.Trim();

            if (line.Length == 0)
            {
                line = editorBox.GetCurrentWord();
            }

            if (!string.IsNullOrEmpty(line)
                && !string.IsNullOrEmpty(Filename))
            {
                try
                {
                    string combine = Path.Combine(Path.GetDirectoryName(Filename), line);

                    if (fsWorker.Exists(combine))
                    {
                        if (needShowError)
                        {
                            // Only in prompting mode is the size checked. Example: 6291456 bytes
                            // exceeds 5242880, so the dialog shows 6291456/1024/1024 = 6.00, and
                            // any answer other than Yes returns null.
                            var size = fsWorker.GetFileSize(combine);

                            if (size > MaxPromptSize
                                && DialogResult.Yes
                                != MessageBox.Show(
                                    string.Format((string)StringTable.bie(), combine, size / 1024d / 1024d),
                                    (string)StringTable.bif(),
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Warning))
                            {
                                return null;
                            }
                        }

                        return combine;
                    }
                    else if (needShowError)
                    {
                        MessageBox.Show((string)StringTable.big(), (string)StringTable.DecodeAt198Len36(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (Exception)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Works like GetExportPath without any dialogs, but also requires the word or selection to
        /// end with a string-table suffix before it touches the file system.
        /// </summary>
        public string GetSelectedFilePath()
        {
            string line = editorBox.SelectedText.Trim();

            if (line.Length == 0)
            {
                line = editorBox.GetCurrentWord();
            }

            if (!string.IsNullOrEmpty(line)
                && !string.IsNullOrEmpty(Filename)
                && line.EndsWith((string)StringTable.bid()))
            {
                try
                {
                    string combine = Path.Combine(Path.GetDirectoryName(Filename), line);

                    if (fsWorker.Exists(combine))
                    {
                        return combine;
                    }
                }
                catch (Exception)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// The caption is the file name without directory, or a placeholder for an unnamed
        /// document. The suffix is appended only while the modified flag is false.
        /// </summary>
        private void UpdateTabText()
        {
            Text = Filename == null ? (string)StringTable.bib() : Path.GetFileName(Filename);
            Text += editorBox.IsModified ? string.Empty : (string)StringTable.bic();
        }

        /// <summary>
        /// With no filename, or with saveAs, a name is first asked for through a SaveFileDialog.
        /// This is refused outright for remote workers, and cancelling the dialog returns false.
        /// The write itself happens only when the flag is false or saveAs is set; otherwise the
        /// method still returns true without writing.
        /// </summary>
        public bool SaveDocument(bool saveAs)
        {
            if (string.IsNullOrEmpty(Filename) || saveAs)
            {
                if (!IsLocalFile)
                {
                    MessageBox.Show((string)StringTable.bhy(), (string)StringTable.bhz(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                var dlg = new SaveFileDialog();
                dlg.Filter = (string)StringTable.bia();
                dlg.FilterIndex = 1;
                dlg.RestoreDirectory = true;

                // The dialog starts in the current file's directory when there is one, otherwise
                // in SaveDirectory. If neither is set, the dialog uses its own default.
                if (!string.IsNullOrEmpty(Filename))
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(Filename);
                }
                else if (!string.IsNullOrEmpty(saveDirectory))
                {
                    dlg.InitialDirectory = saveDirectory;
                }

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    Filename = dlg.FileName;
                }
                else
                {
                    return false;
                }
            }

            if (!editorBox.IsModified
                || saveAs)
            {
                try
                {
                    // The header is rewritten in the editor before the lines are read, so the file
                    // receives the stamped text.
                    doBeforeFileSaving();

                    // Raising events is turned off around the write so that the tab's own save
                    // doesn't queue a "changed" warning. The finally block turns it back on even
                    // when the write throws.
                    if (watcher != null)
                    {
                        watcher.EnableRaisingEvents = false;
                    }

                    var sb = new StringBuilder();
                    var w = new StringWriter(sb);

                    // StringWriter.WriteLine ends every line with Environment.NewLine, including
                    // the last line, so the saved file always ends with a line break.
                    foreach (string str in editorBox.Lines)
                    {
                        w.WriteLine(str);
                    }

                    fsWorker.WriteFile(Filename, encoding, sb.ToString(), IsHidden);
                    editorBox.IsModified = true;
                    filenameTextBox.Text = Filename;
                    UpdateTabText();
                }
                catch (Exception exc)
                {
                    // A failed write is shown as a pink overlay in the editor for 5000 units
                    // instead of a dialog, and the method returns false.
                    editorBox.oh(exc.Message, Color.Pink, 5000);
                    return false;
                }
                finally
                {
                    if (watcher != null)
                    {
                        watcher.EnableRaisingEvents = true;
                    }
                }
            }

            ResetAutocomplete();

            return true;
        }

        /// <summary>
        /// Only KeywordHighlighter documents are changed, and empty text is left untouched. Every
        /// match of versionHeaderRegex is removed. A single header is then inserted at the start,
        /// and the caret, scroll position and view state are restored around replacing the text.
        /// </summary>
        private void doBeforeFileSaving()
        {
            if (editorBox is KeywordHighlighter)
            {
                int cursorPos = editorBox.SelectionStart;
                var sb = new StringBuilder(editorBox.Text);

                if (sb.Length == 0)
                {
                    return;
                }

                // When the text doesn't end in '\n', a string-table entry is appended first,
                // before any header removal.
                if ('\n' != sb[sb.Length - 1])
                {
                    sb.Append((string)StringTable.ReadStringAt758Length2());
                }

                // remove all old ape docheaders.
                while (versionHeaderRegex.IsMatch(sb.ToString()))
                {
                    // Each pass removes the match plus one following character. Example: a match
                    // at index 10 with length 20 removes 21 characters. A caret at 15 moves to 10,
                    // and a caret at 50 moves to 29.
                    var m = versionHeaderRegex.Match(sb.ToString());
                    sb.Remove(m.Index, m.Length + 1);

                    if (cursorPos <= m.Index + m.Length && cursorPos >= m.Index)
                    {
                        cursorPos -= cursorPos - m.Index;
                    }

                    if (cursorPos > m.Index + m.Length)
                    {
                        cursorPos -= m.Length + 1;
                    }
                }

                string docHeader = EditorControl.VERSION_LINE + version;

                // What is appended to the header depends on the leading characters: one entry when
                // the text is empty or doesn't start with '\n', and another when only the first of
                // the first two characters is '\n'. When both of the first two characters are
                // '\n', nothing is appended.
                if (sb.Length == 0 || sb[0] != '\n')
                {
                    docHeader += (string)StringTable.bhx();
                }
                else if (sb.Length > 1 && sb[1] != '\n')
                {
                    docHeader += (string)StringTable.ReadStringAt758Length2();
                }

                sb.Insert(0, docHeader);
                editorBox.SaveViewState();
                NativeMethods.NativePoint state = editorBox.GetScrollPosition();
                editorBox.Text = sb.ToString();
                // The caret shifts by the header length because the header was inserted at index
                // 0, ahead of it.
                cursorPos += docHeader.Length;
                editorBox.SelectionStart = cursorPos;
                editorBox.SetScrollPosition(state);
                editorBox.RestoreViewState();
                editorBox.Invalidate();
            }
        }

        /// <summary>
        /// A prompt appears only when the flag is false and noPrompt is false. Yes returns the
        /// result of saving, No allows the close without saving, and Cancel or closing the dialog
        /// refuses. Watching stops only when the result is true.
        /// </summary>
        public bool CanClose(bool noPrompt)
        {
            bool result = true;

            if (!editorBox.IsModified
                && !noPrompt)
            {
                string filename = Filename == null ? (string)StringTable.bhr() : Path.GetFileName(Filename);

                switch (MessageBox.Show(string.Format((string)StringTable.bhw(), filename), (string)StringTable.DecodeAt198Len36(), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
                {
                    case DialogResult.Yes:
                        result = SaveDocument(false);
                        break;

                    case DialogResult.No:
                        break;

                    default:
                        result = false;
                        break;
                }
            }

            if (result)
            {
                StopWatching();
            }

            return result;
        }

        public void MoveAutocompleteForm()
        {
            editorBox.ResetCompletion();
        }

        /// <summary>
        /// Runs after every load. For keyword documents it shows or hides the parent's autocomplete
        /// menu depending on whether headerRegex matches anywhere in the text, and it stores
        /// capture group 2 in headerValue. When there is no match, headerValue keeps its previous
        /// value.
        /// </summary>
        private void CheckHeader()
        {
            EditorControl parentEditorControl = getParentEditorControl();

            if (parentEditorControl != null
                && editorBox is KeywordHighlighter)
            {
                Match m = headerRegex.Match(editorBox.Text);

                if (m.Success)
                {
                    parentEditorControl.ShowAutocompleteMenu();
                    headerValue = m.Groups[2].Value;
                }
                else
                {
                    parentEditorControl.HideAutocompleteMenu();
                }
            }
        }

        /// <summary>
        /// Returns true without asking when the flag is true. Otherwise it returns true only for
        /// Yes followed by a successful save, so both No and Cancel give false.
        /// </summary>
        private bool ConfirmSave()
        {
            if (!editorBox.IsModified)
            {
                string filename = Filename == null ? (string)StringTable.bhr() : Path.GetFileName(Filename);
                DialogResult dr = MessageBox.Show(string.Format((string)StringTable.bhs(), filename), (string)StringTable.DecodeAt198Len36(), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                return dr == DialogResult.Yes && SaveDocument(false);
            }

            return true;
        }

        /// <summary>
        /// Needs at least four colon-separated fields and a '/' in remoteFilename; otherwise
        /// indexing or Remove throws. The host is field 3, then field 1 if it is longer than one
        /// character, then a string-table default. Example: "a:b:c:" gives host default, because
        /// field 3 is empty and "b" is only one character long. The path keeps everything from the
        /// first '/' onwards.
        /// </summary>
        private string getRemoteFileUrl(string remoteFilename, string bindstring)
        {
            string[] parts = bindstring.Split(':');
            string host = parts[3].Length > 0 ? parts[3] : (parts[1].Length > 1 ? parts[1] : (string)StringTable.bhq());
            return string.Format(
                (string)StringTable.bhp(),
                parts[0],
                host,
                parts[2],
                remoteFilename.Remove(0, remoteFilename.IndexOf('/')),
                remoteAdminDir,
                headerValue);
        }

        #endregion

        #region Fields

        private TableLayoutPanel layoutPanel;

        private TextBox filenameTextBox;

        private ContextMenuStrip contextMenu;

        private ToolStripMenuItem openFileMenuItem;

        private ToolStripMenuItem clearLogMenuItem;

        private ToolStripSeparator menuSeparator;

        private ToolStripMenuItem testRuleMenuItem;

        private Button magnetButton;

        /// <summary>
        /// True while the magnet button is on; exposed through IsMagnetOn and switched only by the
        /// button.
        /// </summary>
        private bool magnetOn;

        private ToolTip toolTip;

        /// <summary>
        /// Created by CreateEditorBox, so its concrete type decides whether header stamping and
        /// header checks apply.
        /// </summary>
        private CodeTextBox editorBox;

        private FindBarPanel findBar;

        private NeighbourPanel statusPanel;

        private readonly EditorControl parentEditorControl;

        private readonly List<string> bindings;

        private string virtualPath;

        private string saveDirectory;

        /// <summary>
        /// Read from the file's attributes on load and passed to WriteFile on save.
        /// </summary>
        public bool IsHidden;

        private FileSystemWatcher watcher;

        /// <summary>
        /// Pending watcher messages. Empty or null means nothing is waiting. They are set by the
        /// watcher handlers and cleared by Timer_Tick.
        /// </summary>
        private string changedMessage;

        private string deletedMessage;

        private System.Windows.Forms.Timer timer;

        /// <summary>
        /// The encoding name reported by fsWorker at load time; the same value is used when
        /// writing.
        /// </summary>
        private string encoding;

        private readonly IFileSystemWorker fsWorker;

        private readonly string version;

        /// <summary>
        /// Built per instance around EditorControl.VERSION_LINE. doBeforeFileSaving uses it to
        /// strip old version lines before the fresh one is inserted.
        /// </summary>
        private readonly Regex versionHeaderRegex;

        private static readonly string headerPattern;

        private static readonly Regex headerRegex;

        private static readonly Regex secondaryHeaderRegex;

        private static readonly string remoteAdminDir;

        public static readonly long MaxPromptSize;

        /// <summary>
        /// Set from group 2 of a headerRegex match and used as the last format argument of the
        /// remote URL.
        /// </summary>
        private string headerValue;

        #endregion
    }
}
