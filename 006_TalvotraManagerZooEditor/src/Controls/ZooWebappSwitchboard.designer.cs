namespace Talvotra.Manager.ZooEditor.Controls
{
	partial class ZooWebappSwitchboard
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem("python.2.7.wsgi");
			this.groupBoxSwitchboard = new System.Windows.Forms.GroupBox();
			this.listViewSwitchboard = new System.Windows.Forms.ListView();
			this.columnHeaderSwitchboardName = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderSwitchboardId = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderSwitchboardEnabled = new System.Windows.Forms.ColumnHeader();
			this.buttonSave = new System.Windows.Forms.Button();
			this.groupBoxSwitchboard.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxSwitchboard
			// 
			this.groupBoxSwitchboard.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxSwitchboard.Controls.Add(this.listViewSwitchboard);
			this.groupBoxSwitchboard.Location = new System.Drawing.Point(3, 3);
			this.groupBoxSwitchboard.Name = "groupBoxSwitchboard";
			this.groupBoxSwitchboard.Padding = new System.Windows.Forms.Padding(10);
			this.groupBoxSwitchboard.Size = new System.Drawing.Size(534, 467);
			this.groupBoxSwitchboard.TabIndex = 1;
			this.groupBoxSwitchboard.TabStop = false;
			this.groupBoxSwitchboard.Text = "Allowed engines";
			// 
			// listViewSwitchboard
			// 
			this.listViewSwitchboard.CheckBoxes = true;
			this.listViewSwitchboard.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderSwitchboardName,
            this.columnHeaderSwitchboardId,
            this.columnHeaderSwitchboardEnabled});
			this.listViewSwitchboard.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewSwitchboard.GridLines = true;
			this.listViewSwitchboard.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			listViewItem1.StateImageIndex = 0;
			this.listViewSwitchboard.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1});
			this.listViewSwitchboard.Location = new System.Drawing.Point(10, 23);
			this.listViewSwitchboard.Margin = new System.Windows.Forms.Padding(6);
			this.listViewSwitchboard.Name = "listViewSwitchboard";
			this.listViewSwitchboard.Size = new System.Drawing.Size(514, 434);
			this.listViewSwitchboard.TabIndex = 1;
			this.listViewSwitchboard.UseCompatibleStateImageBehavior = false;
			this.listViewSwitchboard.View = System.Windows.Forms.View.Details;
			this.listViewSwitchboard.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listViewSwitchboard_ItemChecked);
			// 
			// columnHeaderSwitchboardName
			// 
			this.columnHeaderSwitchboardName.Text = "Name";
			this.columnHeaderSwitchboardName.Width = 200;
			// 
			// columnHeaderSwitchboardId
			// 
			this.columnHeaderSwitchboardId.Text = "ID";
			this.columnHeaderSwitchboardId.Width = 130;
			// 
			// columnHeaderSwitchboardEnabled
			// 
			this.columnHeaderSwitchboardEnabled.Text = "Enabled";
			this.columnHeaderSwitchboardEnabled.Width = 80;
			// 
			// buttonSave
			// 
			this.buttonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonSave.AutoSize = true;
			this.buttonSave.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonSave.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonSave.Image = global::Talvotra.Manager.ZooEditor.Properties.Resources.check;
			this.buttonSave.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonSave.Location = new System.Drawing.Point(469, 476);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(58, 23);
			this.buttonSave.TabIndex = 0;
			this.buttonSave.Text = "Save";
			this.buttonSave.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.buttonSave.UseVisualStyleBackColor = true;
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// ZooWebappSwitchboard
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBoxSwitchboard);
			this.Controls.Add(this.buttonSave);
			this.Name = "ZooWebappSwitchboard";
			this.Size = new System.Drawing.Size(540, 511);
			this.groupBoxSwitchboard.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.GroupBox groupBoxSwitchboard;
		private System.Windows.Forms.ListView listViewSwitchboard;
		private System.Windows.Forms.ColumnHeader columnHeaderSwitchboardName;
		private System.Windows.Forms.ColumnHeader columnHeaderSwitchboardId;
		private System.Windows.Forms.ColumnHeader columnHeaderSwitchboardEnabled;
		public System.Windows.Forms.Button buttonSave;
	}
}
