/*
 * Runs the main window in one of two modes: a tree of web sites read from the installed web server
 * beside an editor for the selected site's configuration, or, when the first argument is not the
 * version switch, a bare editor that gets every argument as a tab. The constructor picks the
 * server version and the mode. In tree mode the controls are built first. After the form is shown,
 * the site tree is loaded on a BackgroundWorker while the UI thread pumps messages, and the
 * TreeView is then rebuilt from the result. Selecting a node asks the current editor to close,
 * opens the site's tabs, colours the node and gives it a context menu. Menu commands activate,
 * remove or renew a site's registration and then refresh that node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using Talvotra.Ape.Editor.IIS;
using Talvotra.Ape.Editor.RichEditor;
using Talvotra.Ape.Editor.Controls;
using Talvotra.Ape.Manager;

namespace App.SiteTree
{
    partial class MainForm : Form
    {
        /// <summary>
        /// Server version that decides how sites are loaded. It is assigned only in the
        /// constructor, from the command-line switch or from the registry, and it is also the
        /// argument handed to the background loader.
        /// </summary>
        private readonly EIISVersion iisVersion;
        /// <summary>
        /// True until the first OnMove has finished, so that onTabSelected skips moving the
        /// autocomplete form during the first Move event.
        /// </summary>
        private bool firstMove;
        /// <summary>
        /// Editor currently in use. In standalone mode it fills the form. In tree mode it lives
        /// inside tabbedPane and is set to null by loadWebSitesStart, then created again on demand
        /// by showApeConfigTabbedPane.
        /// </summary>
        private EditorControl editor;
        /// <summary>
        /// Set only after loadConfigMaster has built the controls. Until then onTreeAfterSelect
        /// does not record lastSelectedNode.
        /// </summary>
        private bool componentsReady;
        /// <summary>
        /// Node remembered by onTreeAfterSelect once componentsReady is true.
        /// </summary>
        private TreeNode lastSelectedNode;
        /// <summary>
        /// A new worker is created on each tree reload, so the handlers of an earlier load are
        /// never shared with the next one.
        /// </summary>
        private System.ComponentModel.BackgroundWorker webSiteMasterStart;
        /// <summary>
        /// Root of the most recently loaded site tree, written by webSiteMasterLoaderDone on the UI
        /// thread and read by TreeHelper.RebuildTree. After a failed load it keeps its previous
        /// value, which is null on the first load.
        /// </summary>
        TreeNode2 siteMaster = null;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.ContextMenuStrip toolStripMenu;
        private System.Windows.Forms.ContextMenuStrip toolStripContextMenu;
        private System.Windows.Forms.ToolStripMenuItem miRootEdit;
        /// <summary>
        /// Tick fires after 2500 ms. While the timer is enabled, a click on the selected node stops
        /// it and hides toolStripContextMenu instead of opening the config.
        /// </summary>
        private System.Windows.Forms.Timer clickTimer;
        private System.Windows.Forms.ToolStripMenuItem miEditConfig;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem miLicense;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.SplitContainer splitContainer;
        private System.Windows.Forms.TreeView tree;
        private System.Windows.Forms.Panel tabbedPane;
        private System.Windows.Forms.ToolStripMenuItem miOpenDirectory;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem miLicenseManager;

        /// <summary>
        /// Reads the first argument. An ordinal match with the switch text forces the
        /// WEB_SERVER_4_X version; any other first argument switches to standalone editor mode, and
        /// the whole array becomes that editor's tabs.
        /// </summary>
        public MainForm(string[] args)
        {
            firstMove = true;
            if (args.Length > 0)
            {
                if (String.CompareOrdinal(args[0], (string)StringTable.ReadText4384Len28()) == 0)
                {
                    iisVersion = EIISVersion.WEB_SERVER_4_X;
                }
                else
                {
                    // Standalone mode returns straight away, so no registry lookup, no tree and no
                    // Shown handler are set up.
                    initCreateTabbedPanel(args);
                    return;
                }
            }
            // With no arguments, or after the switch was given, the registry is consulted only if
            // the version is still UNKNOWN. A version forced by the switch is kept as it is.
            if (iisVersion == EIISVersion.UNKNOWN)
            {
                iisVersion = IISManagementFactory.GetIISVersionFromRegistry();
            }

            // Without a known server version no site tree can be loaded, so the user is told and
            // the form asks to close.
            if (EIISVersion.UNKNOWN == iisVersion)
            {
                MessageBox.Show((string)StringTable.ReadText3636Len70(), (string)StringTable.ReadText520Len18());
                Close();
            }
            else
            {
                loadConfigMaster();
            }
        }

        /// <summary>
        /// Loads the site tree once just to check that it can be read, then builds the controls.
        /// The node returned here is used only for that check; the tree actually shown is loaded
        /// again by loadWebSitesStart after the form is shown.
        /// </summary>
        private void loadConfigMaster()
        {
            try
            {
                TreeNode2 m = TreeHelper.LoadSiteNode(iisVersion, EditorControl.GetApeRootDir());
                // A null tree shows the error and asks the form to close, and the controls are
                // not built.
                if (m == null)
                {
                    MessageBox.Show((string)StringTable.ReadText6150Len44(), (string)StringTable.ReadText520Len18());
                    Close();
                    return;
                }
                // initComponent must run before initComponentSize, because the latter reads tree
                // and miLicenseManager, which only exist once initComponent has created them.
                initComponent();
                initComponentSize();
                componentsReady = true;
                tree.SelectedNode = tree.TopNode;
            }
            catch (Exception e)
            {
                // The exception text is appended to the load-failure message, so the user sees the
                // cause before the form closes.
                MessageBox.Show((string)StringTable.ReadText6150Len44() + e, (string)StringTable.ReadText520Len18());
                Close();
            }
        }
        /// <summary>
        /// Builds a form holding only a filled EditorControl. No tree, split container or context
        /// menus are created, and the Shown handler is not attached, so no site loading ever
        /// happens in this mode.
        /// </summary>
        private void initCreateTabbedPanel(String[] args)
        {
            components = new System.ComponentModel.Container();
            SizeF sizeF = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleDimensions = sizeF;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(716, 464);
            this.MinimumSize = new System.Drawing.Size(430, 330);
            this.Name = (string)StringTable.ReadText4976Len16();
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = (string)StringTable.ReadText1416Len36();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject((string)StringTable.ReadText4518Len16())));
            // Closing is still routed through onFormClosingEvent, so unsaved edits can cancel the
            // close.
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.onFormClosingEvent);
            initComponentSize();
            // Clears any existing controls so that the editor is the only child of the form.
            this.Controls.Clear();
            editor = new EditorControl(this.ClientSize);
            editor.Dock = System.Windows.Forms.DockStyle.Fill;
            editor.OnEditorTabSelected += new EditorControl.EditorTabSelectedHandler(onEditorTabSelected);
            // The arguments are copied into a List because that is the form AddTabs takes.
            List<String> pl = new List<String>(args);
            editor.AddTabs(pl);
            editor.HideLicenseManagerMenuItem();
            this.Controls.Add(editor);
        }
        /// <summary>
        /// Applies fonts and tree colours after the controls exist. For WEB_SERVER_4 the license
        /// manager item is both hidden and disabled, so it can neither be seen nor invoked.
        /// </summary>
        private void initComponentSize()
        {
            UITools.SetGoodFont(this);
            UITools.SetGoodFont(toolStripMenu);
            UITools.SetGoodFont(toolStripContextMenu);
            // tree is null in standalone mode, hence the check.
            if (tree != null)
            {
                tree.BackColor = System.Drawing.Color.White;
                tree.ForeColor = System.Drawing.SystemColors.GrayText;
            }
            if (EIISVersion.WEB_SERVER_4 == iisVersion)
            {
                miLicenseManager.Visible = false;
                miLicenseManager.Enabled = false;
            }
        }
        /// <summary>
        /// onTabSelected runs before the base call, while firstMove still holds its old value. The
        /// flag is cleared only afterwards, so only Move events after the first one reposition the
        /// autocomplete form.
        /// </summary>
        protected override void OnMove(EventArgs e)
        {
            onTabSelected();
            base.OnMove(e);
            firstMove = false;
        }

        private void onFormLoad(object sender, EventArgs e)
        { }

        /// <summary>
        /// Update paints the form before the tree load begins, because the load blocks this handler
        /// until it is finished.
        /// </summary>
        private void onFormShown(object sender, EventArgs e)
        {
            this.Update();
            loadWebSitesStart();
        }

        /// <summary>
        /// The site name is inserted into a format string from the string table to build the window
        /// title.
        /// </summary>
        private void setSiteTitle(String val)
        {
            Text = String.Format((string)StringTable.ReadText4152Len50(), val);
        }

        /// <summary>
        /// Closing is cancelled when the editor refuses TryClose(true). If there is no editor,
        /// closing goes ahead.
        /// </summary>
        private void onFormClosingEvent(object sender, FormClosingEventArgs e)
        {
            EditorControl ec = getCurrentEditor();
            if (null != ec)
            {
                if (!ec.TryClose(true))
                { e.Cancel = true; }
            }
        }

        /// <summary>
        /// Prefers the editor field. Otherwise it falls back to the first control in tabbedPane,
        /// which yields null when that control is the loading Label or the pane is empty.
        /// </summary>
        private EditorControl getCurrentEditor()
        {
            if (null != editor) return editor;

            if (null != tabbedPane && tabbedPane.Controls.Count > 0)
                return tabbedPane.Controls[0] as EditorControl;
            return null;
        }
        //
        //Load websites tree
        //
        private static void webSiteMasterLoader(Object sender, DoWorkEventArgs e)
        {
            //Load web sites tree
            TreeNode2 m = TreeHelper.LoadSiteNode((EIISVersion)e.Argument, EditorControl.GetApeRootDir());
            // Runs on the worker thread. The status of the whole tree is loaded here, before the
            // tree is handed back, so the UI thread does not have to do it. Any exception surfaces
            // as e.Error in webSiteMasterLoaderDone.
            TreeNode2.Registration.LoadStatus(m);
            e.Result = m;
        }

        /// <summary>
        /// The worker is started from the UI thread, so this handler runs there and can show
        /// dialogs and set siteMaster directly.
        /// </summary>
        private void webSiteMasterLoaderDone(Object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.ToString(), (string)StringTable.ReadText1702Len46(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                siteMaster = e.Result as TreeNode2;
            }
        }

        /// <summary>
        /// Resets the UI to a loading state and starts the background load. The editor is set to
        /// null so that the next node selection creates a fresh one. The wait loop then pumps
        /// messages so the form keeps painting and the completion callback can run; user input is
        /// also processed while it waits. Finally the tree is rebuilt from siteMaster and its first
        /// node is selected.
        /// </summary>
        private void loadWebSitesStart()
        {
            webSiteMasterStart = new System.ComponentModel.BackgroundWorker();
            webSiteMasterStart.DoWork += new DoWorkEventHandler(webSiteMasterLoader);
            webSiteMasterStart.RunWorkerCompleted += new RunWorkerCompletedEventHandler(webSiteMasterLoaderDone);
            setSiteTitle((string)StringTable.ReadText384Len32());
            // The tree is replaced by a single placeholder node with no TreeNode2 tag, so the tree
            // handlers ignore it.
            tree.Nodes.Clear();
            tree.Nodes.Add((string)StringTable.ReadText5620Len20());
            tabbedPane.Controls.Clear();
            editor = null;

            Label l = new Label();
            l.Text = (string)StringTable.ReadText4992Len86();
            l.Width = tabbedPane.Width - 20;
            tabbedPane.Controls.Add(l);
            webSiteMasterStart.RunWorkerAsync(this.iisVersion);
            // IsBusy turns false when the completion is delivered, and that delivery happens
            // through the pumped messages. When the loop ends, siteMaster has therefore been
            // updated, unless the load failed.
            while (webSiteMasterStart.IsBusy)
            {
                Application.DoEvents();
            }
            TreeHelper.RebuildTree(tree, siteMaster);
            // Selecting the first node raises BeforeSelect and AfterSelect, which open that site's
            // tabs.
            tree.SelectedNode = tree.Nodes[0];
            tree.Focus();
        }

        /// <summary>
        /// Cancels the selection change when the current editor refuses to close. Otherwise it
        /// removes the context menu from the incoming node, which assignContextMenu replaces after
        /// the selection, and shows a placeholder title.
        /// </summary>
        private void onTreeBeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            e.Cancel = !tabbedPaneTryClose();
            if (!e.Cancel)
            {
                clearNodeContextMenu(e.Node);
                setSiteTitle((string)StringTable.ReadText5620Len20());
            }
        }

        /// <summary>
        /// The order matters here. loadTabsForSelectedApp creates the editor if it is missing, and
        /// openSiteConfigIfExists and ShowInfoPanel rely on that editor existing. The warning panel
        /// is shown only when the registration reports a non-empty message.
        /// </summary>
        private void onTreeAfterSelect(object sender, TreeViewEventArgs e)
        {
            if (componentsReady)
            {
                lastSelectedNode = e.Node;
            }
            assignContextMenu(e.Node);
            TreeNode2 a = e.Node.Tag as TreeNode2;
            if (a != null)
            {
                setSiteTitle(a.getTitle());
                TreeHelper.NodeTools.ApplyNodeColourState(a, e.Node, true);
                loadTabsForSelectedApp(a);
                openSiteConfigIfExists(a);
                string info = TreeNode2.Registration.GetInfoMessage(a);
                if (!String.IsNullOrEmpty(info))
                {
                    editor.ShowInfoPanel(EInfoType.WARNING, info);
                }
            }
        }

        /// <summary>
        /// Refreshes the node's status before it expands. focusTree is false, so this path never
        /// triggers a full tree reload.
        /// </summary>
        private void onTreeBeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            webSiteSelectedTreeDone(e.Node, false);
        }

        /// <summary>
        /// On F5, walks from the selected node up through its parents to the first node tagged with
        /// a TreeNode2, then refreshes it with focusTree set, which can reload the whole tree. When
        /// no such node exists, nothing happens.
        /// </summary>
        private void onTreeKeyDown(object sender, KeyEventArgs e)
        {
            if (Keys.F5 == e.KeyCode)
            {
                for (TreeNode node = tree.SelectedNode; node != null; node = node.Parent)
                {
                    TreeNode2 a = node.Tag as TreeNode2;
                    if (a != null)
                    {
                        webSiteSelectedTreeDone(node, true);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// A right click only selects the node, so the usual select handlers set up the context
        /// menu for it. A left click on a node that is not selected is left to the selection
        /// events. A left click on the node that is already selected reopens its config, or
        /// dismisses the menu while clickTimer runs.
        /// </summary>
        private void onTreeNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (MouseButtons.Right == e.Button)
            {
                tree.SelectedNode = e.Node;
                return;
            }
            if (e.Node == tree.SelectedNode)
            {
                TreeNode2 a = tree.SelectedNode.Tag as TreeNode2;
                if (a != null)
                {
                    if (!clickTimer.Enabled)
                    {
                        openSiteConfigIfExists(a);
                        return;
                    }
                    stopContextClickTimer();
                }
            }
        }

        /// <summary>
        /// With focusTree set and an image index of 0, the entire site tree is reloaded. Otherwise
        /// only this node's registration status is reloaded. In both cases the node is then
        /// redrawn, with painting suspended between BeginUpdate and EndUpdate.
        /// </summary>
        private void webSiteSelectedTreeDone(TreeNode node, bool focusTree)
        {
            TreeNode2 a = node.Tag as TreeNode2;
            if (a != null)
            {
                {
                    if (TreeHelper.NodeTools.GetImageIndex(a) == 0 && focusTree)
                    {
                        loadWebSitesStart();
                    }
                    else
                    {
                        TreeNode2.Registration.LoadStatus(a);
                    }

                    tree.BeginUpdate();
                    {
                        TreeHelper.NodeTools.UpdateSiteNode(node);
                    }
                    tree.EndUpdate();
                }
            }
        }

        /// <summary>
        /// The menu text is chosen by whether the config file exists, and the config tab is opened
        /// only when it does.
        /// </summary>
        private void openSiteConfigIfExists(TreeNode2 m)
        {
            bool exists = File.Exists(SiteConfig.Accessor.GetConfigPath(m));
            miEditConfig.Text = (string)(exists ? StringTable.ReadText1262Len30() : StringTable.ReadText416Len34());
            if (exists)
            {
                webSiteSelectTab(m, false);
            }
        }

        /// <summary>
        /// Returns true when the pane is empty or holds no editor. Otherwise the editor decides,
        /// and a false result cancels the node change in onTreeBeforeSelect.
        /// </summary>
        private bool tabbedPaneTryClose()
        {
            if (tabbedPane.Controls.Count > 0)
            {
                EditorControl ec = getCurrentEditor();
                if (null != ec)
                {
                    return ec.TryClose(false);
                }
            }
            return true;
        }

        private void onEditorTabSelected(Object ch, String cmd)
        {
        }

        /// <summary>
        /// Does nothing during the first move and while no editor exists.
        /// </summary>
        private void onTabSelected()
        {
            if (!firstMove)
            { if (null != editor) editor.MoveAutocompleteForm(); }
        }

        /// <summary>
        /// A missing physical folder only produces a warning and does not stop anything. The editor
        /// is ensured, and a tab is added for the registration's config file, named after the site
        /// and given its bindings.
        /// </summary>
        private void loadTabsForSelectedApp(TreeNode2 m)
        {
            String result = SiteFolder.Accessor.GetPhysicalPath(m);

            if (!Directory.Exists(result))
            {
                MessageBox.Show(String.Format((string)StringTable.ReadText6056Len74(), result), (string)StringTable.ReadText4152Len38(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            String d = TreeNode2.Registration.GetConfigFile(m);
            showApeConfigTabbedPane();
            editor.AddTab(d, SiteConfig.Accessor.GetName(m), m.getSiteBindings());
        }

        /// <summary>
        /// Creates the editor only when none exists. Clearing the pane first removes the loading
        /// Label left there by loadWebSitesStart.
        /// </summary>
        private void showApeConfigTabbedPane()
        {
            if (null == editor)
            {
                tabbedPane.Controls.Clear();

                editor = new EditorControl(tabbedPane.ClientSize);
                editor.OnEditorTabSelected += new EditorControl.EditorTabSelectedHandler(onEditorTabSelected);
                tabbedPane.Controls.Add(editor);
            }
        }

        /// <summary>
        /// Does nothing without an editor. Focus is forced when the registration has an error. If
        /// the registration can locate the error's line, the new tab jumps to it and takes focus,
        /// and the cast to Control assumes that AddTab returns a control.
        /// </summary>
        private void webSiteSelectTab(TreeNode2 a, bool focusTree)
        {
            if (null != editor)
            {
                // A non-empty Error text switches focusTree to true, whatever value the caller
                // passed in.
                focusTree = focusTree | !String.IsNullOrEmpty(TreeHelper.NodeTools.GetApeRegistration(a).Error);
                IGotoLiner d = editor.AddTab(SiteConfig.Accessor.GetConfigPath(a), a.getTitle(), focusTree, (List<string>)null);
                if (TreeHelper.NodeTools.GetApeRegistration(a).TryFindLineNumber())
                {
                    d.GotoLine(TreeHelper.NodeTools.GetApeRegistration(a).ErrorLineNumber);
                    ((Control)d).Focus();
                }
            }
        }

        private void onMenuItemExitClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Looks for a document under the root directory and starts it through Process. Nothing
        /// happens if the file is missing, and any failure during the attempt is ignored.
        /// </summary>
        private void onMenuItemOpenDocumentClick(object sender, EventArgs e)
        {
            try
            {
                string path = EditorControl.GetApeRootDir();
                path = Path.Combine(path, (string)StringTable.ReadText5370Len30());
                if (File.Exists(path))
                {
                    Process document = new Process();
                    document.StartInfo.FileName = path;
                    document.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Expects a selected node. Nodes without a TreeNode2 tag, such as the placeholder, are
        /// ignored. The config opens with focusTree set.
        /// </summary>
        private void onMenuItemEditClick(object sender, EventArgs e)
        {
            TreeNode2 a = tree.SelectedNode.Tag as TreeNode2;
            if (a == null)
            {
                return;
            }
            webSiteSelectTab(a, true);
        }

        /// <summary>
        /// Setting the menu to null on the incoming node leaves no stale menu in place before
        /// assignContextMenu runs.
        /// </summary>
        private void clearNodeContextMenu(TreeNode node)
        {
            if (node != null)
            {
                node.ContextMenuStrip = null;
            }
        }

        /// <summary>
        /// The timer's Tick handler. It stops the timer and hides the context menu 2500 ms after
        /// the timer was started.
        /// </summary>
        private void contextClickTimer(object sender, EventArgs e)
        {
            stopContextClickTimer();
        }

        private void stopContextClickTimer()
        {
            clickTimer.Stop();
            toolStripContextMenu.Visible = false;
        }

        /// <summary>
        /// The help address is built from the menu item's Tag and the selected site. Items without
        /// a string Tag do nothing, and failures to launch are ignored.
        /// </summary>
        private void onMenuItemHelpClick(object sender, EventArgs e)
        {
            ToolStripMenuItem mi = sender as ToolStripMenuItem;
            if (null != mi)
            {
                TreeNode2 a = tree.SelectedNode.Tag as TreeNode2;
                if (null != a)
                {
                    String helpLink = mi.Tag as String;
                    if (null != helpLink)
                    {
                        try
                        {
                            Process browser = new Process();
                            browser.StartInfo.FileName = TreeHelper.NodeTools.BuildUrl(a, helpLink);
                            browser.Start();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only for a ToolStripMenuItem sender, a tagged selected node and a non-null
        /// miLicense.Tag. The Tag is compared by value with three string-table entries to choose
        /// activate, remove or renew. Any other Tag does nothing.
        /// </summary>
        private void onManageApeSetup(object sender, EventArgs e)
        {
            if (!(sender is ToolStripMenuItem))
            {
                return;
            }

            TreeNode2 selApp = tree.SelectedNode.Tag as TreeNode2;

            if (null == selApp || null == miLicense.Tag)
            {
                return;
            }

            string aspTag = miLicense.Tag as String;

            if (aspTag == (string)StringTable.ReadText5120Len16())
            {
                manageApeSetupActivateApe(selApp);
            }
            else if (aspTag == (string)StringTable.ReadText2858Len14())
            {
                manageApeSetupRemoveTalvotraApe(selApp);
            }
            else if (aspTag == (string)StringTable.ReadText5640Len20())
            {
                manageApeSetupRenewApe(selApp);
            }
        }

        /// <summary>
        /// A registration in integrated mode is activated without asking. Otherwise the user must
        /// confirm with Yes. After activation the node is refreshed with focusTree set, recoloured
        /// and given a new menu, and a confirmation is shown. Any exception is reported by its
        /// message.
        /// </summary>
        private void manageApeSetupActivateApe(TreeNode2 selApp)
        {
            if (TreeHelper.NodeTools.GetApeRegistration(selApp).IntegratedMode || (DialogResult.Yes == MessageBox.Show((string)StringTable.ReadText558Len296(), this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question)))
            {
                try
                {
                    TreeNode2.Registration.Activate(selApp);
                    webSiteSelectedTreeDone(tree.SelectedNode, true);
                    TreeHelper.NodeTools.ApplyNodeColourState(selApp, tree.SelectedNode, true);
                    assignContextMenu(tree.SelectedNode);
                    editor.ShowInfoPanel(EInfoType.INFO, ApeRegistratorConst.TALVOTRA_APE_MODULE_NAME + (string)StringTable.ReadText5210Len50());
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, ApeRegistratorConst.TALVOTRA_APE_MODULE_NAME + (string)StringTable.ReadText4412Len30(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Removes the registration without asking for confirmation, then refreshes, recolours and
        /// re-menus the node as activation does. A failure is reported with the full exception text
        /// rather than only its message.
        /// </summary>
        private void manageApeSetupRemoveTalvotraApe(TreeNode2 selApp)
        {
            try
            {
                TreeNode2.Registration.Remove(selApp);
                webSiteSelectedTreeDone(tree.SelectedNode, true);
                TreeHelper.NodeTools.ApplyNodeColourState(selApp, tree.SelectedNode, true);
                assignContextMenu(tree.SelectedNode);
                editor.ShowInfoPanel(EInfoType.INFO, ApeRegistratorConst.TALVOTRA_APE_MODULE_NAME + (string)StringTable.ReadText2822Len52());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), ApeRegistratorConst.TALVOTRA_APE_MODULE_NAME + (string)StringTable.ReadText5178Len32(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Renews the registration and refreshes the node in the same way. A failure is reported by
        /// its message.
        /// </summary>
        private void manageApeSetupRenewApe(TreeNode2 selApp)
        {
            try
            {
                TreeNode2.Registration.Renew(selApp);
                webSiteSelectedTreeDone(tree.SelectedNode, true);
                TreeHelper.NodeTools.ApplyNodeColourState(selApp, tree.SelectedNode, true);
                assignContextMenu(tree.SelectedNode);
                editor.ShowInfoPanel(EInfoType.INFO, ApeRegistratorConst.TALVOTRA_APE_MODULE_NAME + (string)StringTable.ReadText5798Len52());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ApeRegistratorConst.TALVOTRA_APE_MODULE_NAME + (string)StringTable.ReadText2608Len32(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the site's physical folder through Process. Failures, including a missing folder,
        /// are ignored.
        /// </summary>
        private void manageApeDirectory(object sender, EventArgs e)
        {
            ToolStripMenuItem mi = sender as ToolStripMenuItem;
            if (null != mi)
            {
                TreeNode2 a = tree.SelectedNode.Tag as TreeNode2;
                if (null != a)
                {
                    try
                    {
                        Process browser = new Process();
                        browser.StartInfo.FileName = SiteFolder.Accessor.GetPhysicalPath(a);
                        browser.Start();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// components holds the image list, both context menus and the timer, so disposing it
        /// releases them together with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the tree-mode layout: a split container with the TreeView on the left and
        /// tabbedPane on the right, two context menus, and the image list and timer owned by
        /// components. Layout is suspended while controls are added and resumed at the end. The
        /// Load, Shown and FormClosing handlers are attached here.
        /// </summary>
        private void initComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.toolStripMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miEditConfig = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miLicense = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.miLicenseManager = new System.Windows.Forms.ToolStripMenuItem();
            this.miOpenDirectory = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miRootEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.clickTimer = new System.Windows.Forms.Timer(this.components);
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.tree = new System.Windows.Forms.TreeView();
            this.tabbedPane = new System.Windows.Forms.Panel();
            this.toolStripMenu.SuspendLayout();
            this.toolStripContextMenu.SuspendLayout();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.SuspendLayout();
            //
            // imageList
            //
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject((string)StringTable.ReadText3762Len52())));
            // The keys set here name images 0 to 4 only. Images 5 to 9 get empty keys and can be
            // reached only by index.
            this.imageList.TransparentColor = System.Drawing.Color.White;
            this.imageList.Images.SetKeyName(0, (string)StringTable.ReadText4364Len20());
            this.imageList.Images.SetKeyName(1, (string)StringTable.ReadText1292Len16());
            this.imageList.Images.SetKeyName(2, (string)StringTable.ReadText4132Len20());
            this.imageList.Images.SetKeyName(3, (string)StringTable.ReadText2458Len34());
            this.imageList.Images.SetKeyName(4, (string)StringTable.ReadText3898Len30());
            this.imageList.Images.SetKeyName(5, "");
            this.imageList.Images.SetKeyName(6, "");
            this.imageList.Images.SetKeyName(7, "");
            this.imageList.Images.SetKeyName(8, "");
            this.imageList.Images.SetKeyName(9, "");
            //
            // toolStripMenu
            //
            this.toolStripMenu.Font = new System.Drawing.Font((string)StringTable.ReadText4004Len40(), 8.150944f);
            this.toolStripMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.miEditConfig,
                this.toolStripSeparator1,
                this.miLicense,
                this.toolStripSeparator2,
                this.miLicenseManager,
                this.miOpenDirectory,
                this.toolStripSeparator3});
            this.toolStripMenu.Name = (string)StringTable.ReadText5308Len32();
            this.toolStripMenu.ShowImageMargin = false;
            this.toolStripMenu.Size = new System.Drawing.Size(237, 110);
            //
            // miEditConfig
            //
            this.miEditConfig.Name = (string)StringTable.ReadText2914Len54();
            this.miEditConfig.Size = new System.Drawing.Size(236, 22);
            this.miEditConfig.Text = (string)StringTable.ReadText1262Len30();
            this.miEditConfig.Click += new System.EventHandler(this.onMenuItemEditClick);
            //
            // toolStripSeparator1
            //
            this.toolStripSeparator1.Name = (string)StringTable.ReadText5528Len36();
            this.toolStripSeparator1.Size = new System.Drawing.Size(233, 6);
            //
            // miLicense
            //
            this.miLicense.Name = (string)StringTable.ReadText3814Len24();
            this.miLicense.Size = new System.Drawing.Size(236, 22);
            this.miLicense.Text = (string)StringTable.ReadText4044Len58();
            this.miLicense.Click += new System.EventHandler(this.onManageApeSetup);
            //
            // toolStripSeparator2
            //
            this.toolStripSeparator2.Name = (string)StringTable.ReadText4884Len36();
            this.toolStripSeparator2.Size = new System.Drawing.Size(233, 6);
            //
            // miLicenseManager
            //
            this.miLicenseManager.Name = (string)StringTable.ReadText5910Len86();
            this.miLicenseManager.Size = new System.Drawing.Size(236, 22);
            this.miLicenseManager.Text = (string)StringTable.ReadText1318Len60();
            this.miLicenseManager.Click += new System.EventHandler(this.onLicenseManagerClick);
            //
            // miOpenDirectory
            //
            this.miOpenDirectory.Name = (string)StringTable.ReadText1654Len48();
            this.miOpenDirectory.Size = new System.Drawing.Size(236, 22);
            this.miOpenDirectory.Text = (string)StringTable.ReadText250Len16();
            this.miOpenDirectory.Click += new System.EventHandler(this.manageApeDirectory);
            //
            // toolStripSeparator3
            //
            this.toolStripSeparator3.Name = (string)StringTable.ReadText5850Len36();
            this.toolStripSeparator3.Size = new System.Drawing.Size(233, 6);
            //
            // toolStripContextMenu
            //
            this.toolStripContextMenu.Font = new System.Drawing.Font((string)StringTable.ReadText4004Len40(), 8.074766f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.toolStripContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.miRootEdit});
            this.toolStripContextMenu.Name = (string)StringTable.ReadText4562Len50();
            this.toolStripContextMenu.ShowImageMargin = false;
            this.toolStripContextMenu.Size = new System.Drawing.Size(157, 26);
            //
            // miRootEdit
            //
            this.miRootEdit.Name = (string)StringTable.ReadText3838Len60();
            this.miRootEdit.Size = new System.Drawing.Size(156, 22);
            this.miRootEdit.Text = (string)StringTable.ReadText1262Len30();
            this.miRootEdit.Click += new System.EventHandler(this.onMenuItemEditClick);
            //
            // clickTimer
            //
            this.clickTimer.Interval = 2500;
            this.clickTimer.Tick += new System.EventHandler(this.contextClickTimer);
            //
            // splitContainer
            //
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            // Panel1 is fixed, so resizing the form widens or narrows only the editor side, while
            // the tree keeps its 200-pixel width.
            this.splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.splitContainer.Name = (string)StringTable.ReadText3030Len30();
            //
            // splitContainer.Panel1
            //
            this.splitContainer.Panel1.Controls.Add(this.tree);
            //
            // splitContainer.Panel2
            //
            this.splitContainer.Panel2.BackColor = System.Drawing.SystemColors.Control;
            this.splitContainer.Panel2.Controls.Add(this.tabbedPane);
            this.splitContainer.Size = new System.Drawing.Size(702, 498);
            this.splitContainer.SplitterDistance = 200;
            this.splitContainer.SplitterWidth = 3;
            this.splitContainer.TabIndex = 0;
            this.splitContainer.TabStop = false;
            //
            // tree
            //
            this.tree.BackColor = System.Drawing.SystemColors.Window;
            this.tree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tree.ForeColor = System.Drawing.SystemColors.WindowText;
            // HideSelection is off, so the selected site stays highlighted while the editor has
            // focus.
            this.tree.HideSelection = false;
            this.tree.ImageIndex = 0;
            this.tree.ImageList = this.imageList;
            this.tree.Location = new System.Drawing.Point(0, 0);
            this.tree.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.tree.Name = (string)StringTable.ReadText3762Len10();
            this.tree.SelectedImageIndex = 0;
            this.tree.ShowRootLines = false;
            this.tree.Size = new System.Drawing.Size(200, 498);
            this.tree.TabIndex = 0;
            this.tree.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.onTreeBeforeExpand);
            this.tree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.onTreeAfterSelect);
            this.tree.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.onTreeNodeMouseClick);
            this.tree.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.onTreeBeforeSelect);
            this.tree.KeyDown += new System.Windows.Forms.KeyEventHandler(this.onTreeKeyDown);
            //
            // tabbedPane
            //
            this.tabbedPane.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabbedPane.Location = new System.Drawing.Point(0, 0);
            this.tabbedPane.Margin = new System.Windows.Forms.Padding(0);
            this.tabbedPane.Name = (string)StringTable.ReadText5886Len24();
            this.tabbedPane.Size = new System.Drawing.Size(499, 498);
            this.tabbedPane.TabIndex = 1;
            //
            // MainForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(702, 498);
            this.Controls.Add(this.splitContainer);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject((string)StringTable.ReadText4518Len16())));
            this.MinimumSize = new System.Drawing.Size(430, 330);
            this.Name = (string)StringTable.ReadText4976Len16();
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = (string)StringTable.ReadText4152Len38();
            this.Load += new System.EventHandler(this.onFormLoad);
            // Shown starts the site load. It is attached only here, so the load happens only in
            // tree mode.
            this.Shown += new System.EventHandler(this.onFormShown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.onFormClosingEvent);
            this.toolStripMenu.ResumeLayout(false);
            this.toolStripContextMenu.ResumeLayout(false);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
