/*
 * Adds the Zoo editor to the manager. InitPlugin puts a Zoo tab holding a ZooControlContainer into
 * the manager's tab control. Every node selection passes one shared ServerAPI and the node to that
 * container, and while the tab is selected the File and Application menus call into it. The
 * manager's save and unsaved-change queries are forwarded to the container too.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Talvotra.Manager.Lib;
using Talvotra.Zoo.Helper;

namespace Talvotra.Manager.ZooEditor
{
	/// <summary>
	/// The Zoo editor as a plug-in of the manager: the Zoo tab, its menu, and the server API it
	/// hands to the panels with each selected node.
	/// </summary>
	public class ZooEditorPlugin : ITalvotraManagerPlugin
	{
		private ITalvotraManager _manager;
		private IServerAPI _serverApi;
		private ZooControlContainer _container;
		private TabPage _tabPage;
		private IIISNode _node;

		public void InitPlugin(ITalvotraManager manager)
		{
			_manager = manager;
			// One ServerAPI, which reads the IIS configuration when constructed, serves every node
			// selected for the plug-in's whole life.
			_serverApi = new ServerAPI();
			_container = new ZooControlContainer(manager);
			_container.Dock = DockStyle.Fill;
			_tabPage = new TabPage("Zoo");
			_tabPage.Controls.Add(_container);
			// The container is closed when the manager disposes the tab.
			_tabPage.Disposed += delegate { _container.Close(); };
			manager.GetTabPlaceholder().GetControl().TabPages.Add(_tabPage);
		}

		public void OnNodeChanged(IIISNode iisNode, TreeNode node)
		{
			_node = iisNode;
			_container.InitPath(_serverApi, iisNode);
		}

		/// <summary>
		/// True when unsaved changes remain; the panels answer whether they saved.
		/// </summary>
		public bool TrySaveChanges()
		{
			return !_container.TrySaveChanges();
		}

		public bool HasUnsavedChanges()
		{
			return _container.HasUnsavedChanges();
		}

		public int GetOrderNubmer()
		{
			return 0;
		}

		public string GetDescriptionAndVersion()
		{
			return "Talvotra Zoo editor, version " + Assembly.GetExecutingAssembly().GetName().Version;
		}

		public void OnTabChanged(TabPage selectedTab)
		{
			// A new menu is built every time this tab becomes the selected one.
			if (selectedTab == _tabPage)
				_manager.SetMenu(getMenu());
		}

		private MenuStrip getMenu()
		{
			MenuStrip menu = new MenuStrip();
			ToolStripMenuItem file = new ToolStripMenuItem("File");
			ToolStripMenuItem apply = Item(file, "Apply", Keys.Control | Keys.S, delegate { _container.TrySaveChanges(); });
			ToolStripMenuItem reload = Item(file, "Reload", Keys.Control | Keys.R, delegate { _container.Reload(); });
			// Enabled states are set each time the menu opens, so they reflect the node at that
			// moment; until the File menu first opens, Apply and Reload start enabled and their
			// shortcuts work.
			file.DropDownOpening += delegate { apply.Enabled = reload.Enabled = _node != null; };

			ToolStripMenuItem application = new ToolStripMenuItem("Application");
			ToolStripMenuItem properties = Item(application, "Properties", Keys.None, delegate { _container.ShowProperties(); });
			ToolStripMenuItem console = Item(application, "Start web console", Keys.None, delegate { _container.StartWebConsole(); });
			ToolStripMenuItem ide = Item(application, "Start IDE", Keys.None, delegate { _container.StartIde(); });
			ToolStripMenuItem export = Item(application, "Export environment", Keys.None, delegate { _container.ExportEnvs(); });
			application.DropDownOpening += delegate
			{
				// Properties, IDE and export need a selected application, while the console
				// depends only on whether the container allows it.
				properties.Enabled = ide.Enabled = export.Enabled = _container.IsApplicationSelected;
				console.Enabled = _container.IsWebConsoleAllowed;
			};

			ToolStripMenuItem help = new ToolStripMenuItem("Help");
			Item(help, "About", Keys.None, delegate { _manager.ShowAbout(); });

			menu.Items.AddRange(new ToolStripItem[] { file, application, help });
			return menu;
		}

		/// <summary>
		/// Adds an item under parent and returns it so the caller can toggle it later; Keys.None
		/// gives no shortcut.
		/// </summary>
		private static ToolStripMenuItem Item(ToolStripMenuItem parent, string text, Keys keys, EventHandler click)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(text);
			item.ShortcutKeys = keys;
			item.Click += click;
			parent.DropDownItems.Add(item);
			return item;
		}
	}
}
