using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Talvotra.Manager.Lib;

using ScintillaNET;
using System.Diagnostics;

namespace Talvotra.Manager.Webconfig
{
    /// <summary>
    /// UI component that Zoo Manager uses to edit web.config files of Zoo virtual hosts and other applications
    /// </summary>
    public class WebConfigEditor : UserControl, ITalvotraManagerPlugin
    {
        /// <summary>
        /// URL of Zoo documentation archive
        /// </summary>
        public static readonly string DOCUMENTATION_URL = "http://www.vendor.example/zoo/docs/";

        private const int LINE_NUMBERS_MARGIN_WIDTH = 35;

        private Scintilla _sci;
        private string _originalText;
        private TabPage _tabPage;
        private string _path;
        private ITalvotraManager _manager;
        private FileWatcherNotificator _fileWatcherNotificator;
        private bool _modifiedExternal;

        private IContainer components;
        private Label labelMessage;

        /// <summary>
        /// Creates an instance of web.config editor
        /// </summary>
        public WebConfigEditor()
        {
            InitializeComponent();
            Control.CheckForIllegalCrossThreadCalls = false;
            _fileWatcherNotificator = new FileWatcherNotificator("The file");
            _fileWatcherNotificator.Changed += OnFileChange;
            _fileWatcherNotificator.Deleted += OnFileDelete;
            _fileWatcherNotificator.Renamed += OnFileRename;
        }

        /// <summary>
        /// Initializes the UI component
        /// </summary>
        /// <param name="manager">Zoo Manager that uses this UI component</param>
        public void InitPlugin(ITalvotraManager manager)
        {
            _manager = manager;
            _tabPage = new TabPage("web.config");
            _sci = new Scintilla();
            // Configuration runs between BeginInit and EndInit so the control applies these
            // settings together.
            _sci.BeginInit();
            _sci.Dock = DockStyle.Fill;

            _sci.UndoRedo.EmptyUndoBuffer();
            _sci.Indentation.TabWidth = 4;
            _sci.Indentation.UseTabs = false;
            _sci.Indentation.SmartIndentType = SmartIndent.Simple;
            // The XML lexer settings come from this file, looked up relative to the working
            // directory.
            _sci.ConfigurationManager.CustomLocation = @"ScintillaNET.xml";
            _sci.ConfigurationManager.Language = "xml";
            _sci.ConfigurationManager.Configure();

            // Margin 0 holds the line numbers. Its width of 35 pixels is fixed and does not grow
            // with the line count.
            _sci.Margins.Margin0.Width = LINE_NUMBERS_MARGIN_WIDTH;
            // Для отслеживания изменений текста в Scintilla
            _sci.TextChanged += SciOnTextChanged;
            _sci.ModifiedChanged += SciModifiedChanged;
            // Добавляем привязку к комбинации клавиш для комментирования блока текста
            _sci.Commands.AddBinding(Keys.K, Keys.Control, BindableCommand.LineComment);
            Controls.Add(_sci);
            // Height 0 hides the message bar while keeping it in the layout, so it can be shown
            // again.
            labelMessage.Height = 0;

            Dock = DockStyle.Fill;
            // The control fills the tab page, which is added to the host's tab control.
            _tabPage.Controls.Add(this);
            var mainViewTabControl = manager.GetTabPlaceholder().GetControl();
            mainViewTabControl.TabPages.Add(_tabPage);

            _sci.EndInit();
        }

        /// <summary>
        /// Reacts on raising of an event that IIS Manager has been changed, so the web.config file should be updated.
        /// </summary>
        /// <param name="iisNode">IIS node representing the application or virtual host, which configuration should be displayed in the UI component </param>
        /// <param name="node">Tree node that has been selected</param>
        public void OnNodeChanged(IIISNode iisNode, TreeNode node)
        {
            // The new node's web.config replaces the editor text without checking for unsaved
            // edits.
            _path = iisNode.getWebConfigPhysicalPath();
            LoadAndShowWebconfig();
        }

        /// <summary>
        /// Saves changes to web.config if there is a chance to do it
        /// </summary>
        /// <returns>False if data are saved successfully or no need in save. True is save error or cancel.</returns>
        public bool TrySaveChanges()
        {
            // Returns true when changes remain after the attempt, meaning the save was cancelled
            // or failed. It returns false when the save succeeded or there was nothing to save.
            Save();
            return HasUnsavedChanges();
        }

