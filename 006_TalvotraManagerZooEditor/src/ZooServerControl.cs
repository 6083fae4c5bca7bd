/*
 * Hosts a server settings panel with a web console checkbox and a checkable list of engines,
 * edited in memory and written through the server API when Apply or TrySaveChanges calls Save.
 * InitPath must run first: it stores the API and node, loads engines and console status, and on a
 * local server starts watching the node's web config file. Edits go through the HasChanges setter,
 * which enables Apply and raises Modified but does nothing while _ignoreChangesEvents is set
 * during loading. An outside change to the watched file reloads the panel, or asks first when
 * edits are pending.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Talvotra.Manager.Lib;
using System.Collections.Generic;

namespace Talvotra.Manager.ZooEditor
{
	public class ZooServerControl : System.Windows.Forms.UserControl, IZooControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox groupBoxProperties;
		private System.Windows.Forms.CheckBox checkBoxConsole;
		private Talvotra.Zoo.Helper.IServerAPI _serverApi;
		/// <summary>
		/// Console state waiting to be saved; set by the checkbox and by ShowConsoleStatus, read by
		/// SaveConsoleStatus.
		/// </summary>
		private bool _consoleEnabled = false;
		private bool _hasChanges;
		private IIISNode _iisNode;
		private FileWatcherNotificator _fileWatcherNotificator = null;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ListView _enginesListView;
		private System.Windows.Forms.Panel panelEnginesButtons;
		private System.Windows.Forms.Button buttonEngineEdit;
		private System.Windows.Forms.Button buttonEngineDelete;
		private System.Windows.Forms.Button buttonEngineToggle;
		/// <summary>
		/// Starts true, so the checkbox change that ShowConsoleStatus causes while loading is not
		/// counted as an edit; InitPath clears it once loading ends.
		/// </summary>
		private bool _ignoreChangesEvents = true;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button buttonSave;

		public event EventHandler Modified;

		/// <summary>
		/// UpdateEnginesButtons runs while the list is still empty, so the engine buttons start
		/// disabled; the watcher is created here but only started by InitPath on a local server.
		/// </summary>
		public ZooServerControl()
		{
			InitializeComponent();
			UpdateEnginesButtons();

			Enter += new EventHandler( OnEnter );

			_fileWatcherNotificator = new FileWatcherNotificator( "IIS configuration" );
			_fileWatcherNotificator.Changed += new FileWatcherNotificator.FileWatcherEvent( OnFileChange );
		}

		// Clean up any resources being used.
		protected override void Dispose( bool disposing ) {
			if ( disposing && ( components != null ) )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region IZooControl members

		/// <summary>
		/// _hasChanges is reset directly because the HasChanges setter is a no-op while
		/// _ignoreChangesEvents is true.
		/// </summary>
		public void InitPath( Talvotra.Zoo.Helper.IServerAPI serverApi, IIISNode iisNode )
		{
			_ignoreChangesEvents = true;
			_serverApi = serverApi;
			_iisNode = iisNode;

			ShowServerEngines();
			ShowConsoleStatus();

			if ( _serverApi.IsLocalServer() ) {
				_fileWatcherNotificator.Init( _iisNode.getWebConfigPhysicalPath() );
				_fileWatcherNotificator.Start();
			}

			_hasChanges = false;
			_ignoreChangesEvents = false;
		}

		void OnEnter( object sender, System.EventArgs eventArgs )
		{

		}

		public bool HasUnsavedChanges() {
			return HasChanges;
		}

		/// <summary>
		/// Returns true when nothing was pending or both writes succeeded; a failed write leaves
		/// HasChanges true.
		/// </summary>
		public bool TrySaveChanges() {
			Save();
			return !HasChanges;
		}

		/// <summary>
		/// For a local server backed by the concrete ServerAPI, the server manager is refreshed
		/// before InitPath reads engines and console status again; the final HasChanges assignment
		/// runs with the flag clear, so it disables Apply and raises Modified.
		/// </summary>
		public void Reload() {
			if ( _serverApi.IsLocalServer() ) {
				Talvotra.Zoo.Helper.ServerAPI serverApi = _serverApi as Talvotra.Zoo.Helper.ServerAPI;
				if ( serverApi != null ) {
					serverApi.RefreshServerManager();
				}
			}

			this.InitPath( _serverApi, _iisNode );
			HasChanges = false;
		}

		public void Close() {
			this._fileWatcherNotificator.Close();
		}

		public bool IsApplicationSelected {
			get { return false; }
		}

		public bool IsWebConsoleAllowed {
			get { return false; }
		}

		public void ShowProperties() {
			throw new NotSupportedException();
		}

		public void StartWebConsole() {
			throw new NotSupportedException();
		}

		public void StartIde() {
			throw new NotSupportedException();
		}

		public void ExportEnvs() {
			throw new NotSupportedException();
		}

		#endregion

		#region Controls handlers and routine

		/// <summary>
		/// While _ignoreChangesEvents is true an assignment is dropped entirely: the flag, the
		/// Apply button and Modified all stay as they are.
		/// </summary>
		private bool HasChanges
		{
			get { return _hasChanges; }
			set
			{
				if ( !_ignoreChangesEvents )
				{
					_hasChanges = value;
					buttonSave.Enabled = _hasChanges;
					if ( Modified != null )
						Modified( this, new EventArgs() );
				}
			}
		}

		private void buttonSave_Click( object sender, System.EventArgs e ) {
			Save();
		}

		public void Save() {
			if ( HasChanges ) {
				// The watcher is paused so the panel's own write is not taken for an outside change.
				_fileWatcherNotificator.Stop();
				// Engines are written before console status; if SaveEngines fails, the && skips
				// SaveConsoleStatus and the edits stay pending. The watcher is restarted whether
				// or not the writes succeeded.
				if ( SaveEngines() && SaveConsoleStatus() ) {
					ShowConsoleStatus();
					ShowServerEngines();
					HasChanges = false;
				}
				_fileWatcherNotificator.Start();
			}
		}

		#endregion Controls handlers and routine

		#region Engines routine

		public Talvotra.Zoo.Helper.ZooEngine[] GetEngines() {
			return _serverApi.GetEngines();
		}

		/// <summary>
		/// Replaces every row with one EngineListViewItem per engine read from the server, so any
		/// unsaved list edits are dropped.
		/// </summary>
		void ShowServerEngines()
		{
			Talvotra.Zoo.Helper.ZooEngine[] engines = GetEngines();
			this._enginesListView.Items.Clear();

			foreach ( Talvotra.Zoo.Helper.ZooEngine engine in engines ) {
				EngineListViewItem listItem = new EngineListViewItem();
				this._enginesListView.Items.Add( listItem );
				listItem.Engine = engine;
			}
		}

		/// <summary>
		/// Sends the whole list as it now stands, so deleted rows are left out and toggled or
		/// edited engines go with their new values; rows that are not EngineListViewItem are
		/// skipped.
		/// </summary>
		bool SaveEngines() {
			List<Talvotra.Zoo.Helper.ZooEngine> engines = new List<Talvotra.Zoo.Helper.ZooEngine>();
			foreach ( ListViewItem listItem in this._enginesListView.Items ) {
				EngineListViewItem engineItem = listItem as EngineListViewItem;
				if ( engineItem != null ) {
					engines.Add( engineItem.Engine );
				}
			}

			try {
				_serverApi.SetEngines( engines.ToArray() );
			} catch ( Exception exc ) {
				MessageBox.Show( "Could not save Zoo engines:\n" + exc.ToString(), "Talvotra Zoo properties",
					MessageBoxButtons.OK, MessageBoxIcon.Error );
				return false;
			}

			return true;
		}



		/// <summary>
		/// A non-null listItem is used as given; otherwise the single selected row is cast and
		/// passed back through the ref parameter. With no selection the result is null and listItem
		/// stays null.
		/// </summary>
		Talvotra.Zoo.Helper.ZooEngine GetSelectedEngine( ref EngineListViewItem listItem ) {
			if ( listItem != null ) {
				return listItem.Engine;
			} else {
				ListView.SelectedListViewItemCollection selectedItems = _enginesListView.SelectedItems;
				if ( selectedItems.Count == 1 ) {
					listItem = ( EngineListViewItem )selectedItems[0];
					return listItem.Engine;
				}
			}

			return null;
		}

		/// <summary>
		/// Flips disabled and assigns the engine back to the row so it shows the new state, then
		/// marks a change and refreshes the toggle button's text.
		/// </summary>
		void ToggleEngineAndItem( EngineListViewItem listItem, Talvotra.Zoo.Helper.ZooEngine engine ) {
			engine.disabled = !engine.disabled;
			listItem.Engine = engine;
			_enginesListView.Invalidate();

			HasChanges = true;
			UpdateEnginesButtons();
		}

		private void EngineToggle_Click( object sender, System.EventArgs e ) {
			EngineListViewItem listItem = null;
			Talvotra.Zoo.Helper.ZooEngine engine = GetSelectedEngine( ref listItem );
			if ( engine != null ) {
				ToggleEngineAndItem( listItem, engine );
			}
		}

		private void EngineEdit_Click( object sender, System.EventArgs e ) {
			EngineListViewItem listItem = null;
			Talvotra.Zoo.Helper.ZooEngine engine = GetSelectedEngine( ref listItem );
			if ( engine != null ) {
				Forms.EngineEditor dlg = new Forms.EngineEditor( engine );
				DialogResult res = dlg.ShowDialog();
				if ( DialogResult.OK == res ) {
					Talvotra.Zoo.Helper.ZooEngine engine2 = dlg.GetEngine();
					listItem.Engine = engine2;
					
					HasChanges = true;
					_enginesListView.Invalidate();
				}
			}
		}

		private void EngineDelete_Click( object sender, System.EventArgs e ) {
			EngineListViewItem listItem = null;
			Talvotra.Zoo.Helper.ZooEngine engine = GetSelectedEngine( ref listItem );
			if ( engine != null ) {
				// Only user engines can be removed, and the removal lives only in the list until
				// Save sends the shorter list.
				if ( engine.isUserEngine ) {
					if ( MessageBox.Show( "Are you sure to remove engine " + engine.displayName + "?\nIt can not undo.",
						"Removing user engine", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes ) {
						this._enginesListView.Items.Remove( listItem );
						HasChanges = true;
					}
				} else {
					MessageBox.Show( "You can not delete non-user engines",
						"Removing non-user engine", MessageBoxButtons.OK, MessageBoxIcon.Error );
				}
			}
		}

		private void _enginesListView_DoubleClick( object sender, System.EventArgs e ) {
			EngineEdit_Click( sender, e );
		}

		private void _enginesListView_ItemSelectionChanged( object sender, ListViewItemSelectionChangedEventArgs e ) {
			UpdateEnginesButtons();
		}

		private void UpdateEnginesButtons() {
			EngineListViewItem listItem = null;
			Talvotra.Zoo.Helper.ZooEngine engine = GetSelectedEngine( ref listItem );
			if ( engine != null ) {
				buttonEngineEdit.Enabled = true;
				buttonEngineToggle.Enabled = true;
				// The text names the action the button will take, so a disabled engine shows
				// Enable.
				buttonEngineToggle.Text = engine.disabled ? "Enable" : "Disable";
				buttonEngineDelete.Enabled = engine.isUserEngine;
			} else {
				buttonEngineEdit.Enabled = false;
				buttonEngineToggle.Enabled = false;
				buttonEngineDelete.Enabled = false;
			}
			checkBoxConsole.Enabled = true;
		}

		#endregion Engines routine

		#region Console routine

		private void checkBoxConsole_Changed( object sender, System.EventArgs e )
		{
			_consoleEnabled = checkBoxConsole.Checked;
			HasChanges = true;
		}

		private void ShowConsoleStatus() {
			_consoleEnabled = _serverApi.IsWebConsoleEnabled("");
			checkBoxConsole.Checked = _consoleEnabled;
		}

		private bool SaveConsoleStatus() {
			try {
				_serverApi.SetWebConsoleEnabled( "", _consoleEnabled );
			} catch ( Exception exc ) {
				MessageBox.Show( "Could not save Web console status:\n" + exc.ToString(), "Talvotra Zoo properties",
					MessageBoxButtons.OK, MessageBoxIcon.Error );
				return false;
			}

			return true;
		}

		#endregion Console routine

		/// <summary>
		/// Set on a left double click so that ItemCheck undoes the checkbox flip the list view
		/// makes on a double click, which opens the editor instead.
		/// </summary>
		bool _checkFromDoubleClick;

		private void _enginesListView_MouseDown( object sender, MouseEventArgs e ) {
			if ( e.Button == MouseButtons.Left && e.Clicks > 1 ) {
				_checkFromDoubleClick = true;
			}
		}

		private void _enginesListView_ItemCheck( object sender, ItemCheckEventArgs e ) {
			if ( _checkFromDoubleClick ) {
				// Keeping NewValue equal to CurrentValue cancels the flip, and the flag is cleared
				// so the next check change goes through.
				e.NewValue = e.CurrentValue;
				_checkFromDoubleClick = false;
			}
		}

		/// <summary>
		/// Check changes raised while the row reports IsInUpdate are skipped; any other one toggles
		/// that row's engine by the same path as the toggle button, and the row is passed in so the
		/// checked row is used, not the selection.
		/// </summary>
		private void _enginesListView_ItemChecked( object sender, ItemCheckedEventArgs e ) {
			EngineListViewItem listItem = e.Item as EngineListViewItem;
			if ( listItem != null && listItem.IsInUpdate ) {
				return;
			}
			Talvotra.Zoo.Helper.ZooEngine engine = GetSelectedEngine( ref listItem );
			if ( engine != null ) {
				ToggleEngineAndItem( listItem, engine );
			}
		}

		#region IIIS config handlers

		void OnReloadRequest( object sender, EventArgs e )
		{
			Reload();
		}

		void OnFileRename( object sender, EventArgs e )
		{
		}

		void OnFileDelete( object sender, EventArgs e )
		{
		}

		void OnFileChange( object sender, EventArgs e )
		{
			// An outside change to the config file reloads the panel on the UI thread, after
			// asking when the panel holds unsaved edits.
			if ( InvokeRequired ) {
				// BeginInvoke posts the same call to the UI thread without blocking the thread
				// that raised the event.
				BeginInvoke( new EventHandler( OnFileChange ), sender, e );
				return;
			}
			// With pending edits the message goes to RequestReloadMessageBox together with
			// OnReloadRequest as the handler that reloads.
			if ( HasChanges )
				UITools.RequestReloadMessageBox( this, ((FileWatcherEventsArgs)e).Message, OnReloadRequest );
			else
				Reload();
		}

		#endregion IIIS config handlers

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.groupBoxProperties = new System.Windows.Forms.GroupBox();
			this.checkBoxConsole = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this._enginesListView = new System.Windows.Forms.ListView();
			this.panelEnginesButtons = new System.Windows.Forms.Panel();
			this.buttonEngineDelete = new System.Windows.Forms.Button();
			this.buttonEngineToggle = new System.Windows.Forms.Button();
			this.buttonEngineEdit = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.buttonSave = new System.Windows.Forms.Button();
			System.Windows.Forms.ColumnHeader columnHeader1 = new System.Windows.Forms.ColumnHeader();
			System.Windows.Forms.ColumnHeader columnHeader2 = new System.Windows.Forms.ColumnHeader();
			System.Windows.Forms.ColumnHeader columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.groupBoxProperties.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.panelEnginesButtons.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxProperties
			// 
			this.groupBoxProperties.Controls.Add(this.checkBoxConsole);
			this.groupBoxProperties.Dock = System.Windows.Forms.DockStyle.Top;
			this.groupBoxProperties.Location = new System.Drawing.Point(0, 0);
			this.groupBoxProperties.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.groupBoxProperties.Name = "groupBoxProperties";
			this.groupBoxProperties.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.groupBoxProperties.Size = new System.Drawing.Size(754, 54);
			this.groupBoxProperties.TabIndex = 2;
			this.groupBoxProperties.TabStop = false;
			this.groupBoxProperties.Text = "Server Properties";
			// 
			// checkBoxConsole
			// 
			this.checkBoxConsole.AutoSize = true;
			this.checkBoxConsole.Location = new System.Drawing.Point(18, 18);
			this.checkBoxConsole.Name = "checkBoxConsole";
			this.checkBoxConsole.Size = new System.Drawing.Size(114, 17);
			this.checkBoxConsole.TabIndex = 2;
			this.checkBoxConsole.Text = "Allow web console";
			this.checkBoxConsole.UseVisualStyleBackColor = true;
			this.checkBoxConsole.CheckedChanged += new System.EventHandler(this.checkBoxConsole_Changed);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this._enginesListView);
			this.groupBox1.Controls.Add(this.panelEnginesButtons);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox1.Location = new System.Drawing.Point(0, 54);
			this.groupBox1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Padding = new System.Windows.Forms.Padding(15);
			this.groupBox1.Size = new System.Drawing.Size(754, 430);
			this.groupBox1.TabIndex = 4;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Engines";
			// 
			// _enginesListView
			// 
			this._enginesListView.CheckBoxes = true;
			this._enginesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            columnHeader1,
            columnHeader2,
            columnHeader3});
			this._enginesListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this._enginesListView.FullRowSelect = true;
			this._enginesListView.GridLines = true;
			this._enginesListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._enginesListView.HideSelection = false;
			this._enginesListView.Location = new System.Drawing.Point(15, 63);
			this._enginesListView.MultiSelect = false;
			this._enginesListView.Name = "_enginesListView";
			this._enginesListView.Size = new System.Drawing.Size(724, 352);
			this._enginesListView.TabIndex = 4;
			this._enginesListView.UseCompatibleStateImageBehavior = false;
			this._enginesListView.View = System.Windows.Forms.View.Details;
			this._enginesListView.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this._enginesListView_ItemCheck);
			this._enginesListView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this._enginesListView_ItemChecked);
			this._enginesListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this._enginesListView_ItemSelectionChanged);
			this._enginesListView.DoubleClick += new System.EventHandler(this._enginesListView_DoubleClick);
			this._enginesListView.MouseDown += new System.Windows.Forms.MouseEventHandler(this._enginesListView_MouseDown);
			// 
			// panelEnginesButtons
			// 
			this.panelEnginesButtons.AutoSize = true;
			this.panelEnginesButtons.Controls.Add(this.buttonEngineDelete);
			this.panelEnginesButtons.Controls.Add(this.buttonEngineToggle);
			this.panelEnginesButtons.Controls.Add(this.buttonEngineEdit);
			this.panelEnginesButtons.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelEnginesButtons.Location = new System.Drawing.Point(15, 28);
			this.panelEnginesButtons.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.panelEnginesButtons.Name = "panelEnginesButtons";
			this.panelEnginesButtons.Padding = new System.Windows.Forms.Padding(0, 0, 0, 5);
			this.panelEnginesButtons.Size = new System.Drawing.Size(724, 35);
			this.panelEnginesButtons.TabIndex = 0;
			// 
			// buttonEngineDelete
			// 
			this.buttonEngineDelete.AutoSize = true;
			this.buttonEngineDelete.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonEngineDelete.Image = global::Talvotra.Manager.ZooEditor.Properties.Resources.del;
			this.buttonEngineDelete.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.buttonEngineDelete.Location = new System.Drawing.Point(131, 5);
			this.buttonEngineDelete.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.buttonEngineDelete.Name = "buttonEngineDelete";
			this.buttonEngineDelete.Size = new System.Drawing.Size(64, 23);
			this.buttonEngineDelete.TabIndex = 2;
			this.buttonEngineDelete.Text = "Delete";
			this.buttonEngineDelete.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.buttonEngineDelete.UseVisualStyleBackColor = true;
			this.buttonEngineDelete.Click += new System.EventHandler(this.EngineDelete_Click);
			// 
			// buttonEngineToggle
			// 
			this.buttonEngineToggle.AutoSize = true;
			this.buttonEngineToggle.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonEngineToggle.Image = global::Talvotra.Manager.ZooEditor.Properties.Resources.turnonoff;
			this.buttonEngineToggle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonEngineToggle.Location = new System.Drawing.Point(57, 5);
			this.buttonEngineToggle.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.buttonEngineToggle.Name = "buttonEngineToggle";
			this.buttonEngineToggle.Size = new System.Drawing.Size(68, 23);
			this.buttonEngineToggle.TabIndex = 1;
			this.buttonEngineToggle.Text = "Disable";
			this.buttonEngineToggle.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.buttonEngineToggle.UseVisualStyleBackColor = true;
			this.buttonEngineToggle.Click += new System.EventHandler(this.EngineToggle_Click);
			// 
			// buttonEngineEdit
			// 
			this.buttonEngineEdit.AutoSize = true;
			this.buttonEngineEdit.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonEngineEdit.Image = global::Talvotra.Manager.ZooEditor.Properties.Resources.pen;
			this.buttonEngineEdit.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonEngineEdit.Location = new System.Drawing.Point(0, 5);
			this.buttonEngineEdit.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.buttonEngineEdit.Name = "buttonEngineEdit";
			this.buttonEngineEdit.Size = new System.Drawing.Size(51, 23);
			this.buttonEngineEdit.TabIndex = 0;
			this.buttonEngineEdit.Text = "Edit";
			this.buttonEngineEdit.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.buttonEngineEdit.UseVisualStyleBackColor = true;
			this.buttonEngineEdit.Click += new System.EventHandler(this.EngineEdit_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.buttonSave);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 484);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(754, 51);
			this.panel1.TabIndex = 5;
			// 
			// buttonSave
			// 
			this.buttonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonSave.AutoSize = true;
			this.buttonSave.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonSave.Enabled = false;
			this.buttonSave.Image = global::Talvotra.Manager.ZooEditor.Properties.Resources.check;
			this.buttonSave.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonSave.Location = new System.Drawing.Point(680, 15);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(59, 23);
			this.buttonSave.TabIndex = 0;
			this.buttonSave.Text = "Apply";
			this.buttonSave.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.buttonSave.UseVisualStyleBackColor = true;
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// columnHeader1
			// 
			columnHeader1.Text = "Name";
			columnHeader1.Width = 207;
			// 
			// columnHeader2
			// 
			columnHeader2.Text = "ID";
			columnHeader2.Width = 182;
			// 
			// columnHeader3
			// 
			columnHeader3.Text = "Status";
			columnHeader3.Width = 76;
			// 
			// ZooServerControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBoxProperties);
			this.Controls.Add(this.panel1);
			this.Name = "ZooServerControl";
			this.Size = new System.Drawing.Size(754, 535);
			this.groupBoxProperties.ResumeLayout(false);
			this.groupBoxProperties.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.panelEnginesButtons.ResumeLayout(false);
			this.panelEnginesButtons.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}

}
