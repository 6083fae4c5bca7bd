/*
 * Hosts one text file as a tab page: it loads the file through an IFileSystemWorker, picks an
 * editor box suited to the file's extension, and writes the text back on save. For local files it
 * watches the file on disk and reports outside changes in an info panel, polled from a UI timer.
 * Context-menu items and the debugger toggle go back to the parent EditorControl, either as
 * synthetic key events or as direct calls. The debugger turns on or off a SetEnv line with a
 * secret numeric key in the edited text, saves it, and then opens or closes a debugger session
 * against a URL built from the site's bindings. The constructor must run first, in its set order,
 * because it builds the controls and loads the file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Reflection;
using KeyRegistration;
using System.Security.Cryptography;
using Talvotra.Ape.Editor.Controls;

namespace Talvotra.Ape.Editor.RichEditor {
    /// <summary>
    /// Редактор текста htaccess
    /// </summary>
    internal class EditorTab : TabPage, IBaseEditorTab, IMovingAutocompleteForm, IGotoLiner {

        /// <summary>
        /// The prefix is shared by the SetEnv value, the browse query string and the stop-request
        /// cookie, so all three carry the same "secure-key-&lt;digits&gt;" form.
        /// </summary>
        private static readonly string SECURE_KEY_PREFIX = "secure-key-";
        private static readonly string SETENV_MOD_DEVELOPER = "SetEnv mod_developer " + SECURE_KEY_PREFIX;
        /// <summary>
        /// Matches an active directive on its own line, with any run of whitespace between words;
        /// group 1 is the directive up to the key prefix and group 2 is the numeric key. Multiline
        /// makes ^ and $ apply per line.
        /// </summary>
        private static readonly Regex RE_SETENV_MOD_DEVELOPER = new Regex(String.Format(@"^\s*({0})(\d+)\s*$", SETENV_MOD_DEVELOPER.Replace(" ", @"\s+")), RegexOptions.Multiline | RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches the same directive disabled by a leading '#'; group 1 is the '#' itself, so its
        /// index is the one character to delete when re-enabling. Whitespace is allowed on both
        /// sides of the '#', so a line disabled by DisableDeveloperEnvInHtaccess is found again
        /// here.
        /// </summary>
        private static readonly Regex RE_COMMENT_SETENV_MOD_DEVELOPER = new Regex(String.Format(@"^\s*(\#)\s*{0}(\d+)\s*$", SETENV_MOD_DEVELOPER.Replace(" ", @"\s+")), RegexOptions.Multiline | RegexOptions.IgnoreCase);
        private static readonly string APE_DEBUGGER_START = "ape_debug=" + SECURE_KEY_PREFIX;

        /// <summary>
        /// Compared with the target file size in CheckSelectedFilename before it returns a file to
        /// open; larger files need the user's confirmation.
        /// </summary>
        public static readonly Int64 MAX_EDITOR_FILE_SIZE_WARNING = 5242880; //5 Mb        
        private TableLayoutPanel _panel;
        private Button _stickButton;
        private bool _sticked = false;
        private ToolTip _toolTipStickButton;
        private TextBox _textPath;
        /// <summary>
        /// Created by createTextBox as a subclass chosen by file extension; the service and info
        /// panels get this same instance in their constructors.
        /// </summary>
        internal EditorTextBox _textBox;        
        private ContextMenuStrip _contextMenu;
        private ToolStripMenuItem cOpenSelectedMenuItem;
        private ToolStripMenuItem cClearLogMenuItem;
        private ToolStripSeparator cdiv1MenuSeparator;
        private ToolStripMenuItem cRuleTesterMenuItem;
        private ServicePanel _servicePanel;
        private InfoPanel _infoPanel;
        /// <summary>
        /// Receives forwarded key events and debugger notifications; every use checks it for null
        /// first.
        /// </summary>
        private readonly EditorControl _parentEditorControl;
        /// <summary>
        /// Binding strings of the form "scheme:x:port:host" split on ':'; GetBaseSiteUrl reads the
        /// first four fields. Null means the debugger cannot pick a site URL.
        /// </summary>
        private readonly List<string> _bindings;

        public bool IsSticked { get { return _sticked; } }
        public EditorTextBox TextBox { get { return _textBox; } }
        public string Filename { get; private set; }
        private string _virtualPath;
        private string _initialDir;
        public string InitialDir {
            get { return _initialDir; }
            set { _initialDir = value; }
        }
        /// <summary>
        /// Set from the file's Hidden attribute when loading and passed to WriteFile, so saving
        /// keeps the attribute.
        /// </summary>
        public bool makeFileHidden = false;
        private FileSystemWatcher _filewatcher;
        /// <summary>
        /// Written by watcher handlers on a worker thread and read then cleared by the UI timer
        /// tick; the tip field below works the same way for deletes and renames.
        /// </summary>
        private string _filewatcherMsg = "";
        private string _filewatcherTip = "";
        private System.Windows.Forms.Timer _timerFileWatcherNotificator;
        /// <summary>
        /// Detected once when loading and reused for every write, so the file keeps its original
        /// encoding.
        /// </summary>
        private String _encoding = "";
        private readonly IFileSystemWorker _fsWorker;
        private readonly String _version;
        private readonly Regex _rx_version_cleanup;
        /// <summary>
        /// Key and session id are set when the debugger starts and are read again when it stops,
        /// for the stop-request cookie.
        /// </summary>
        private String _ape_debugger_secure_key;
        private String _ape_debugger_session_id;
        /// <summary>
        /// Set only after a binding is chosen; SendDebuggerStopSessionRequestAsync clears it, so a
        /// second stop sends no request.
        /// </summary>
        private String _siteBaseUrl;
        
        /// <summary>
        /// The order of steps matters: _fsWorker must be assigned before InitializeComponent, which
        /// asks IsLocalFileSystem, and the controls must exist before LoadFile fills them.
        /// </summary>
        public EditorTab(EditorControl parentEditorControl, string filename, string virtualPath, IFileSystemWorker fsWorker, List<string> bindings) {
            _parentEditorControl = parentEditorControl;
            Filename = filename;
            // Keeps the part from the first '/' on, without trailing slashes. Example: "site/app/"
            // gives "/app", "site/" gives "", and "site" stays "site".
            if (virtualPath != null && virtualPath.IndexOf('/') >= 0)
                _virtualPath = virtualPath.Remove(0, virtualPath.IndexOf('/')).TrimEnd('/');
            else
                _virtualPath = virtualPath;
            _bindings = bindings;
            if (Filename != null) {
                // Expanded before InitializeComponent, so createTextBox tests the extension of the
                // real path.
                Filename = Environment.ExpandEnvironmentVariables(Filename);
            }
            _fsWorker = fsWorker;
            InitializeComponent();
            LoadFile();
            // The version and cleanup regex are used only by putVersionLine when saving, so
            // setting them after LoadFile is enough.
            _version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            _rx_version_cleanup = new Regex(@"^.*" + EditorControl.VERSION_LINE + ".*$", RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Reads the file, or nothing for an untitled or missing file, into the text box and marks
        /// it as saved. When the file is named, it also restarts watching.
        /// </summary>
        private void LoadFile() {
            hideInfoPanel();
            string realText = String.Empty;
            if (!String.IsNullOrEmpty(Filename)) {
                // Read outside the try, so a failure here propagates out of LoadFile rather than
                // showing the error box.
                _encoding = _fsWorker.GetFileEncoding(Filename);
                try {
                    if (_fsWorker.Exists(Filename)) {
                        realText = _fsWorker.ReadFile(Filename, _encoding);
                    }
                    // Highlighting is switched off only for a first load of more than 9000
                    // characters; a reload into a non-empty box keeps the current setting.
                    if (realText.Length > 9000 && _textBox.TextLength == 0) {
                        _textBox.EnableHighlighting = false;
                    }
                    try {
                        // A failure to read attributes is ignored and leaves makeFileHidden
                        // unchanged.
                        FileAttributes attribs = (FileAttributes)_fsWorker.GetFileAttributes(Filename);
                        this.makeFileHidden = ((attribs & FileAttributes.Hidden) == FileAttributes.Hidden);
                    } catch (Exception) { 
                    }
                    // Inside the try, so a read error skips watching; a missing file is still
                    // watched, since Exists returning false throws nothing.
                    initFileWatcher();
                } catch (FileNotFoundException) {
                } catch (WebException ex) {
                    MessageBox.Show(ex.Message, "File Opening error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message, "File Opening error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // The path box shows the name even when loading failed.
                _textPath.Text = Filename;
            }
            // realText is still empty after any error, so the tab then opens blank.
            _textBox.LoadText(realText);
            // Marks the freshly loaded text as unchanged, so setTabName shows no asterisk.
            _textBox.IsTextSaved = true;
            _textBox.PostReHighLightMessage();
            setTabName();
        }

        private void OnCloseTab() {
            stopFileWatcher();
        }

        public bool IsLocalFileSystem {
            get { return _fsWorker.IsLocal; }
        }

        public void Reload() {
            // Unsaved edits are offered for saving first, and Cancel keeps them without reloading.
            // The close stops the current watcher, so LoadFile can start a fresh one.
            if (!TryClose(false))
                return;
            // Also reached after the user answers No, in which case the disk contents replace the
            // unsaved edits.
            LoadFile();
        }

        #region File change
        /// <summary>
        /// FileSystemWatcher events arrive on a thread-pool thread. OnFileChange only sets a string
        /// field, and the one-second UI timer shows it, so no control is touched from that thread.
        /// Remote files get no watcher or timer.
        /// </summary>
        private void initFileWatcher() {
            if (IsLocalFileSystem) {
                _filewatcher = new FileSystemWatcher();
                // Watches the file's directory, filtered to its own name.
                _filewatcher.Path = Path.GetDirectoryName(Filename);
                _filewatcher.Filter = Path.GetFileName(Filename);
                _filewatcher.NotifyFilter = NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.FileName;
                _filewatcher.Changed += new FileSystemEventHandler(OnFileChange);
                _filewatcher.Deleted += new FileSystemEventHandler(OnFileDelete);
                _filewatcher.Renamed += new RenamedEventHandler(OnFileRename);
                _filewatcher.EnableRaisingEvents = true;

                _timerFileWatcherNotificator = new System.Windows.Forms.Timer();
                _timerFileWatcherNotificator.Interval = 1000; //1 second
                _timerFileWatcherNotificator.Tick += new EventHandler(FileWatcherShowNotification);
                _timerFileWatcherNotificator.Start();
            } else {
                _filewatcher = null;
                _timerFileWatcherNotificator = null;
            }
        }
        
        /// <summary>
        /// Only pauses the timer and event raising; saveToFile re-enables raising later on the same
        /// watcher.
        /// </summary>
        private void stopFileWatcher() {
            if (_timerFileWatcherNotificator != null) {
                _timerFileWatcherNotificator.Stop();
            }
            if (_filewatcher != null) {
                _filewatcher.EnableRaisingEvents = false;
            }
        }
        
        /// <summary>
        /// The timer is stopped while panels are shown so no tick runs again in the middle. Each
        /// message is cleared after it is shown, so one event gives one warning. The delete or
        /// rename tip is handled before the change message.
        /// </summary>
        private void FileWatcherShowNotification(object sender, System.EventArgs e) {
            _timerFileWatcherNotificator.Stop();
            if (!String.IsNullOrEmpty(_filewatcherTip)) {
                showInfoPanel(_filewatcherTip, EInfoType.WARNING);
                _filewatcherTip = "";
            }
            if (!String.IsNullOrEmpty(_filewatcherMsg)) {
                showInfoPanel(_filewatcherMsg, EInfoType.WARNING);
                _filewatcherMsg = "";
            }
            _timerFileWatcherNotificator.Start();
        }
        
        private void OnFileChange(object sender, FileSystemEventArgs e) {
            _filewatcherMsg = "The file has been modified outside the editor. Press Ctrl+R to reload.";
        }
        
        private void OnFileDelete(object sender, FileSystemEventArgs e) {
            // Marshalled to the UI thread because it changes the text box and the tab title; the
            // deleted file now exists only in the editor, so the text is marked unsaved.
            BeginInvoke((MethodInvoker)delegate {
                _textBox.IsTextSaved = false; 
                setTabName();
            });
            _filewatcherTip = "Warning! The file has been deleted outside the editor";
        }
        
        private void OnFileRename(object sender, RenamedEventArgs e) {
            BeginInvoke((MethodInvoker)delegate {
                _textBox.IsTextSaved = false;
                setTabName();
            });
            _filewatcherTip = "Warning! The file has been renamed outside the editor";
        }        
        #endregion File change

        #region Initialization
        
        /// <summary>
        /// createTextBox must run first because the service and info panels take _textBox in their
        /// constructors. Layout: a 27-pixel row with the stick button and read-only path, the
        /// editor from y=28, a hidden bottom service panel and an info panel below the top row.
        /// Remote files get a disabled stick button.
        /// </summary>
        private void InitializeComponent() {
            createTextBox();
            //
            // _panel
            //
            _panel = new TableLayoutPanel();
            _stickButton = new Button();
            _textPath = new TextBox();
            this.SuspendLayout();

            CreateContextMenu();
            
            _panel.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            _panel.ColumnCount = 2;
            _panel.RowCount = 1;
            _panel.Controls.Add(_stickButton);
            _panel.Controls.Add(_textPath);
            _panel.Location = new Point(0, 0);
            _panel.Name = "_panel";
            _panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            _panel.Size = new Size(Size.Width, 27);
            _panel.TabIndex = 0;


            //
            // _stickButton
            //
            _stickButton.Name = "_stickButton";
            _stickButton.Location = new Point(0, 0);
            _stickButton.Size = new Size(21, 21);
            _stickButton.Text = "";
            _stickButton.Image = Resources.magnet_disable;
            _stickButton.ImageAlign = ContentAlignment.MiddleCenter;
            _stickButton.Cursor = Cursors.Hand;
            _stickButton.FlatStyle = FlatStyle.Flat;
            _stickButton.FlatAppearance.BorderSize = 0; 
            _stickButton.FlatAppearance.MouseOverBackColor = _stickButton.BackColor;
            _stickButton.FlatAppearance.MouseOverBackColor = SystemColors.ButtonHighlight;
            _stickButton.Click += new EventHandler(_stickButton_Click);

            _toolTipStickButton = new ToolTip();
            _toolTipStickButton.SetToolTip(_stickButton, "Stick this tab");

            //
            // _textPath
            //
            _textPath.Name = "_textPath";
            _textPath.Dock = DockStyle.Fill;
            _textPath.Location = new Point(100, 0);
            _textPath.Margin = new Padding(2);
            _textPath.ReadOnly = true;

            //
            // _textBox
            //
            _textBox.AcceptsTab = true;
            _textBox.Location = new System.Drawing.Point(0,28);
            _textBox.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
            _textPath.Margin = new Padding(2);
            _textBox.Multiline = true;
            _textBox.Name = "_textBox";
            _textBox.Size = new System.Drawing.Size(Size.Width - 1, Size.Height - 29);
            _textBox.TabIndex = 0;
            _textBox.TextChanged += new EventHandler(_textBox_TextChanged);
            _textBox.ContextMenuStrip = _contextMenu;
            _textBox.MouseDown += new MouseEventHandler(_textBox_MouseDown);
            _textBox.startTimer();

            //
            // _servicePanel
            //
            
            _servicePanel = new ServicePanel(_textBox);
            _servicePanel.Location = new System.Drawing.Point(0, Size.Height - 29 - 29);
            _servicePanel.Name = "_servicePanel";
            _servicePanel.Size = new System.Drawing.Size(this.Width, 29);
            _servicePanel.Dock = DockStyle.Bottom;
            _servicePanel.Visible = false;

            //
            // _infoPanel
            //
            _infoPanel = new InfoPanel(_textBox);
            _infoPanel.Location = new System.Drawing.Point(0, 29);
            _infoPanel.Size = new System.Drawing.Size(this.Width, 23);

            //
            // EditorTab
            //
            Controls.Add(_panel);
            Controls.Add(_textBox);
            Controls.Add(_servicePanel);
            Controls.Add(_infoPanel);

            if (!IsLocalFileSystem) {
                _stickButton.Enabled = false;
            }

            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// The order of checks is .htaccess, then .conf, then .config or .xml, each
        /// case-insensitive; an untitled file or any other extension gets the plain EditorTextBox.
        /// </summary>
        private void createTextBox() {
            if (!String.IsNullOrEmpty(Filename)) {
                string filename = Path.GetFileName(Filename);
                if (filename.EndsWith(".htaccess", StringComparison.OrdinalIgnoreCase)) {
                    _textBox = new HtaccessEditorTextBox();
                    return;
                } else if (filename.EndsWith(".conf", StringComparison.OrdinalIgnoreCase)) {
                    _textBox = new HttpdConfEditorTextBox();
                    return;
                } else if (filename.EndsWith(".config", StringComparison.OrdinalIgnoreCase)
                    || filename.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)) {
                    _textBox = new XmlEditorTextBox();
                    return;
                }
            } 
            _textBox = new EditorTextBox();
        }

        /// <summary>
        /// Each item raises a synthetic shortcut on the parent rather than acting on its own; the
        /// rule tester starts disabled for remote files.
        /// </summary>
        void CreateContextMenu() {
            _contextMenu = new ContextMenuStrip();
            cOpenSelectedMenuItem = new ToolStripMenuItem("Open Selected File");
            cClearLogMenuItem = new ToolStripMenuItem("Clear Selected Log File");
            cdiv1MenuSeparator = new ToolStripSeparator();
            cRuleTesterMenuItem = new ToolStripMenuItem("RewriteRule Tester...");
            _contextMenu.Items.AddRange(new ToolStripItem[] {
                        cOpenSelectedMenuItem
                    , cClearLogMenuItem
                    , cdiv1MenuSeparator
                    , cRuleTesterMenuItem
                });
            _contextMenu.Paint += new PaintEventHandler(_contextMenu_Paint);
            cOpenSelectedMenuItem.Click += openSelectedToolStripMenuItem_Click;
            cOpenSelectedMenuItem.Image = Resources.document_open_selected;
            cClearLogMenuItem.Image = Resources.broom;
            cClearLogMenuItem.Click += new EventHandler(cClearLogMenuItem_Click);
            cRuleTesterMenuItem.Click += new EventHandler(ruletesterMenuItem_Click);
            cRuleTesterMenuItem.Image = Resources.rewriterule_tester;
            if (!IsLocalFileSystem) {
                cRuleTesterMenuItem.Enabled = false;
            }
        }

        void ruletesterMenuItem_Click(object sender, EventArgs e) {
            // F4 goes to the parent's key handler as if typed, so the menu and keyboard share one
            // code path.
            ClickToParent(new KeyEventArgs(Keys.F4));
        }

        void openSelectedToolStripMenuItem_Click(object sender, EventArgs e) {
            ClickToParent(new KeyEventArgs(Keys.Control | Keys.Shift | Keys.O));
        }

        void cClearLogMenuItem_Click(object sender, EventArgs e) {
            ClickToParent(new KeyEventArgs(Keys.Control | Keys.Shift | Keys.L));
        }

        /// <summary>
        /// Runs on each paint of the menu and recomputes which items apply to the current selection
        /// or caret word. For remote files the rule tester keeps its disabled state, and for local
        /// ones it is enabled only on a line starting with "RewriteRule".
        /// </summary>
        void _contextMenu_Paint(object sender, PaintEventArgs e) {
            cOpenSelectedMenuItem.Enabled = CheckSelectedFilename(false) != null;
            cClearLogMenuItem.Enabled = GetSelectedLogFilename() != null;
            if (IsLocalFileSystem) {
                int startPos;
                string line = GetCurrentLine(out startPos);
                cRuleTesterMenuItem.Enabled = line.Trim().StartsWith("RewriteRule", StringComparison.OrdinalIgnoreCase);
            }
        }

        #endregion Initialization

        #region Sticked functions
        /// <summary>
        /// Only flips the flag, the icon and the tooltip text; the behaviour of a stuck tab lives
        /// with whatever reads IsSticked.
        /// </summary>
        private void _stickButton_Click(object sender, EventArgs e) {
            if (_sticked) {
                _sticked = false;
                _stickButton.Image = Resources.magnet_disable;
                _toolTipStickButton.RemoveAll();
                _toolTipStickButton.SetToolTip(_stickButton, "Stick this tab");
            } else {
                _sticked = true;
                _stickButton.Image = Resources.magnet;
                _toolTipStickButton.RemoveAll();
                _toolTipStickButton.SetToolTip(_stickButton, "Unstick this tab");
            }
            
        }
        #endregion Sticked functions

        #region TextBox events
        /// <summary>
        /// A right click moves the caret to the clicked point with nothing selected, so
        /// context-menu actions use the word under the mouse instead of an older selection.
        /// </summary>
        private void _textBox_MouseDown(object sender, MouseEventArgs mouseEventArgs) {
            if (mouseEventArgs.Button == MouseButtons.Right) {
                _textBox.Focus();
                _textBox.SelectionStart = _textBox.GetCharIndexFromPosition(mouseEventArgs.Location);
                _textBox.SelectionLength = 0;
            }
        }

        private void _textBox_TextChanged(object sender, EventArgs e) {
            setTabName();
        }
        #endregion TextBox events

        #region InfoPanel functions
        /// <summary>
        /// Показать информационную панель
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="infoType"></param>
        public void showInfoPanel(string msg, EInfoType infoType) {
            _infoPanel.ShowInfo(msg, infoType);
        }

        /// <summary>
        /// Скрыть информационную панель
        /// </summary>
        public void hideInfoPanel() {
            _infoPanel.HideInfo();
        }

        /// <summary>
        /// Shrinks the editor by the panel height only while the panel is hidden, so switching
        /// among find, replace and goto does not shrink it twice; hideServicePanel gives the height
        /// back.
        /// </summary>
        private void showServicePanelPlace() {
            if (!_servicePanel.Visible) {
                _textBox.Height -= _servicePanel.Height;
            }
        }

        private void hideServicePanel() {
            if (_servicePanel.Visible) {
                _servicePanel.hidePanel();
                _textBox.Height += _servicePanel.Height;
            }
        }

        public void showFindPanel() {
            showServicePanelPlace();
            _servicePanel.showFindPanel();
        }

        public void showReplacePanel() {
            showServicePanelPlace();
            _servicePanel.showReplacePanel();
        }

        public void showGotoPanel() {
            showServicePanelPlace();
            _servicePanel.showGotoPanel();
        }

        public void doFindNext() {
            showFindPanel();
            _servicePanel.findNext();
        }

        public void doFindPrev() {
            showFindPanel();
            _servicePanel.findPrev();
        }

        #endregion InfoPanel functions


        #region File Operations
        /// <summary>
        /// Вырезать/Комментировать выбранную область/строку, если не выбрана область
        /// </summary>
        public void CommentSelection() {
            _textBox.CommentSelection();
        }

        /// <summary>
        /// Раскомментировать выбранную область/строку, если не выбрана область
        /// </summary>
        public void UncommentSelection() {
            _textBox.UncommentSelection();
        }

        /// <summary>
        /// Спрятать панель поиска
        /// </summary>
        public void EscapeKey() {
            // Does nothing when no service panel is shown, so Escape does not steal focus
            // otherwise.
            if (_servicePanel.State != EServicePanelState.None) {
                hideServicePanel();
                _textBox.Focus();
            }
        }

        /// <summary>
        /// Returns the text of the caret's line and, through startPos, the offset where that line
        /// begins. It does this by searching for each WholeWord occurrence of the line text and
        /// keeping the first whose span contains the caret. Example: text "ab\nab" with the caret
        /// at 4 finds "ab" at 0 (span 0-2, rejected) and then at 3 (span 3-5), so startPos is 3. If
        /// no occurrence contains the caret, startPos stays at the caret; empty text returns "".
        /// </summary>
        public string GetCurrentLine(out int startPos) {
            startPos = _textBox.SelectionStart;
            if (_textBox.TextLength == 0) {
                return "";
            }
            string lineText = _textBox.Lines[_textBox.GetLineFromCharIndex(startPos)];
            int lineLength = lineText.Length;
            // Starting at minus the length makes the first search begin at offset 0.
            int prevPos = -lineLength;
            while ((prevPos = _textBox.Find(lineText, prevPos + lineLength, RichTextBoxFinds.WholeWord)) >= 0) {
                if (prevPos <= startPos && startPos <= prevPos + lineLength) {
                    startPos = prevPos;
                    break;
                }
            }
            return lineText;
        }

        #endregion File Operations

        /// <summary>
        /// Вернуть родительский элемент редактора
        /// </summary>
        /// <returns></returns>
        private EditorControl GetEditorControl() {
            return _parentEditorControl;
        }


        #region contextmenu functions   

        /// <summary>
        /// Sends a synthetic key event to the parent's key handler, as if the user had pressed the
        /// shortcut in this tab.
        /// </summary>
        void ClickToParent(KeyEventArgs args) {
            EditorControl parent = GetEditorControl();
            if (parent != null) {
                parent.Editor_KeyDown(this, args);
            }
        }
        /// <summary>
        /// Получить полный путь к файлу, выделенному как в тексте, так и под курсором. file = Path.combine(Path.GetDirectory(filename), selectedText)
        /// или null, если файл не существует
        /// </summary>
        /// <returns></returns>
        public string CheckSelectedFilename(bool interactive) {
            // Resolves the selection, or the word at the caret when nothing is selected, against
            // the directory of this tab's file; an already rooted path stays as it is. An untitled
            // tab, invalid path characters, a missing file or any exception give null. With
            // interactive false (menu painting) no dialog is shown.
            string filename = _textBox.SelectedText.Trim();
            if (filename.Length == 0) {
                filename = _textBox.GetWordAtCursor();
            }
            if (!String.IsNullOrEmpty(filename) && !String.IsNullOrEmpty(Filename)) {
                try {
                    if (filename.IndexOfAny(Path.GetInvalidPathChars()) >= 0) {
                        return null;
                    }
                    filename = Path.Combine(Path.GetDirectoryName(Filename), filename);
                    if (_fsWorker.Exists(filename)) {
                        if (interactive) {
                            //check for big files
                            Int64 size = _fsWorker.GetFileSize(filename);
                            if (size > MAX_EDITOR_FILE_SIZE_WARNING) {
                                // The size shown is in MB, for example 8388608 bytes shows as 8.0.
                                if (DialogResult.Yes != MessageBox.Show(string.Format("File {0} has {1:F1} Mbytes length. Opening this file can slow down the manager.\nAre you shure?", filename, size / 1024.0 / 1024.0)
                                    , "Talvotra Ape Manager", MessageBoxButtons.YesNo, MessageBoxIcon.Warning)) {
                                    return null;
                                }
                            }
                        }
                        return filename;
                    } else if (interactive) {
                        MessageBox.Show("Selected file not exists!", "Talvotra Ape Editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                } catch (Exception) { }
            }
            return null;
        }

        /// <summary>
        /// Same resolution as CheckSelectedFilename, but only for names ending in ".log"
        /// (case-sensitive) and with no prompts.
        /// </summary>
        public string GetSelectedLogFilename() {
            string filename = _textBox.SelectedText.Trim();
            if (filename.Length == 0) {
                filename = _textBox.GetWordAtCursor();
            }
            if (!String.IsNullOrEmpty(filename) && !String.IsNullOrEmpty(Filename) && filename.EndsWith(".log")) {
                try {
                    filename = Path.Combine(Path.GetDirectoryName(Filename), filename);
                    if (_fsWorker.Exists(filename)) {
                        return filename;
                    }
                } catch (Exception) { }
            }
            return null;
        }

        private void setTabName() {
            // Shows "[untitled]" or the bare file name, plus " *" while there are unsaved changes.
            this.Text = (Filename == null ? "[untitled]" : Path.GetFileName(Filename)) + (_textBox.IsTextSaved ? "" : " *");
        }

        /// <summary>
        /// Сохранить файл
        /// </summary>
        /// <param name="saveAs">True - сохранить как. False - сохранить</param>
        /// <returns></returns>
        public bool saveToFile(bool saveAs) {
            // Save-as runs for an untitled file or on request; remote files cannot choose a new
            // name, so they fail here.
            if (String.IsNullOrEmpty(Filename) || saveAs) {
                //save as
                if (!IsLocalFileSystem) {
                    MessageBox.Show("Unable to save untitled file on the remote server", "File Saving Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "All files (*)|*|Conf files (*.conf)|*.conf|Htaccess files (.htaccess)|.htaccess";
                dlg.FilterIndex = 1;
                dlg.RestoreDirectory = true;
                if (!String.IsNullOrEmpty(Filename)) {
                    // The dialog starts in the current file's folder, otherwise in InitialDir if
                    // set.
                    dlg.InitialDirectory = Path.GetDirectoryName(Filename);
                } else if (!String.IsNullOrEmpty(_initialDir)) {
                    dlg.InitialDirectory = _initialDir;
                }
                if (dlg.ShowDialog() == DialogResult.OK) {
                    Filename = dlg.FileName;
                } else {
                    return false;
                }
            }

            // Writes only when there are unsaved changes, or always for save-as, so a plain save
            // of unchanged text writes nothing yet still clears the info panel.
            if (!_textBox.IsTextSaved || saveAs) { //если сохраняется как другой файл - сохраняем вне зависимости от сохраненности
                try {
                    // For .htaccess files this rewrites the version header in the text box first,
                    // so the header is part of what is written.
                    putVersionLine();
                    //--take All
                    if (_filewatcher != null) {
                        // Pauses the watcher so this tab's own write is not reported as an outside
                        // change; the finally block turns it back on.
                        _filewatcher.EnableRaisingEvents = false;
                    }
                    StringBuilder sb = new StringBuilder();
                    StringWriter sw = new StringWriter(sb);
                    // Each line is written with StringWriter's line terminator, the last line
                    // included, so line endings follow Environment.NewLine and not the box's
                    // internal '\n'.
                    foreach (string line in _textBox.Lines) {
                        sw.WriteLine(line);
                    }
                    //--

                    _fsWorker.WriteFile(Filename, _encoding, sb.ToString(), makeFileHidden);
                    _textBox.IsTextSaved = true;
                    _textPath.Text = Filename;
                    setTabName();
                } catch (Exception ex) {
                    // A failed write is reported as a pink tooltip for 5000 ms, and the text stays
                    // marked unsaved.
                    _textBox.ShowToolTip(ex.Message, Color.Pink, 5000);
                    if (_filewatcher != null) {
                        _filewatcher.EnableRaisingEvents = true;
                    }
                    return false;
                } finally {
                    if (_filewatcher != null) {
                        _filewatcher.EnableRaisingEvents = true;
                    }
                }
            }
            hideInfoPanel();
            return true;
        }

        /// <summary>Add empty line and version line to the top of the file. Modify selection position and scroll position accordingly.</summary>
        private void putVersionLine() {
            // Removes every line that matches the version pattern, then puts a fresh version line
            // and one blank line at the top. Caret and scroll position are kept. Example:
            // "RewriteEngine On\n" becomes VERSION_LINE+version, "\n\n", then the old text, and
            // the caret moves right by the header's length.
            if (!(_textBox is HtaccessEditorTextBox)) {
                return;
            }
            int selectionStart = _textBox.SelectionStart;
            StringBuilder str = new StringBuilder(_textBox.Text);
            if (str.Length == 0) {
                return;
            }
            // Ensures the last line ends in '\n', so removing a match plus one character always
            // takes the whole line, even at the end of the text.
            if ('\n' != str[str.Length - 1])
                str.Append("\n");
            while (_rx_version_cleanup.IsMatch(str.ToString())) {
                Match m = _rx_version_cleanup.Match(str.ToString());
                // Removes the matched line and its newline. A caret inside that line goes to where
                // it started, and a caret past it moves left by length+1.
                str.Remove(m.Index, m.Length + 1);
                if (selectionStart <= m.Index + m.Length && selectionStart >= m.Index) {
                    selectionStart -= (selectionStart - m.Index);
                }
                if (selectionStart > (m.Index + m.Length)) {
                    selectionStart -= m.Length + 1;
                }
            }
            string line = EditorControl.VERSION_LINE + _version;
            // If the text begins with a non-newline, two newlines follow the header. If it begins
            // with "\n" and then a non-newline, one is added, and "\n\n" needs none, so one blank
            // line follows the header in each case.
            if (str[0] != '\n') line += "\n\n";
            else if (str.Length > 1 && str[1] != '\n') line += "\n";
            str.Insert(0, line);
            // Replacing Text resets caret and scroll, so both are saved first and restored with
            // redraw locked to avoid flicker.
            _textBox.LockRedrawing();
            NativeMethods.NativePoint scrollPos = _textBox.GetScrollPos();
            _textBox.Text = str.ToString();
            selectionStart += line.Length;
            _textBox.SelectionStart = selectionStart;
            _textBox.SetScrollPos(scrollPos);
            _textBox.UnlockRedrawing();
            _textBox.Invalidate();
        }

        /// <summary>
        /// Запроспить сохранение файла
        /// </summary>
        /// <returns>True - если файл можно закрыть (удалить вкладку)</returns>
        public bool TryClose(bool force) {
            // With force, or when nothing changed, no prompt is shown. Yes returns the result of
            // saving, No closes and drops the edits, and Cancel returns false. On true the file
            // watcher is stopped, so the caller must remove or reload the tab.
            bool res = true;
            if (!_textBox.IsTextSaved && !force) {

                string filename = (Filename == null ? "Untitled" : Path.GetFileName(Filename));
                switch (MessageBox.Show(String.Format("The text in the {0} file was changed.\nDo you want to save changes?", filename), "Talvotra Ape Editor", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question)) {
                    case DialogResult.Cancel:
                        res = false;
                        break;
                    case DialogResult.Yes:
                        res = saveToFile(false);
                        break;
                }
            }
            if (res) {
                OnCloseTab();
            }
            return res;
        }

        #endregion File Operations

        #region IMovingAutocompleteForm
        public void MoveAutocompleteForm() {
            _textBox.MoveAutocompleteForm();
        }
        #endregion  IMovingAutocompleteForm


        #region Ape Debugger
        /// <summary>
        /// The compile (debugger) menu item carries a Tag while the debugger runs.
        /// </summary>
        public void AttachMenuItem(ToolStripMenuItem menuItem) {
            // A non-null Tag means the debugger is running, so this click stops it; otherwise it
            // starts.
            ToggleApeDebugger(menuItem.Tag != null);
        }

        /// <summary>
        /// Unsaved edits must be saved first. Start or stop then edits the SetEnv line in the text,
        /// and the closing saveToFile writes that change to the file.
        /// </summary>
        public void ToggleApeDebugger(bool isApeDebuggerStarted) {
            EditorControl parentEditorControl = GetEditorControl();
            if (parentEditorControl != null && TrySave()) {
                if (!isApeDebuggerStarted) {
                    StartApeDebugger();
                } else {
                    StopApeDebugger();
                }
                saveToFile(false);
            }
        }

        private void StartApeDebugger() {
            EditorControl parentEditorControl = GetEditorControl();
            if (parentEditorControl != null) {
                // A new session id on every start; the secure key instead comes from the file and
                // stays the same between sessions while the SetEnv line remains.
                _ape_debugger_session_id = GetSecureKey();
                {//extract developer key
                    Match match = RE_SETENV_MOD_DEVELOPER.Match(_textBox.Text);
                    if (match.Success) {
                        _ape_debugger_secure_key = match.Groups[2].Value;
                    } else {
                        // No active directive exists, so this re-enables a commented one or
                        // appends a new line; either way it sets _ape_debugger_secure_key.
                        EnableDeveloperEnvInHtaccess();
                    }
                }
                // Without bindings the SetEnv edit still happens, but no URL is built or opened.
                if (_bindings != null) {
                    int bindingIndex = SelectBindingIndex();
                    if (bindingIndex >= 0) {
                        _siteBaseUrl = GetBaseSiteUrl(_bindings[bindingIndex]);
                        // Key and session id are both set by this point, since the URLs embed
                        // them.
                        DebuggerTab t = parentEditorControl.OpenDebuggerTab(GetDebuggerUiStartUrl(_siteBaseUrl), this);
                        Talvotra.Ape.Editor.Controls.UITools.gotoUrl(GetDebuggerBrowseUrl(_siteBaseUrl));
                        parentEditorControl.ApeDebuggerStarted(t);
                    } else {
                        MessageBox.Show("There are no http bindings for selected site", "Ape Debugger Warning", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        internal void StopApeDebugger() {
            EditorControl parentEditorControl = GetEditorControl();
            if (parentEditorControl != null) {
                parentEditorControl.CloseDebuggerTab();
                // The stop request runs on the calling thread and can wait up to its 10-second
                // timeout before the SetEnv line is commented out.
                StopSessionRequestAndDisableEnvInHtaccess();
                parentEditorControl.ApeDebuggerStopped();
            }
        }

        private void StopSessionRequestAndDisableEnvInHtaccess() {
            SendDebuggerStopSessionRequestAsync(null, null);
            DisableDeveloperEnvInHtaccess();
        }

        private void SendDebuggerStopSessionRequestAsync(object sender, DoWorkEventArgs e) {
            if (!String.IsNullOrEmpty(_siteBaseUrl)) {
                string url = GetDebuggerUiStopUrl(_siteBaseUrl);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.CookieContainer = new CookieContainer();
                // The cookie value has the same form as the start URL's query value: "secure-key-"
                // + key + "_" + session id.
                Cookie cookie = new Cookie("mod_developer", String.Format("{0}{1}_{2}", SECURE_KEY_PREFIX, _ape_debugger_secure_key, _ape_debugger_session_id), "/");
                request.CookieContainer.Add(new Uri(_siteBaseUrl), cookie);
                request.AllowAutoRedirect = true;
                request.Timeout = 10000;//ms
                try {
                    request.GetResponse();
                } catch (WebException) {
                    //Cannot get HTTP response if page ends with the redirect directive - it would show 404 because the attribute is removed
                }
                // Cleared after any attempt, failed or not, so the request is sent only once per
                // session.
                _siteBaseUrl = null;
            }
        }

        private void DisableDeveloperEnvInHtaccessAsync(object sender, DoWorkEventArgs e) {
            DisableDeveloperEnvInHtaccess();
        }

        /// <summary>
        /// Prefers reusing a commented directive: its key is kept and only the '#' is removed,
        /// which keeps the key the same across sessions. Otherwise it appends a new directive with
        /// a new key on its own line at the end of the text. In both cases the caret and scroll
        /// position are put back.
        /// </summary>
        private void EnableDeveloperEnvInHtaccess() {
            Match comment_match = RE_COMMENT_SETENV_MOD_DEVELOPER.Match(_textBox.Text);
            if (comment_match.Success) {//uncomment env
                _ape_debugger_secure_key = comment_match.Groups[2].Value;
                _textBox.LockRedrawing();
                int selectionStart = _textBox.SelectionStart;
                NativeMethods.NativePoint scrollPos = _textBox.GetScrollPos();
                _textBox.SelectionStart = comment_match.Groups[1].Index;
                _textBox.SelectionLength = 1;
                _textBox.SelectedText = "";
                //fix selection position if cursor was after ^
                if (selectionStart > comment_match.Groups[1].Index) {
                    // One character was removed before the caret, so the caret moves left by one.
                    selectionStart--;
                }
                _textBox.SelectionStart = selectionStart;
                _textBox.SetScrollPos(scrollPos);
                _textBox.UnlockRedrawing();
                _textBox.Invalidate();
            } else {//add env
                _textBox.LockRedrawing();
                int selectionStart = _textBox.SelectionStart;
                NativeMethods.NativePoint scrollPos = _textBox.GetScrollPos();
                _ape_debugger_secure_key = GetSecureKey();
                // The leading "\n" keeps the directive off the end of an existing last line.
                _textBox.Text += String.Format("\n{0}{1}\n", SETENV_MOD_DEVELOPER, _ape_debugger_secure_key);
                _textBox.SelectionStart = selectionStart;
                _textBox.SetScrollPos(scrollPos);
                _textBox.UnlockRedrawing();
                _textBox.Invalidate();
            }
        }

        /// <summary>
        /// Inserts '#' just before "SetEnv", after any leading whitespace, so
        /// RE_COMMENT_SETENV_MOD_DEVELOPER can find the line again. Text with no active directive
        /// is left unchanged.
        /// </summary>
        private void DisableDeveloperEnvInHtaccess() {
            Match match = RE_SETENV_MOD_DEVELOPER.Match(_textBox.Text);
            if (match.Success) {
                _textBox.LockRedrawing();
                int selectionStart = _textBox.SelectionStart;
                NativeMethods.NativePoint scrollPos = _textBox.GetScrollPos();
                _textBox.SelectionStart = match.Groups[1].Index;
                _textBox.SelectionLength = 0;
                _textBox.SelectedText = "#";
                //fix selection position if cursor was after ^
                if (selectionStart > match.Groups[1].Index) {
                    // One character was inserted before the caret, so the caret moves right by
                    // one.
                    selectionStart++;
                }
                _textBox.SelectionStart = selectionStart;
                _textBox.SetScrollPos(scrollPos);
                _textBox.UnlockRedrawing();
                _textBox.Invalidate();
            }
        }

        /// <summary>
        /// Turns four random bytes into a nine-digit decimal. value % 899999999 lies in
        /// 0..899999998, so adding 100000000 gives 100000000..999999998 and always nine digits,
        /// which fits in an int and matches the \d+ group.
        /// </summary>
        private static string GetSecureKey() {
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider()) {
                byte[] bytes = new byte[4];
                rng.GetBytes(bytes);
                uint value = BitConverter.ToUInt32(bytes, 0);
                return (100000000 + (int)(value % 899999999u)).ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Only a Yes answer saves; No and Cancel both return false, so the debugger is never
        /// toggled over unsaved edits. Unchanged text passes at once.
        /// </summary>
        private bool TrySave() {
            if (!_textBox.IsTextSaved) {
                string filename = (Filename == null ? "Untitled" : Path.GetFileName(Filename));
                if (DialogResult.Yes == MessageBox.Show(String.Format("The text in the {0} file was changed.\nYou need to save it before start or stop Ape debugger.\nDo you want to save changes?", filename), "Talvotra Ape Editor", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question)) {
                    return saveToFile(false);
                }
                return false; //user canceled save or clicked No
            }
            return true;
        }

        private string GetBaseSiteUrl(string binding) {
            string[] parts = binding.Split(':');
            return String.Format("{0}://{1}:{2}", parts[0], parts[3].Length > 0 ? parts[3] :
                        parts[1].Length > 1 ? parts[1] : "localhost", parts[2]);
        }

        /// <summary>
        /// Result: base + virtual path + "/?ape_debug=secure-key-" + key + "_" + session id.
        /// </summary>
        private string GetDebuggerBrowseUrl(string baseSiteUrl) {
            return String.Format("{0}{1}/?{2}{3}_{4}", baseSiteUrl, _virtualPath, APE_DEBUGGER_START, _ape_debugger_secure_key, _ape_debugger_session_id);
        }

        private string GetDebuggerUiStartUrl(string baseSiteUrl) {
            return String.Format("{0}{1}/_ape_start_developer_session?{2}{3}_{4}", baseSiteUrl, _virtualPath, APE_DEBUGGER_START, _ape_debugger_secure_key, _ape_debugger_session_id);
        }
        private string GetDebuggerUiStopUrl(string baseSiteUrl) {
            return baseSiteUrl + _virtualPath + "/_ape_stop_developer_session";
        }

        /// <summary>
        /// One binding is used directly and none gives -1; with several the user chooses in a
        /// dialog listing each browse URL, shown with its part before '?' and the full URL.
        /// </summary>
        private int SelectBindingIndex() {
            int bindingIndex = -1;
            if (1 == _bindings.Count) {
                bindingIndex = 0;
            } else if (_bindings.Count > 1) {
                FormSelectUrl f = new FormSelectUrl();
                for (int i = 0; i < _bindings.Count; i++) {
                    string url = GetDebuggerBrowseUrl(GetBaseSiteUrl(_bindings[i]));
                    f.AddUrl(url.Split('?')[0], url, i);
                }
                f.ShowDialog();
                bindingIndex = f.SelectedUrlIndex;
            }
            return bindingIndex;
        }


        #region IGotoLiner
        /// <summary>
        /// Moves to the given line through the text box, if it exists.
        /// </summary>
        public void GotoLine(int line) {
            if (_textBox != null) {
                _textBox.GotoLine(line);
            }
        }
        #endregion
        #endregion

    }
}
