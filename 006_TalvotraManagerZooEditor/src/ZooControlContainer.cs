using System;
using System.Windows.Forms;
using Talvotra.Manager.Lib;
using Talvotra.Manager.ZooEditor.Controls;
using Talvotra.Zoo.Helper;

namespace Talvotra.Manager.ZooEditor
{
	public partial class ZooControlContainer : UserControl, IZooControl
	{
		#region Data Members
		private ITalvotraManager _manager;
		private IZooControl _zooControl;
		#endregion
		#region Events
		public event EventHandler Modified;
		public event EventHandler ApplicationSelected;
		#endregion
		#region Ctors
		public ZooControlContainer(ITalvotraManager manager)
		{
			InitializeComponent();
			this._manager = manager;
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Initializes path.
		/// </summary>
		/// <param name="serverApi">IServerAPI object of the control, which never be <see langword="null"/>.</param>
		/// <param name="iisNode">Node of the control, which never be <see langword="null"/>.</param>
		public void InitPath(IServerAPI serverApi, IIISNode iisNode)
		{
			// A node with no parent is the server and any other node is an application. The child
			// control is replaced only when the kind changes, so moving between nodes of the same
			// kind reuses it along with its handlers.
			if (iisNode.Parent == null)
			{
				if(!(_zooControl is ZooServerControl))
				{
					_zooControl = new ZooServerControl();
					// Child events are raised again with this container as sender, so listeners
					// don't depend on which child is active.
					_zooControl.Modified += ZooControlOnModified;
					SetZooControl(_zooControl as UserControl);
				}
			}
			else if (!(_zooControl is ZooWebappControl))
			{
				_zooControl = new ZooWebappControl(_manager);
				_zooControl.Modified += ZooControlOnModified;
				((ZooWebappControl)_zooControl).ApplicationSelected += OnApplicationSelected;
				SetZooControl(_zooControl as UserControl);
			}
			// This runs for every node, whether the child is new or reused.
			_zooControl.InitPath(serverApi, iisNode);
		}
		private void OnApplicationSelected(object sender, EventArgs e)
		{
			if (ApplicationSelected != null)
			{
				ApplicationSelected(this, EventArgs.Empty);
			}
		}
		private void ZooControlOnModified(object sender, EventArgs eventArgs)
		{
			if (Modified != null)
			{
				Modified(this, eventArgs);
			}
		}
		/// <summary>
		/// Before any child exists there is nothing unsaved, and saving counts as success.
		/// </summary>
		public bool HasUnsavedChanges()
		{
			return _zooControl != null && _zooControl.HasUnsavedChanges();
		}
		public bool TrySaveChanges()
		{
			return _zooControl == null || _zooControl.TrySaveChanges();
		}
		/// <summary>
		/// This and the toolbar actions below expect InitPath to have run already, since they call
		/// the child directly.
		/// </summary>
		public void Reload()
		{
			_zooControl.Reload();
		}
		public void Close()
		{
			if (_zooControl != null)
			{
				_zooControl.Close();
			}
		}
		/// <summary>
		/// Gets whether application is selected.
		/// </summary>
		public bool IsApplicationSelected
		{
			get { return _zooControl != null && _zooControl.IsApplicationSelected; }
		}

		/// <summary>
		/// Gets whether Web Console is allowed.
		/// </summary>
		public bool IsWebConsoleAllowed
		{
			get { return _zooControl != null && _zooControl.IsWebConsoleAllowed; }
		}
		/// <summary>
		/// Performs when user click on Properties button on toolbar.
		/// </summary>
		public void ShowProperties()
		{
			_zooControl.ShowProperties();
		}
		/// <summary>
		/// Performs when user clicked on Web Console button on toolbar.
		/// </summary>
		public void StartWebConsole()
		{
			_zooControl.StartWebConsole();
		}
		public void StartIde()
		{
			_zooControl.StartIde();
		}
		/// <summary>
		/// Performs when user clicked on Export to IDE button on toolbar.
		/// </summary>
		public void ExportEnvs()
		{
			_zooControl.ExportEnvs();
		}
		#endregion
		#region Implementation
		private void SetZooControl(UserControl control)
		{
			// Layout is suspended while the old child is removed and the new one added, so the
			// swap lays out once.
			SuspendLayout();
			control.Dock = DockStyle.Fill;
			// The top padding leaves a 10-pixel gap above the child's content.
			control.Padding = new Padding(0, 10, 0, 0);
			control.PerformLayout();
			Control[] oldControls = new Control[Controls.Count];
			Controls.CopyTo(oldControls, 0);
			Controls.Clear();
			Controls.Add(control);
			ResumeLayout(true);
			foreach (Control oldControl in oldControls)
			{
				// The old child's file watcher is closed first, so it raises no events on the
				// disposed control.
				if (oldControl is IZooControl)
					((IZooControl)oldControl).Close();
				oldControl.Dispose();
			}
		} 
		#endregion
	}
}