        /// <summary>
        /// Checks if the plugin has been modified and not saved yet
        /// </summary>
        /// <returns>True if has unsaved changes</returns>
        public bool HasUnsavedChanges()
        {
            // Only local edits count here. An outside change that has not been reloaded is not
            // reported.
            return IsModifiedInternal;
        }

        /// <summary>
        /// Determines an order of displaying the editor UI inside the Zoo tabbed UI.
        /// </summary>
        /// <returns>10</returns>
        public int GetOrderNubmer()
        {
            // The host uses this value to order plug-in tabs.
            return 10;
        }

        /// <summary>
        /// Obtains description string of web.config editor
        /// </summary>
        /// <returns>The description string that describes the plugin</returns>
        public string GetDescriptionAndVersion()
        {
            return "Talvotra Web.config editor, version " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Say what we need to do when Zoo controls Tab Change
        /// </summary>
        /// <param name="selectedTab">Tab that has been selected</param>
        public void OnTabChanged(TabPage selectedTab)
        {
            // The menu is rebuilt and set only when this plug-in's own tab becomes active.
            if (selectedTab == _tabPage)
            {
                _manager.SetMenu(getMenu());
            }
        }

        private MenuStrip getMenu()
        {
            MenuStrip _menu = new MenuStrip();
            ToolStripMenuItem _menuFile = new ToolStripMenuItem();
            ToolStripMenuItem _menuSave = new ToolStripMenuItem();
            ToolStripMenuItem _menuReload = new ToolStripMenuItem();
            ToolStripMenuItem _menuEdit = new ToolStripMenuItem();
            ToolStripMenuItem _menuCommentBlock = new ToolStripMenuItem();
            ToolStripMenuItem _menuTools = new ToolStripMenuItem();
            ToolStripMenuItem _menuHelp = new ToolStripMenuItem();
            ToolStripMenuItem _menuAbout = new ToolStripMenuItem();
            ToolStripMenuItem _menuViewHelp = new ToolStripMenuItem();
            //
            // menu
            // 
            _menu.Items.AddRange(new ToolStripItem[] {
            _menuFile,
            _menuEdit,
            _menuTools,
            _menuHelp});
            _menu.Location = new System.Drawing.Point(0, 0);
            _menu.Name = "_menu";
            _menu.TabIndex = 0;
            // 
            // file
            // 
            _menuFile.Text = "File";
            _menuFile.DropDownItems.AddRange(new ToolStripItem[] {
            _menuSave,
            _menuReload});
            _menuSave.ShortcutKeys = Keys.Control | Keys.S;
            _menuSave.Text = "Save";
            _menuSave.Click += saveToolStripMenuItem_Click;
            _menuSave.Image = Resources.check;
            _menuReload.ShortcutKeys = Keys.Control | Keys.R;
            _menuReload.Text = "Reload";
            _menuReload.Click += reloadToolStripMenuItem_Click;
            _menuReload.Image = Resources.icon_reload;
            // 
            // edit
            // 
            _menuEdit.Text = "Edit";
            _menuEdit.DropDownItems.AddRange(new ToolStripItem[] {
            _menuCommentBlock});
            // 
            // CommentBlock
            // 
            _menuCommentBlock.ShortcutKeys = Keys.Control | Keys.K;
            _menuCommentBlock.Text = "Comment block";
            _menuCommentBlock.Click += CommentBlockToolStripMenuItemOnClick;
            // 
            // tools
            //
            _menuTools.Text = "Tools";
            // The Tools menu has no items and stays disabled.
            _menuTools.Enabled = false;
            // 
            // help
            // 
            _menuHelp.DropDownItems.AddRange(new ToolStripItem[] {
            _menuAbout,
            _menuViewHelp});
            _menuHelp.Text = "Help";
            // 
            // about
            // 
            _menuAbout.Text = "About";
            _menuAbout.Click += aboutToolStripMenuItem_Click;
            _menuAbout.Image = Resources.icon_info;
            // 
            // viewVelp
            // 
            _menuViewHelp.Text = "View help";
            _menuViewHelp.ShortcutKeys = Keys.F1;
            _menuViewHelp.Click += viewHelpToolStripMenuItem_Click;
            _menuViewHelp.Image = Resources.icon_question;

            return _menu;
        }

        private void SetOriginalTextChanged()
        {
            _originalText = "!#@$#%$^%&^*&(*)";
        }

        private void SciOnTextChanged(object sender, EventArgs eventArgs)
        {
            ShowModifiedStar();
        }

        private void SciModifiedChanged(object sender, EventArgs e)
        {
            ShowModifiedStar();
        }

        private void ShowModifiedStar()
        {
            if (IsModified)
            {
                // The check stops repeated text events from appending more than one star.
                if (!_tabPage.Text.EndsWith(" *"))
                    _tabPage.Text = _tabPage.Text + " *";
            }
            else
            {
                // Removes the two characters of " *". For example, "web.config *" becomes
                // "web.config".
                if (_tabPage.Text.EndsWith(" *")) _tabPage.Text = _tabPage.Text.Substring(0, _tabPage.Text.Length - 2);
            }
        }

        private void LoadAndShowWebconfig()
        {
            if (_sci != null)
            {
                if (File.Exists(_path))
                {
                    string text = ReadFile(_path);
                    _sci.Text = text;
                    // The loaded text becomes the baseline, so it must not count as an edit.
                    _sci.Modified = false;
                    InitFileWatcher(_path);
                }
                else
                {
                    // A missing file shows an empty editor. The watcher is only re-pointed when
                    // the file exists.
                    _sci.Text = "";
                }
                // Clearing the undo buffer stops undo from stepping back into the previous file's
                // text.
                _sci.UndoRedo.EmptyUndoBuffer();

                _tabPage.Text = Path.GetFileName(_path);
                // The baseline is taken after the text is set, so IsModifiedInternal is false
                // until the user edits.
                _originalText = _sci.Text;
                _sci.Modified = false;
                // A reload always clears a pending outside change.
                _modifiedExternal = false;
                ShowModifiedStar();
            }
        }

        private void Save()
        {
            // Watching is paused so that the editor's own write does not come back as an outside
            // change. Start runs on every path, including when nothing was written.
            _fileWatcherNotificator.Stop();
            try
            {
                if (!String.IsNullOrEmpty(_path))
                {
                    // If the user declines or directory creation fails, Modified stays set, so
                    // TrySaveChanges reports unsaved changes.
                    if (CheckDirecoryExists(_path))
                    {
                        string text = _sci.Text;
                        File.WriteAllText(_path, text);
                        _sci.Modified = false;
                        // After the write, disk and editor match, so any pending outside change is
                        // cleared.
                        IsModifiedExternal = false;
                        ShowModifiedStar();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not save file " + _path + "\n" + ex.Message,
                                   "Could not save file", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                _fileWatcherNotificator.Start();
            }
        }

        private bool CheckDirecoryExists(string path)
        {
            string dirName = Path.GetDirectoryName(path);
            if (Directory.Exists(dirName))
                return true;
            DialogResult res = MessageBox.Show(String.Format("Directory {0} does not exist.\nCreate it?", dirName), "Directory does not exist",
                                  MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (res == DialogResult.Yes)
            {
                try
                {
                    Directory.CreateDirectory(dirName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Could not create directory " + dirName + "\n" + ex.ToString(),
                                       "Could not create directory", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                return true;
            }
            return false;
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Save();
        }

        private void reloadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Reload discards local edits without asking.
            HideMessageBar();
            LoadAndShowWebconfig();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _manager.ShowAbout();
        }

        private void viewHelpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(DOCUMENTATION_URL);
            }
            catch (Exception)
            {
                // May be because there is no default browser on a system
            }
        }

        private void InitFileWatcher(string path)
        {
            // The previous watch is closed before the new path is set, so only one file is watched
            // at a time.
            _fileWatcherNotificator.Close();
            // Callers pass _path, so the target name shown in messages matches the watched file.
            _fileWatcherNotificator.TargetName = Path.GetFileName(_path);
            _fileWatcherNotificator.Init(path);
            _fileWatcherNotificator.Start();
        }

        private void OnFileRename(object sender, FileWatcherEventsArgs e)
        {
            if (InvokeRequired)
            {
                // Watcher events may arrive on another thread. Invoke runs the check on the UI
                // thread and returns its bool result boxed as object.
                e.Processed = (bool)Invoke(new CheckExternalModificationsCallback(delegate
                            {
                                return CheckExternalModifications(e);
                            }));
            }
            else
            {
                e.Processed = CheckExternalModifications(e);
            }
        }

        private void OnFileDelete(object sender, FileWatcherEventsArgs e)
        {
            if (InvokeRequired)
            {
                // Same marshalling as for renames.
                e.Processed = (bool)Invoke(new CheckExternalModificationsCallback(delegate
                            {
                                return CheckExternalModifications(e);
                            }));
            }
            else
            {
                e.Processed = CheckExternalModifications(e);
            }
        }

        private void OnFileChange(object sender, FileWatcherEventsArgs e)
        {
            if (InvokeRequired)
            {
                // Same marshalling as for renames.
                e.Processed = (bool)Invoke(new CheckExternalModificationsCallback(delegate
                            {
                                return CheckExternalModifications(e);
                            }));
            }
            else
            {
                e.Processed = CheckExternalModifications(e);
            }
        }

        private bool IsModifiedExternal
        {
            get { return _modifiedExternal; }
            set { _modifiedExternal = value; }
        }

        // CheckExternalModificationsCallback is a delegate
        public delegate bool CheckExternalModificationsCallback();

        /// <summary>
        /// Checks if the file that is opened in the tab has been modified externally, not by the Zoo tool.
        /// It is called by the handler subscribed to an event about External modifications
        /// </summary>
        /// <param name="e">Event argument</param>
        /// <returns>Whether operation has been successful. True means, that Watcher can understand, whether
        /// file has been modified externally even if IsModifiedExternal will switch from true to true,
        /// and therefore internal modifications are not possible. False means stop watching.</returns>
        public bool CheckExternalModifications(FileWatcherEventsArgs e)
        {
            bool old = _modifiedExternal;
            string newText;
            try
            {
                newText = File.Exists(_path) ? File.ReadAllText(_path) : string.Empty;
            }
            catch (IOException)
            {
                // The file exists but is still held by another writer, so no change is taken yet
                // and the watch goes on.
                return true; // Handled
            }
            // The editor text is compared with the file on disk. A missing file reads as an empty
            // string, so a deleted file counts as changed unless the editor is empty too.
            _modifiedExternal = (newText != _sci.Text);

            if (_modifiedExternal == true)
            {
                // With no local edits nothing can be lost, so the new content is loaded without
                // asking.
                if (IsModifiedInternal == false)
                {
                    LoadAndShowWebconfig();
                    return true; // Handled
                }
                else
                {
                    // Local edits exist, so the user decides whether to reload. Until then
                    // _modifiedExternal stays true and keeps the star shown.
                    UITools.RequestReloadMessageBox(this, e.Message, delegate
                    {
                        LoadAndShowWebconfig();
                    });
                    return true; // Handled
                }
            }
            else if (old == true)
            {
                // If modified flag was already on, then no need to notify user again
                _fileWatcherNotificator.Reset();
                return true; // Handled
            }
            else
            {
                // Disk and editor hold the same text and no earlier change was pending. Returning
                // false reports the event as not handled.
                ShowModifiedStar();
                return false; // Not handled
            }
        }

        /// <summary>
        /// Reads the file silently, without exceptions
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>File content as a string. Empty string if it is not possible read the file</returns>
        private string ReadFile(string path)
        {
            string res = string.Empty;
            try
            {
                res = File.ReadAllText(path);
            }
            catch (Exception)
            {

            }
            return res;
        }

        private bool IsModifiedInternal
        {
            // Both conditions must hold. Scintilla's Modified flag alone misses the case where
            // edits end up back at the loaded text, and the text comparison alone would ignore a
            // save that clears Modified.
            get { return (_sci.Text != _originalText && _sci.Modified); }
        }

        private bool IsModified
        {
            get
            {
                // A pending outside change also shows the star, even when the user has typed
                // nothing.
                return IsModifiedExternal || IsModifiedInternal;
            }
        }

        private void HideMessageBar()
        {
            labelMessage.Height = 0;
        }

        /// <summary>
        /// Clicking the message bar hides it and reloads the file from disk.
        /// </summary>
        private void labelMessage_Click(object sender, EventArgs e)
        {
            HideMessageBar();
            LoadAndShowWebconfig();
        }

        private void CommentBlockToolStripMenuItemOnClick(object sender, EventArgs eventArgs)
        {
            // Runs the same command as the Ctrl+K binding added in InitPlugin.
            _sci.Commands.Execute(BindableCommand.LineComment);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            labelMessage = new Label();
            SuspendLayout();
            // 
            // labelMessage
            // 
            labelMessage.BackColor = System.Drawing.Color.PeachPuff;
            labelMessage.Dock = DockStyle.Top;
            labelMessage.Location = new System.Drawing.Point(0, 24);
            labelMessage.Name = "labelMessage";
            labelMessage.Padding = new Padding(3);
            labelMessage.Size = new System.Drawing.Size(756, 19);
            labelMessage.TabIndex = 1;
            labelMessage.Text = "Message";
            labelMessage.Click += labelMessage_Click;
            // 
            // WebConfigEditor
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(labelMessage);
            Name = "WebConfigEditor";
            Size = new System.Drawing.Size(756, 678);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
