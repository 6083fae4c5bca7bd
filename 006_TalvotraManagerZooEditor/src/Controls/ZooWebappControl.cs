/*
 * Shows the Zoo settings of one web server node: a web console checkbox, an engines dialog and a
 * list of Zoo applications. For the selected application it can open the web console, start an IDE
 * with the application's environment, or export that environment as a cmd script. InitPath must
 * run first, because it stores the paths and the server API that every later read and write uses,
 * loads the list and starts the file watcher. List edits live in the ListView items and the
 * IsModifiedInternal flag until SaveChanges writes them; a few actions write one app to the server
 * at once. The watcher is stopped around this control's own writes, and changes it reports from
 * outside either reload the control or, when edits are unsaved, ask the user first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using Talvotra.Manager.Lib;
using Talvotra.Manager.ZooEditor.Forms;
using Talvotra.Manager.ZooEditor.Properties;
using Talvotra.Zoo.Helper;
using Env = Talvotra.Zoo.Helper.ZooEnv;
namespace Talvotra.Manager.ZooEditor.Controls
{
    public class ZooWebappControl : UserControl, IZooControl
    {
        private ITalvotraManager _manager;

        /// <summary>
        /// Null until InitPath runs, and every server read and write in this control goes through
        /// it.
        /// </summary>
        private IServerAPI _serverApi;

        // Modification status
        private bool _isModifiedInternal;

        // Properties
        private bool _onIisExpress;
        /// <summary>
        /// Set by InitPath and read again by Reload, which passes it back into InitPath.
        /// </summary>
        private IIISNode _iisNode;
        private string _physicalPath;
        /// <summary>
        /// Site name joined with the node's virtual path. It keys the console flag, bindings,
        /// engines and handler calls.
        /// </summary>
        private string _serverPath;
        /// <summary>
        /// Site name joined with the application's virtual path. It keys reading and writing the
        /// Zoo app list.
        /// </summary>
        private string _serverAppPath;
        /// <summary>
        /// Handler state of the selected app, shared by GetZooAppHandlersStatus,
        /// SetZooAppHandlersStatusText and the Delete/Enable toggle. It is used only when the node
        /// is not an application.
        /// </summary>
        private bool _zooAppHandlersEnabled;
        /// <summary>
        /// Created in the constructor, but it watches a file only after InitFileWatcher, which runs
        /// just for local servers.
        /// </summary>
        private FileWatcherNotificator _fileWatcherNotificator;

        // Designer
        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBoxProperties;
        private CheckBox checkBoxConsole;
        private Button buttonSwitchboard;
        private Panel panelButtons;
        private Button buttonSave;
        private GroupBox groupBoxApps;
        private Button buttonAppEdit;
        private Button buttonAppNew;
        private Button buttonAppDelete;
        private ListView listViewApps;
        private Button buttonStartConsole;
        private ContextMenuStrip contextMenuSelectUrls;
        private Button buttonStartIDE;

        public event EventHandler ApplicationSelected;

        /// <summary>
        /// Raised on every assignment to IsModifiedInternal and when an outside change meets
        /// unsaved edits.
        /// </summary>
        public event EventHandler Modified;

        /// <summary>
        /// The Changed handler is attached here once. Reload and InitPath only re-point and restart
        /// the watcher, so the handler is never attached twice.
        /// </summary>
        public ZooWebappControl(ITalvotraManager manager)
        {
            // Designer
            InitializeComponent();

            this._manager = manager;
            this._fileWatcherNotificator = new FileWatcherNotificator("Zoo applications configuration");
            this._fileWatcherNotificator.Changed += new FileWatcherNotificator.FileWatcherEvent(this.OnFileChange);
        }

        #region UI initialization

        /// <summary>
        /// For example, with site name "Site1" and virtual path "/shop", _serverPath becomes
        /// "Site1/shop". Loading the console flag can raise checkBoxConsole_CheckedChanged, which
        /// sets the modified flag, so both flags are cleared at the end, after all loading is done.
        /// </summary>
        public void InitPath(IServerAPI serverApi, IIISNode iisNode)
        {
            this._iisNode = iisNode;
            this._serverPath = this._iisNode.getSiteName() + this._iisNode.getVirtualPath();
            this._physicalPath = iisNode.getPhysicalPath();
            this._serverAppPath = this._iisNode.getSiteName() + iisNode.getApplicationVirtualPath();
            this._serverApi = serverApi;
            this._onIisExpress = serverApi.OnIISExpress();

            // Must come after _iisNode and _serverApi are set, because the CheckedChanged handler
            // it can trigger calls UpdateAppButtons, which uses _iisNode.
            ShowWebConsoleStatus();
            UpdateAppsList();
            if (this._serverApi.IsLocalServer())
                this.InitFileWatcher(this._iisNode.getWebConfigPhysicalPath());
            // On an express server the engine dialog and the console checkbox are locked, so the
            // stored console state cannot be changed here.
            if (this._onIisExpress)
            {
                this.buttonSwitchboard.Enabled = false;
                this.checkBoxConsole.Enabled = false;
            }
            IsModifiedInternal = false;
            IsModifiedExternal = false;
        }

        #endregion

        #region Interface implementation

        public bool HasUnsavedChanges()
        {
            return IsModifiedInternal;
        }

        /// <summary>
        /// Success means the flag was cleared, and that only happens when both the console status
        /// and the app list were written.
        /// </summary>
        public bool TrySaveChanges()
        {
            SaveChanges();
            return !IsModifiedInternal;
        }

        /// <summary>
        /// A local ServerAPI refreshes its server manager before InitPath reads the state again.
        /// Other IServerAPI implementations go straight to the re-read.
        /// </summary>
        public void Reload()
        {
            if (_serverApi.IsLocalServer() && _serverApi is ServerAPI) 
                ((ServerAPI)_serverApi).RefreshServerManager(); 
            this.InitPath(this._serverApi, this._iisNode);
            IsModifiedInternal = false;
        }

        public void Close()
        {
            this._fileWatcherNotificator.Close();
        }

        /// <summary>
        /// The Edit button is enabled only on an application node with an app selected, so its
        /// state doubles as this answer.
        /// </summary>
        public bool IsApplicationSelected
        {
            get { return this.buttonAppEdit.Enabled; }
        }

        /// <summary>
        /// Holds only on an application node with a selection and the console checkbox ticked,
        /// because UpdateAppButtons sets the button that way.
        /// </summary>
        public bool IsWebConsoleAllowed
        {
            get { return this.buttonStartConsole.Enabled; }
        }

        /// <summary>
        /// Offers the system cmd.exe as the default command. An empty result, including a cancelled
        /// prompt, leaves the app unchanged and returns false.
        /// </summary>
        public bool QueryIDEProperties()
        {
            string defaultApp = Path.Combine(Environment.SystemDirectory, "cmd.exe");
            string ide = EditCommandForm.Show(
                "Please enter command line to execute as IDE for this application.",
                "Select IDE",
                defaultApp);
            if (!string.IsNullOrEmpty(ide))
            {
                try
                {
                    // Restarted in the finally block, so an exception from SaveApp still leaves
                    // the watcher running.
                    _fileWatcherNotificator.Stop();
                    ZooApp app = this.GetSelectedApp();
                    // The IDE is set on the list item's own app and written at once through
                    // SaveApp. That is why the modified flag raised by UpdateSelectedApp is
                    // restored to its earlier value right after.
                    bool wasModified = IsModifiedInternal;
                    app.SetIde(ide);
                    UpdateSelectedApp(app);
                    SaveApp(app);
                    IsModifiedInternal = wasModified;
                }
                finally
                {
                    _fileWatcherNotificator.Start();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing on a node that is not an application. The editor receives a clone, so
        /// cancelling leaves the list item's app untouched. An accepted result replaces that app
        /// but is written only by a later Apply.
        /// </summary>
        public void ShowProperties()
        {
            if (!_iisNode.IsApplication())
                return;
            ZooApp app = GetSelectedApp();
            if (app != null)
            {
                ZooApp changedApp = ShowAppForm((ZooApp)app.Clone());
                if (changedApp != null)
                {
                    UpdateSelectedApp(changedApp);
                    UpdateAppButtons();
                }
            }
        }

        public void StartWebConsole()
        {
            ZooApp app = GetSelectedApp();
            if (app != null)
            {
                // The URL is read from a clone, so creating one does not change the list item's
                // app.
                ZooApp copyApp = (ZooApp)app.Clone();
                string urlConsole = copyApp.GetConsoleUrl();
                if (!string.IsNullOrEmpty(urlConsole))
                {
                    OpenWebConsole(urlConsole, copyApp);
                }
                else
                {
                    // With no URL stored yet, one is created on the clone and written to the
                    // server at once. The list item and the modified flag are left as they are.
                    urlConsole = copyApp.CreateAndSetConsoleUrl();
                    _fileWatcherNotificator.Stop();
                    try
                    {
                        SaveApp(copyApp);
                        OpenWebConsole(urlConsole, copyApp);
                    }
                    finally
                    {
                        _fileWatcherNotificator.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Uses the stored IDE command when there is one. Otherwise it asks for one, and
        /// QueryIDEProperties stores it on the list item's app, not on the clone here, so the app
        /// is fetched from the list again before launching.
        /// </summary>
        public void StartIde()
        {
            ZooApp app = GetSelectedApp();
            if (app != null)
            {
                app = (ZooApp)app.Clone();
                string ide = app.GetIde();
                if (!string.IsNullOrEmpty(ide))
                {
                    LaunchIde(app, ide);
                }
                else
                {
                    if (QueryIDEProperties())
                    {
                        app = GetSelectedApp();
                        ide = app.GetIde();
                        if (!string.IsNullOrEmpty(ide))
                        {
                            LaunchIde(app, ide);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Values are taken unexpanded (expand is false), so %...% references stay as text in the
        /// script. The result is put into the set_envs_cmd resource template through String.Format.
        /// </summary>
        public void ExportEnvs()
        {
            var app = GetSelectedApp();
            if (app != null)
            {
                MessageBox.Show(Resources.export_app_envs_text, "Export application environment");
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Title = "Export application environment";
                dialog.Filter = "Cmd files (*.cmd)|*.cmd|Batch files (*.bat)|*.bat|Any files|*";
                dialog.FileName = "environment.cmd";
                dialog.AddExtension = true;
                if (DialogResult.OK == dialog.ShowDialog())
                {
                    var appClone = (ZooApp)app.Clone();
                    var envs = PrepareEnvironmentVariables(appClone, false);
                    var script = String.Format(Properties.Resources.set_envs_cmd, FormatEnvsForScript(envs));
                    File.WriteAllText(dialog.FileName, script);
                }
            }
        }


        #endregion

        #region FileWatcher

        private void InitFileWatcher(string path)
        {
            this._fileWatcherNotificator.Close();
            this._fileWatcherNotificator.Init(path);
            this._fileWatcherNotificator.Start();
        }

        #endregion

        #region Change tracking

        /// <summary>
        /// Every assignment also enables or disables Apply and raises Modified, even when the value
        /// is unchanged.
        /// </summary>
        private bool IsModifiedInternal
        {
            get
            {
                return _isModifiedInternal;
            }
            set
            {
                _isModifiedInternal = value;
                buttonSave.Enabled = _isModifiedInternal;
                FireModifiedEvent();
            }
        }

        private void FireModifiedEvent()
        {
            Modified(this, EventArgs.Empty);
        }

        /// <summary>
        /// The &amp;&amp; stops before SaveApps if writing the console status fails. The flags are
        /// cleared only when both writes succeed, so a failed save keeps Apply enabled.
        /// </summary>
        private void SaveChanges()
        {
            try
            {
                _fileWatcherNotificator.Stop();
                if (this.SaveConsoleStatus() && this.SaveApps())
                {
                    IsModifiedInternal = false;
                    IsModifiedExternal = false;
                }
            }
            finally
            {
                _fileWatcherNotificator.Start();
            }
        }

        private bool IsModifiedExternal { get; set; }

        /// <summary>
        /// The return value is reported back to the watcher as e.Processed. With no unsaved edits
        /// the control reloads at once. Otherwise it sets the external flag, raises Modified and
        /// leaves reloading to the user's answer in the message box.
        /// </summary>
        private bool TryLoadExternalModifications(FileWatcherEventsArgs e)
        {
            if (!IsModifiedInternal)
            {
                Reload();
                return true;
            }
            else
            {
                IsModifiedExternal = true;
                FireModifiedEvent();
                UITools.RequestReloadMessageBox(this, e.Message, (o, args) => Reload());
                return false;
            }
        }

        #endregion

        // Web console
        // --------------------------------------------------------------------

        #region Web console

        private bool GetConsoleStatus()
        {
            return checkBoxConsole.Checked;
        }

        private void ShowWebConsoleStatus()
        {
            // Setting Checked raises CheckedChanged only when the value actually changes.
            checkBoxConsole.Checked = _serverApi.IsWebConsoleEnabled(_serverPath);
        }

        private bool SaveConsoleStatus()
        {
            try
            {
                _serverApi.SetWebConsoleEnabled(_serverPath, this.GetConsoleStatus());
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Could not save Web console status:\n" + ex.ToString(), "Talvotra Zoo properties", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Switchboard changes are written by the switchboard itself. OK here only marks the
        /// control modified, so Apply becomes available.
        /// </summary>
        private void buttonSwitchboard_Click(object sender, EventArgs e)
        {
            Form form = new Form();
            form.ShowInTaskbar = false;
            ZooWebappSwitchboard switchboard = new ZooWebappSwitchboard();
            switchboard.Dock = DockStyle.Fill;
            switchboard.Init(this._serverPath, this._serverApi);

            // The font is applied inside its own suspend/resume pair with font scaling, so the
            // size set afterwards is not rescaled by the font change.
            form.SuspendLayout();
            UITools.SetGoodFont(form);
            form.AutoScaleMode = AutoScaleMode.Font;
            form.ResumeLayout(true);
            form.SuspendLayout();

            form.Text = "Select allowed engines";
            form.Size = new Size(500, 680);
            form.AcceptButton = switchboard.buttonSave;
            form.StartPosition = FormStartPosition.CenterParent;
            form.Icon = Resources.zoo;
            form.Controls.Add(switchboard);

            form.ResumeLayout(true);

            if (DialogResult.OK == form.ShowDialog())
            {
                // Changes are saved during application run
                IsModifiedInternal = true;
            }
        }

        #endregion

        // Zoo application list
        // --------------------------------------------------------------------

        #region Zoo applications

        private void buttonSave_Click(object sender, EventArgs e)
        {
            SaveChanges();
        }

        public ZooApp[] GetZooApps()
        {
            return _serverApi.GetApps(_serverAppPath, this._physicalPath);
        }

        /// <summary>
        /// Selecting the first item raises SelectedIndexChanged, so the buttons follow it. An empty
        /// list leaves nothing selected.
        /// </summary>
        private void UpdateAppsList()
        {
            listViewApps.Items.Clear();

            foreach (var app in GetZooApps())
                CreateAppItem(app);

            if (listViewApps.Items.Count > 0)
            {
                listViewApps.Items[0].Selected = true;
                listViewApps.Focus();
                // On a node that is not an application, the handler state of that first app is
                // loaded before the buttons read it.
                if (!_iisNode.IsApplication())
                    GetZooAppHandlersStatus();
            }

            UpdateAppButtons();
        }

        void CreateAppItem(ZooApp zooApp)
        {
            listViewApps.Items.Add(new ZooAppListViewItem(zooApp));
        }

        private void listViewApps_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateAppButtons();
        }

        /// <summary>
        /// On an application node the buttons edit the list. On any other node New and Edit are
        /// disabled and Delete becomes the handler Enable/Disable toggle, labelled from
        /// _zooAppHandlersEnabled.
        /// </summary>
        private void UpdateAppButtons()
        {
            var app = GetSelectedApp();
            if (_iisNode.IsApplication())
            {
                if (app != null)
                {
                    buttonAppEdit.Enabled = true;
                    this.buttonAppDelete.Enabled = true;
                    this.buttonAppDelete.Text = "Delete";
                    this.buttonAppNew.Enabled = true;
                    // The console can be started only while the checkbox is ticked, so
                    // checkBoxConsole_CheckedChanged calls this method again.
                    this.buttonStartConsole.Enabled = GetConsoleStatus();
                    this.buttonStartIDE.Enabled = true;
                }
                else
                {
                    buttonAppEdit.Enabled = false;
                    this.buttonAppDelete.Enabled = false;
                    this.buttonAppDelete.Text = "Delete";
                    this.buttonAppNew.Enabled = true;
                    this.buttonStartConsole.Enabled = false;
                    this.buttonStartIDE.Enabled = false;
                }
            }
            else
            {
                if (app != null)
                {
                    this.GetZooAppHandlersStatus();
                }
                this.buttonAppNew.Enabled = false;
                this.buttonAppEdit.Enabled = false;
                this.buttonAppDelete.Enabled = true;
                this.SetZooAppHandlersStatusText();
                this.buttonStartConsole.Enabled = false;
                this.buttonStartIDE.Enabled = false;
            }
        }

        /// <summary>
        /// MultiSelect is off, so at most one item is selected. Items of any other type give null.
        /// </summary>
        private ZooAppListViewItem GetSelectedZooAppListViewItem()
        {
            if (listViewApps.SelectedItems.Count > 0)
                return listViewApps.SelectedItems[0] as ZooAppListViewItem;
            else
                return null;
        }

        private ZooApp GetSelectedApp()
        {
            ZooAppListViewItem selApp = GetSelectedZooAppListViewItem();
            if (selApp != null)
                return selApp.App;
            else
                return null;
        }

        /// <summary>
        /// Does nothing when no item is selected. Otherwise the new app replaces the item's app and
        /// the control is marked modified.
        /// </summary>
        private void UpdateSelectedApp(ZooApp app)
        {
            ZooAppListViewItem selApp = GetSelectedZooAppListViewItem();
            if (selApp != null)
            {
                selApp.App = app;
                IsModifiedInternal = true;
            }
        }

        /// <summary>
        /// Writes the whole list as it is now, so items removed from the ListView are absent from
        /// what is stored.
        /// </summary>
        private bool SaveApps()
        {
            try
            {
                _serverApi.SetApps(_serverAppPath, GetAppsFromListView());
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Could not save Zoo application:\n" + ex.ToString(), "Talvotra Zoo properties", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes just this one app. On failure it shows the error and returns false, like
        /// SaveApps.
        /// </summary>
        private bool SaveApp(ZooApp app)
        {
            try
            {
                _serverApi.SetApp(_serverAppPath, app);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Could not save Zoo application:\n" + ex.ToString(), "Talvotra Zoo properties", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Items that are not ZooAppListViewItem are skipped.
        /// </summary>
        private ZooApp[] GetAppsFromListView()
        {
            List<ZooApp> apps = new List<ZooApp>();
            ZooAppListViewItem item;
            foreach (ListViewItem viewItem in listViewApps.Items)
            {
                item = viewItem as ZooAppListViewItem;
                if (item != null)
                {
                    apps.Add(item.App);
                }
            }
            return apps.ToArray();
        }

        #endregion

        #region Zoo application toolbar

        private void buttonAppEdit_Click(object sender, EventArgs e)
        {
            ShowProperties();
        }

        /// <summary>
        /// On an application node the item is only removed from the list, and the removal is
        /// written by Apply. On any other node the handler state is flipped and written to the
        /// server at once.
        /// </summary>
        private void buttonAppDelete_Click(object sender, EventArgs e)
        {
            if (_iisNode.IsApplication())
            {
                // Delete application
                var lvApp = GetSelectedZooAppListViewItem();
                if (lvApp != null)
                {
                    listViewApps.Items.Remove(lvApp);
                    IsModifiedInternal = true;
                }
            }
            else
            {
                // Disable/Enable application handlers
                _zooAppHandlersEnabled = !_zooAppHandlersEnabled;
                UpdateZooAppHandlers();
            }
        }

        /// <summary>
        /// An empty or cancelled name stops here. The new app is added to the list but is written
        /// only by Apply.
        /// </summary>
        private void buttonAppNew_Click(object sender, EventArgs e)
        {
            string name = EditCommandForm.Show("New application", "Application name", string.Empty);
            if (!string.IsNullOrEmpty(name))
            {
                ZooApp app = new ZooApp();
                app.Name = name;
                var changedApp = ShowAppForm(app);
                if (changedApp != null)
                {
                    CreateAppItem(changedApp);
                    IsModifiedInternal = true;
                    UpdateAppButtons();
                }
            }
        }

        #endregion

        #region Action buttons

        private void buttonStartConsole_Click(object sender, EventArgs e)
        {
            this.StartWebConsole();
        }

        private void buttonStartIDE_Click(object sender, EventArgs e)
        {
            this.StartIde();
        }

        private void buttonSaveEnvsCmd_Click(object sender, EventArgs e)
        {
            this.ExportEnvs();
        }

        #endregion

        /// <summary>
        /// With a single binding the console opens directly. With several bindings, a menu under
        /// the console button lists one URL per binding, each tagged with the app. With none,
        /// nothing happens.
        /// </summary>
        private void OpenWebConsole(string consoleUrl, ZooApp app)
        {
            string[] bindings = this._serverApi.GetBindingsForSite(this._serverPath);
            string siteName = this._iisNode.getSiteName();
            string applicationVirtualPath = this._iisNode.getApplicationVirtualPath();

            // Combine fullConsoleUrl;
            if (bindings.Length == 1)
            {
                string fullConsoleUrl = this._serverApi.GetUrlForBinding(bindings[0], Util.JoinPath(applicationVirtualPath, consoleUrl));
                this.OpenWebConsoleWindow(fullConsoleUrl, app);
            }
            else if (bindings.Length > 1)
            {
                contextMenuSelectUrls.Items.Clear();
                foreach (string binding in bindings)
                {
                    string fullConsoleUrl = this._serverApi.GetUrlForBinding(binding, Util.JoinPath(applicationVirtualPath, consoleUrl));
                    var item = new System.Windows.Forms.ToolStripMenuItem();
                    item.Text = fullConsoleUrl;
                    item.Click += item_Click;
                    item.Tag = app;
                    contextMenuSelectUrls.Items.Add(item);
                }
                contextMenuSelectUrls.Show(buttonStartConsole, 0, buttonStartConsole.Height);
            }
        }

        /// <summary>
        /// On an express server, the site named by the domain part of _serverPath is started when
        /// nothing is running on the URL's port. The browser receives this control so it can call
        /// back into RemoveWebConsoleUrl.
        /// </summary>
        private void OpenWebConsoleWindow(string consoleUrl, ZooApp app)
        {
            if (this._serverApi.OnIISExpress())
            {
                string domain, serverPath;
                Util.SplitSiteNameAndPath(this._serverPath, out domain, out serverPath);
                Uri uri = new Uri(consoleUrl);
                if (!WebMatrix.IsWebsiteRunningOnPort(uri.Port))
                    WebMatrix.StartSiteWithWebMatrix(domain);
            }
            WebConsoleBrowser browser = new WebConsoleBrowser();
            browser.Dock = DockStyle.Fill;
            browser.ZooWebappControl = this;
            browser.Init(this._serverPath, app, this._serverApi, consoleUrl);

            Form form = new Form();
            form.StartPosition = FormStartPosition.CenterParent;
            form.Size = new Size(800, 650);
            form.Text = "Talvotra Zoo Web Console - " + this._serverPath;
            form.FormClosing += new FormClosingEventHandler(browser.OnParentFormClosing);
            form.Controls.Add(browser);
            form.Icon = Resources.zoo;
            UITools.SetGoodFont(form);
            if (this.ParentForm != null)
                this.ParentForm.Activate();
            form.ShowDialog();
        }

        /// <summary>
        /// The watcher is stopped around this write so the change is not taken up by OnFileChange,
        /// and it is restarted even if the call throws.
        /// </summary>
        public void RemoveWebConsoleUrl(string path, ZooApp app, string url)
        {
            try
            {
                this._fileWatcherNotificator.Stop();
                this._serverApi.RemoveWebConsoleUrl(path, app, url);
            }
            finally
            {
                this._fileWatcherNotificator.Start();
            }
        }

        /// <summary>
        /// Opens a window only for a menu item whose text starts with "http" and whose tag holds
        /// the app.
        /// </summary>
        void item_Click(object sender, EventArgs e)
        {
            var item = sender as ToolStripDropDownItem;
            if (item != null && item.Text.StartsWith("http") && item.Tag is ZooApp)
                this.OpenWebConsoleWindow(item.Text, item.Tag as ZooApp);
        }

        private void checkBoxConsole_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateAppButtons();
            this.IsModifiedInternal = true;
        }

        /// <summary>
        /// Returns the edited app when the dialog closes with OK, and null when it is cancelled.
        /// </summary>
        private ZooApp ShowAppForm(ZooApp app)
        {
            ZooAppControl2 appControl = new ZooAppControl2();
            appControl.Dock = DockStyle.Fill;
            appControl.Init(_serverApi, _serverPath, app);

            var form = new Form();
            form.ShowInTaskbar = false;
            form.Font = this.Font;
            form.Text = "Edit Zoo Application";
            form.MinimumSize = new Size(600, 650);
            form.CancelButton = appControl.buttonCancel;
            form.AcceptButton = appControl.buttonSave;
            form.StartPosition = FormStartPosition.CenterParent;
            form.Controls.Add(appControl);
            form.Icon = Resources.zoo;
            if (DialogResult.OK == form.ShowDialog())
            {
                return appControl.GetZooApp();
            }
            return null;
        }

        /// <summary>
        /// Does one Replace per variable, in the order of app.Envs, over the running result. For
        /// example, with ROOT=C:\site, "%ROOT%\bin" becomes "C:\site\bin". A value brought in by an
        /// earlier replacement can be expanded again by a later variable.
        /// </summary>
        private string ExpandZooVariables(ZooApp app, string value)
        {
            string result = value;
            foreach (var env in app.Envs)
            {
                result = result.Replace("%" + env.Name + "%", env.Value);
            }
            return result;
        }

        /// <summary>
        /// Given the command `"C:\ed.exe" -p %APPL_PHYSICAL_PATH%` and a physical path of C:\site,
        /// FileName becomes C:\ed.exe and Arguments becomes `"-p" "C:\site"`. The variables are set
        /// only on the ProcessStartInfo, so the control's own process environment is not changed by
        /// them.
        /// </summary>
        private void LaunchIde(ZooApp origApp, string ide)
        {
            var args = CommandLineToArgs(ide);
            var psi = new ProcessStartInfo();

            var app = (ZooApp)origApp.Clone();
            var envs = PrepareEnvironmentVariables(app, true);
            foreach (var env in envs)
            {
                psi.EnvironmentVariables[env.Key] = env.Value;
            }

            for (int i = 0; i < args.Length; i++)
            {
                // ExpandEnvironmentVariables leaves unknown names untouched. That lets the Zoo
                // variables, which are not in this process's environment, be replaced in the
                // second step.
                args[i] = Environment.ExpandEnvironmentVariables(args[i]);
                args[i] = ExpandZooVariables(app, args[i]);
            }
            psi.FileName = args[0];
            psi.UseShellExecute = false;
            psi.WorkingDirectory = GetShortPathName(app.physicalPath);
            if (args.Length > 1)
                psi.Arguments = string.Join(" ", Array.ConvertAll(args, a => string.Format(@"""{0}""", a)), 1, args.Length - 1);
            Process.Start(psi);
        }

        /// <summary>
        /// When ProgramFiles(x86) is undefined, it is set to ProgramFiles both in this process and
        /// in the result. The injected variables change the given app, so callers pass a clone.
        /// </summary>
        private Dictionary<string, string> PrepareEnvironmentVariables(ZooApp app, bool expand)
        {
            var result = new Dictionary<string, string>();

            var programFilesX86 = Environment.GetEnvironmentVariable(@"ProgramFiles(x86)");
            if (string.IsNullOrEmpty(programFilesX86))
            {
                var programFiles = Environment.GetEnvironmentVariable(@"ProgramFiles");
                Environment.SetEnvironmentVariable(@"ProgramFiles(x86)", programFiles);
                result[@"ProgramFiles(x86)"] = programFiles;

            }

            injectEnvironmentVariables(app);
            copyEnvironmentVariables(app, result, expand);
            return result;
        }

        /// <summary>
        /// CommandLineToArgvW - CommandLineToArgvW() from shell32.dll is smart 
        /// to parse parameters inside double quotes accoring to CRT parse algorithms
        /// </summary>
        [DllImport("shell32.dll", SetLastError = true)]
        static extern IntPtr CommandLineToArgvW(
            [MarshalAs(UnmanagedType.LPWStr)] string lpCmdLine, out int pNumArgs);

        /// <summary>
        /// Splits the text with the shell's own rules, so `a "b c"` gives ["a", "b c"]. A null
        /// pointer from the call becomes a Win32Exception built from the last error. The array is
        /// freed in the finally block even if reading the strings fails.
        /// </summary>
        public static string[] CommandLineToArgs(string commandLine)
        {
            int argc;
            var argv = CommandLineToArgvW(commandLine, out argc);
            if (argv == IntPtr.Zero)
                throw new System.ComponentModel.Win32Exception();
            try
            {
                var args = new string[argc];
                for (var i = 0; i < args.Length; i++)
                {
                    var p = Marshal.ReadIntPtr(argv, i * IntPtr.Size);
                    args[i] = Marshal.PtrToStringUni(p);
                }

                return args;
            }
            finally
            {
                Marshal.FreeHGlobal(argv);
            }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetShortPathName([MarshalAs(UnmanagedType.LPTStr)]string path,
                                [MarshalAs(UnmanagedType.LPTStr)]StringBuilder shortPath, int shortPathLength);

        /// <summary>
        /// Returns the short form of the path, which is used for the IDE working directory and
        /// APPL_PHYSICAL_SHORT_PATH.
        /// </summary>
        public static string GetShortPathName(string longName)
        {
            var builder = new StringBuilder(255);
            GetShortPathName(longName, builder, builder.Capacity);
            return builder.ToString();
        }

        private void injectEnvironmentVariables(ZooApp app)
        {
            app.SetEnv("APPL_PHYSICAL_PATH", app.physicalPath);
            app.SetEnv("APPL_PHYSICAL_SHORT_PATH", GetShortPathName(app.physicalPath));
            app.SetEnv("APPL_VIRTUAL_PATH", app.virtualPath);
        }

        /// <summary>
        /// A name already present is overwritten, so an app variable wins over the
        /// ProgramFiles(x86) value added earlier. When expand is set, system variables are expanded
        /// before Zoo variables.
        /// </summary>
        private void copyEnvironmentVariables(ZooApp app, Dictionary<string, string> envs, bool expand)
        {
            foreach (var env in app.Envs)
            {
                string value;
                if (expand)
                {
                    value = Environment.ExpandEnvironmentVariables(env.Value);
                    value = ExpandZooVariables(app, value);
                }
                else
                {
                    value = env.Value;
                }
                if (envs.ContainsKey(env.Name))
                    envs[env.Name] = value;
                else
                    envs.Add(env.Name, value);
            }
        }

        /// <summary>
        /// Each name in COMMON_ZOO_ENVS must be a key of envs, because it is read by indexer. Those
        /// lines set a variable only when it is still empty, so a value already set in the shell is
        /// kept. For FOO=bar the line is `if "%FOO%" equ "" set FOO=bar`. All other entries follow
        /// after a blank line as plain set lines.
        /// </summary>
        private string FormatEnvsForScript(Dictionary<string, string> envs)
        {
            var script = new StringBuilder();
            foreach (var ename in Env.COMMON_ZOO_ENVS)
            {
                script.AppendFormat("if \"%{0}%\" equ \"\" set {0}={1}", ename, envs[ename]).AppendLine();
            }
            script.AppendLine();
            foreach (var env in envs)
            {
                if (Array.IndexOf(Env.COMMON_ZOO_ENVS, env.Key) < 0)
                    script.AppendFormat("set {0}={1}", env.Key, env.Value).AppendLine();
            }
            return script.ToString();
        }

        #region Zoo appplication handlers

        /// <summary>
        /// With nothing selected, the field keeps its previous value.
        /// </summary>
        private void GetZooAppHandlersStatus()
        {
            ZooApp app = GetSelectedApp();
            if (app != null)
            {
                _zooAppHandlersEnabled = _serverApi.IsAppHandlersEnabled(_serverPath, app);
            }
        }

        /// <summary>
        /// The label names the action a click will perform, and a disabled app's item is shown as
        /// disabled.
        /// </summary>
        private void SetZooAppHandlersStatusText()
        {
            buttonAppDelete.Text = (_zooAppHandlersEnabled ? "Disable" : "Enable");
            ZooAppListViewItem app = GetSelectedZooAppListViewItem();
            if (app != null)
            {
                if (!_zooAppHandlersEnabled)
                    app.ShowAppDisabled();
                else
                    app.UpdateItem();
            }

        }

        /// <summary>
        /// After writing, the state is read back from the server, so the label and the item follow
        /// what was stored rather than the flipped flag.
        /// </summary>
        private void UpdateZooAppHandlers()
        {
            ZooApp app = GetSelectedApp();
            if (app != null)
            {
                _serverApi.UpdateAppHandlers(_serverPath, app, _zooAppHandlersEnabled);
                GetZooAppHandlersStatus();
                SetZooAppHandlersStatusText();
            }
        }

        #endregion

        #region FileWatcher delegate

        /// <summary>
        /// Returns bool so that Invoke can carry the result of TryLoadExternalModifications back to
        /// the watcher thread.
        /// </summary>
        delegate bool TryLoadExternalModificationsCallback();

        /// <summary>
        /// The watcher may call in from another thread, so the work is moved to the UI thread with
        /// Invoke before any control is touched.
        /// </summary>
        void OnFileChange(object sender, FileWatcherEventsArgs e)
        {
            if (this.InvokeRequired)
            {
                e.Processed = (bool)Invoke(new TryLoadExternalModificationsCallback(() => TryLoadExternalModifications(e)));
            }
            else
            {
                e.Processed = TryLoadExternalModifications(e);
            }
        }
        #endregion

        #region Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Fill group is added before the Bottom panel and the Top group. Docked controls added
        /// later are laid out first, so the apps group gets the space left over. Double-clicking
        /// the list runs the same handler as Edit.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBoxProperties = new System.Windows.Forms.GroupBox();
            this.buttonSwitchboard = new System.Windows.Forms.Button();
            this.checkBoxConsole = new System.Windows.Forms.CheckBox();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.buttonSave = new System.Windows.Forms.Button();
            this.groupBoxApps = new System.Windows.Forms.GroupBox();
            this.buttonStartIDE = new System.Windows.Forms.Button();
            this.buttonStartConsole = new System.Windows.Forms.Button();
            this.listViewApps = new System.Windows.Forms.ListView();
            this.buttonAppNew = new System.Windows.Forms.Button();
            this.buttonAppDelete = new System.Windows.Forms.Button();
            this.buttonAppEdit = new System.Windows.Forms.Button();
            this.contextMenuSelectUrls = new System.Windows.Forms.ContextMenuStrip();
            System.Windows.Forms.ColumnHeader columnName = new System.Windows.Forms.ColumnHeader();
            System.Windows.Forms.ColumnHeader columnEngine = new System.Windows.Forms.ColumnHeader();
            System.Windows.Forms.ColumnHeader columnPath = new System.Windows.Forms.ColumnHeader();
            this.groupBoxProperties.SuspendLayout();
            this.panelButtons.SuspendLayout();
            this.groupBoxApps.SuspendLayout();
            this.SuspendLayout();
            // 
            // columnName
            // 
            columnName.Text = "Name";
            columnName.Width = 160;
            // 
            // columnEngine
            // 
            columnEngine.Text = "Engine";
            columnEngine.Width = 160;
            // 
            // columnPath
            // 
            columnPath.Text = "Path";
            // 
            // groupBoxProperties
            // 
            this.groupBoxProperties.Controls.Add(this.buttonSwitchboard);
            this.groupBoxProperties.Controls.Add(this.checkBoxConsole);
            this.groupBoxProperties.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxProperties.Location = new System.Drawing.Point(0, 0);
            this.groupBoxProperties.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBoxProperties.Name = "groupBoxProperties";
            this.groupBoxProperties.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBoxProperties.Size = new System.Drawing.Size(750, 94);
            this.groupBoxProperties.TabIndex = 0;
            this.groupBoxProperties.TabStop = false;
            this.groupBoxProperties.Text = "Website properties";
            // 
            // buttonSwitchboard
            // 
            this.buttonSwitchboard.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonSwitchboard.AutoSize = true;
            this.buttonSwitchboard.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonSwitchboard.Image = Resources.cog;
            this.buttonSwitchboard.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.buttonSwitchboard.Location = new System.Drawing.Point(569, 29);
            this.buttonSwitchboard.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonSwitchboard.Name = "buttonSwitchboard";
            this.buttonSwitchboard.Size = new System.Drawing.Size(153, 30);
            this.buttonSwitchboard.TabIndex = 1;
            this.buttonSwitchboard.Text = "Manage engines";
            this.buttonSwitchboard.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonSwitchboard.UseVisualStyleBackColor = true;
            this.buttonSwitchboard.Click += new System.EventHandler(this.buttonSwitchboard_Click);
            // 
            // checkBoxConsole
            // 
            this.checkBoxConsole.AutoSize = true;
            this.checkBoxConsole.Location = new System.Drawing.Point(24, 38);
            this.checkBoxConsole.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.checkBoxConsole.Name = "checkBoxConsole";
            this.checkBoxConsole.Size = new System.Drawing.Size(164, 24);
            this.checkBoxConsole.TabIndex = 0;
            this.checkBoxConsole.Text = "Allow web console";
            this.checkBoxConsole.UseVisualStyleBackColor = true;
            this.checkBoxConsole.CheckedChanged += new System.EventHandler(this.checkBoxConsole_CheckedChanged);
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.buttonSave);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelButtons.Location = new System.Drawing.Point(0, 607);
            this.panelButtons.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(750, 65);
            this.panelButtons.TabIndex = 1;
            // 
            // buttonSave
            // 
            this.buttonSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonSave.AutoSize = true;
            this.buttonSave.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonSave.Image = Resources.check;
            this.buttonSave.Location = new System.Drawing.Point(648, 9);
            this.buttonSave.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(74, 30);
            this.buttonSave.TabIndex = 0;
            this.buttonSave.Text = "Apply";
            this.buttonSave.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // groupBoxApps
            // 
            this.groupBoxApps.Controls.Add(this.buttonStartIDE);
            this.groupBoxApps.Controls.Add(this.buttonStartConsole);
            this.groupBoxApps.Controls.Add(this.listViewApps);
            this.groupBoxApps.Controls.Add(this.buttonAppNew);
            this.groupBoxApps.Controls.Add(this.buttonAppDelete);
            this.groupBoxApps.Controls.Add(this.buttonAppEdit);
            this.groupBoxApps.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxApps.Location = new System.Drawing.Point(0, 94);
            this.groupBoxApps.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBoxApps.Name = "groupBoxApps";
            this.groupBoxApps.Padding = new System.Windows.Forms.Padding(9, 9, 9, 9);
            this.groupBoxApps.Size = new System.Drawing.Size(750, 513);
            this.groupBoxApps.TabIndex = 2;
            this.groupBoxApps.TabStop = false;
            this.groupBoxApps.Text = "Applications";
            // 
            // buttonStartIDE
            // 
            this.buttonStartIDE.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonStartIDE.AutoSize = true;
            this.buttonStartIDE.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonStartIDE.Image = Resources.cog;
            this.buttonStartIDE.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonStartIDE.Location = new System.Drawing.Point(440, 34);
            this.buttonStartIDE.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonStartIDE.Name = "buttonStartIDE";
            this.buttonStartIDE.Size = new System.Drawing.Size(102, 30);
            this.buttonStartIDE.TabIndex = 4;
            this.buttonStartIDE.Text = "Start IDE";
            this.buttonStartIDE.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonStartIDE.UseVisualStyleBackColor = true;
            this.buttonStartIDE.Click += new System.EventHandler(this.buttonStartIDE_Click);
            // 
            // buttonStartConsole
            // 
            this.buttonStartConsole.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonStartConsole.AutoSize = true;
            this.buttonStartConsole.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonStartConsole.Enabled = false;
            this.buttonStartConsole.Image = Resources.console;
            this.buttonStartConsole.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonStartConsole.Location = new System.Drawing.Point(560, 34);
            this.buttonStartConsole.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonStartConsole.Name = "buttonStartConsole";
            this.buttonStartConsole.Size = new System.Drawing.Size(162, 30);
            this.buttonStartConsole.TabIndex = 5;
            this.buttonStartConsole.Text = "Start web console";
            this.buttonStartConsole.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonStartConsole.UseVisualStyleBackColor = true;
            this.buttonStartConsole.Click += new System.EventHandler(this.buttonStartConsole_Click);
            // 
            // listViewApps
            // 
            this.listViewApps.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.listViewApps.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { columnName, columnEngine, columnPath });
            this.listViewApps.FullRowSelect = true;
            this.listViewApps.GridLines = true;
            this.listViewApps.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewApps.HideSelection = false;
            this.listViewApps.Location = new System.Drawing.Point(24, 78);
            this.listViewApps.Margin = new System.Windows.Forms.Padding(0);
            this.listViewApps.MultiSelect = false;
            this.listViewApps.Name = "listViewApps";
            this.listViewApps.Size = new System.Drawing.Size(695, 410);
            this.listViewApps.TabIndex = 3;
            this.listViewApps.UseCompatibleStateImageBehavior = false;
            this.listViewApps.View = System.Windows.Forms.View.Details;
            this.listViewApps.SelectedIndexChanged += new System.EventHandler(this.listViewApps_SelectedIndexChanged);
            this.listViewApps.DoubleClick += new System.EventHandler(this.buttonAppEdit_Click);
            // 
            // buttonAppNew
            // 
            this.buttonAppNew.AutoSize = true;
            this.buttonAppNew.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonAppNew.Enabled = false;
            this.buttonAppNew.Image = Resources.plus;
            this.buttonAppNew.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonAppNew.Location = new System.Drawing.Point(24, 34);
            this.buttonAppNew.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonAppNew.Name = "buttonAppNew";
            this.buttonAppNew.Size = new System.Drawing.Size(66, 30);
            this.buttonAppNew.TabIndex = 2;
            this.buttonAppNew.Text = "New";
            this.buttonAppNew.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonAppNew.UseVisualStyleBackColor = true;
            this.buttonAppNew.Click += new System.EventHandler(this.buttonAppNew_Click);
            // 
            // buttonAppDelete
            // 
            this.buttonAppDelete.AutoSize = true;
            this.buttonAppDelete.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonAppDelete.Enabled = false;
            this.buttonAppDelete.Image = Resources.del;
            this.buttonAppDelete.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonAppDelete.Location = new System.Drawing.Point(201, 34);
            this.buttonAppDelete.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonAppDelete.Name = "buttonAppDelete";
            this.buttonAppDelete.Size = new System.Drawing.Size(82, 30);
            this.buttonAppDelete.TabIndex = 1;
            this.buttonAppDelete.Text = "Delete";
            this.buttonAppDelete.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonAppDelete.UseVisualStyleBackColor = true;
            this.buttonAppDelete.Click += new System.EventHandler(this.buttonAppDelete_Click);
            // 
            // buttonAppEdit
            // 
            this.buttonAppEdit.AutoSize = true;
            this.buttonAppEdit.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonAppEdit.Enabled = false;
            this.buttonAppEdit.Image = Resources.pen;
            this.buttonAppEdit.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonAppEdit.Location = new System.Drawing.Point(116, 34);
            this.buttonAppEdit.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonAppEdit.Name = "buttonAppEdit";
            this.buttonAppEdit.Size = new System.Drawing.Size(63, 30);
            this.buttonAppEdit.TabIndex = 0;
            this.buttonAppEdit.Text = "Edit";
            this.buttonAppEdit.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonAppEdit.UseVisualStyleBackColor = true;
            this.buttonAppEdit.Click += new System.EventHandler(this.buttonAppEdit_Click);
            // 
            // contextMenuSelectUrls
            // 
            this.contextMenuSelectUrls.Name = "contextMenuSelectUrls";
            this.contextMenuSelectUrls.ShowImageMargin = false;
            this.contextMenuSelectUrls.Size = new System.Drawing.Size(36, 4);
            // 
            // ZooWebappControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxApps);
            this.Controls.Add(this.panelButtons);
            this.Controls.Add(this.groupBoxProperties);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MinimumSize = new System.Drawing.Size(750, 0);
            this.Name = "ZooWebappControl";
            this.Size = new System.Drawing.Size(750, 672);
            this.groupBoxProperties.ResumeLayout(false);
            this.groupBoxProperties.PerformLayout();
            this.panelButtons.ResumeLayout(false);
            this.panelButtons.PerformLayout();
            this.groupBoxApps.ResumeLayout(false);
            this.groupBoxApps.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
