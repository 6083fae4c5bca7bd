/*
 * Hosts plug-ins found as DLLs in the program's folder, beside a tree of IIS nodes. The form
 * passes itself to each plug-in's InitPlugin and lends them its tab control and menu slot. It
 * tells every plug-in, in load order, when the tree selection or the selected tab changes. Before
 * the tree selection moves or the window closes, each plug-in with unsaved changes is offered a
 * save and can stop the move.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Talvotra.Manager.Lib;

namespace ManagerExample
{
    /// <summary>
    /// The manager's window: the IIS tree on the left, the plug-ins' tabs on the right and the
    /// active plug-in's menu on top.
    /// </summary>
    public class MainForm : Form, ITalvotraManager, ITabPlaceholder
    {
        private readonly TreeView _tree = new TreeView();
        private readonly TabControl _tabs = new TabControl();
        private readonly List<ITalvotraManagerPlugin> _plugins;
        private MenuStrip _menu;

        public MainForm()
        {
            Text = "Talvotra manager";
            Width = 1000;
            Height = 700;
            _tree.Dock = DockStyle.Left;
            _tree.Width = 250;
            // Keeps the selected node highlighted while the tree does not have focus.
            _tree.HideSelection = false;
            _tree.BeforeSelect += OnBeforeSelect;
            _tree.AfterSelect += OnAfterSelect;
            _tabs.Dock = DockStyle.Fill;
            _tabs.SelectedIndexChanged += delegate { OnTabChanged(); };
            // The Fill tabs are added before the Left tree because docking runs from the end of
            // Controls, so the tree takes its strip first.
            Controls.Add(_tabs);
            Controls.Add(_tree);

            _plugins = LoadPlugins(AppDomain.CurrentDomain.BaseDirectory);
            foreach (ITalvotraManagerPlugin plugin in _plugins)
                plugin.InitPlugin(this);
            // Called once directly so every plug-in sees the tab selected at start, before any
            // change event.
            OnTabChanged();

            ConfigNode server = new ConfigNode(new ConfigIisManager());
            _tree.Nodes.Add(CreateTreeNode(server));
            _tree.ExpandAll();
        }

        public IList<ITalvotraManagerPlugin> Plugins { get { return _plugins; } }

        public TreeView Tree { get { return _tree; } }

        /// <summary>
        /// Creates the plug-ins found in the Talvotra.Manager.*.dll files of the folder, in the
        /// order of their numbers.
        /// </summary>
        public static List<ITalvotraManagerPlugin> LoadPlugins(string folder)
        {
            List<ITalvotraManagerPlugin> res = new List<ITalvotraManagerPlugin>();
            // Only exported, concrete types that implement the plug-in interface and have a public
            // parameterless constructor are created. A DLL that fails to load throws out of
            // LoadPlugins and so out of the form's constructor.
            foreach (string file in Directory.GetFiles(folder, "Talvotra.Manager.*.dll"))
                foreach (Type t in Assembly.LoadFrom(file).GetExportedTypes())
                    if (typeof(ITalvotraManagerPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                        res.Add((ITalvotraManagerPlugin)Activator.CreateInstance(t));
            // The sort gives a fixed order whatever order GetFiles returns. List.Sort is not
            // stable, so plug-ins with equal numbers may come in any order.
            res.Sort((a, b) => a.GetOrderNubmer().CompareTo(b.GetOrderNubmer()));
            return res;
        }

        private static TreeNode CreateTreeNode(IisNodeBase node)
        {
            TreeNode tn = new TreeNode(node.Name);
            tn.Tag = node;
            // Builds the whole subtree at once, depth-first, and stores each node in Tag so
            // OnAfterSelect can cast it back.
            foreach (IisNodeBase child in node.GetOrUpdateChildren())
                tn.Nodes.Add(CreateTreeNode(child));
            return tn;
        }

        private void OnBeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            e.Cancel = !AskToSave();
        }

        private void OnAfterSelect(object sender, TreeViewEventArgs e)
        {
            foreach (ITalvotraManagerPlugin plugin in _plugins)
                plugin.OnNodeChanged((IIISNode)e.Node.Tag, e.Node);
        }

        /// <summary>
        /// Offers to save the plug-ins' unsaved changes; false when the user cancels or a save
        /// fails.
        /// </summary>
        private bool AskToSave()
        {
            foreach (ITalvotraManagerPlugin plugin in _plugins)
            {
                if (!plugin.HasUnsavedChanges())
                    continue;
                // Answering No moves on to the next plug-in without saving; Cancel stops at once
                // and blocks the change.
                DialogResult res = MessageBox.Show(this, "Save the changes?", plugin.GetDescriptionAndVersion(),
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (res == DialogResult.Cancel || (res == DialogResult.Yes && plugin.TrySaveChanges()))
                    return false;
            }
            return true;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            e.Cancel = !AskToSave();
            base.OnFormClosing(e);
        }

        private void OnTabChanged()
        {
            foreach (ITalvotraManagerPlugin plugin in _plugins)
                plugin.OnTabChanged(_tabs.SelectedTab);
        }

        public ITabPlaceholder GetTabPlaceholder()
        {
            return this;
        }

        public TabControl GetControl()
        {
            return _tabs;
        }

        public void SetMenu(MenuStrip menu)
        {
            // Only one plug-in menu is shown at a time; the previous one is removed from the form.
            if (_menu != null)
                Controls.Remove(_menu);
            _menu = menu;
            menu.Dock = DockStyle.Top;
            Controls.Add(menu);
            // SendToBack puts the menu at the end of Controls, so it docks first and spans the
            // full width above both the tree and the tabs.
            menu.SendToBack();
            MainMenuStrip = menu;
        }

        public void ShowAbout()
        {
            string text = "Talvotra manager";
            foreach (ITalvotraManagerPlugin plugin in _plugins)
                text += "\n" + plugin.GetDescriptionAndVersion();
            MessageBox.Show(this, text, "About", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
