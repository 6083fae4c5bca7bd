namespace Talvotra.Manager.ZooEditor.Controls
{
	partial class EngineSelectControl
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
			this.groupBoxEngines = new System.Windows.Forms.GroupBox();
			this.listViewEngines = new System.Windows.Forms.ListView();
			this.columnHeaderEngineName = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderEngineId = new System.Windows.Forms.ColumnHeader();
			this.panelButtons = new System.Windows.Forms.Panel();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOk = new System.Windows.Forms.Button();
			this.groupBoxEngines.SuspendLayout();
			this.panelButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxEngines
			// 
			this.groupBoxEngines.Controls.Add(this.listViewEngines);
			this.groupBoxEngines.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxEngines.Location = new System.Drawing.Point(0, 0);
			this.groupBoxEngines.Name = "groupBoxEngines";
			this.groupBoxEngines.Padding = new System.Windows.Forms.Padding(15);
			this.groupBoxEngines.Size = new System.Drawing.Size(583, 528);
			this.groupBoxEngines.TabIndex = 0;
			this.groupBoxEngines.TabStop = false;
			this.groupBoxEngines.Text = "Select Engine";
			// 
			// listViewEngines
			// 
			this.listViewEngines.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderEngineName,
            this.columnHeaderEngineId});
			this.listViewEngines.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewEngines.FullRowSelect = true;
			this.listViewEngines.GridLines = true;
			this.listViewEngines.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewEngines.HideSelection = false;
			this.listViewEngines.Location = new System.Drawing.Point(15, 28);
			this.listViewEngines.MultiSelect = false;
			this.listViewEngines.Name = "listViewEngines";
			this.listViewEngines.Size = new System.Drawing.Size(553, 485);
			this.listViewEngines.TabIndex = 0;
			this.listViewEngines.UseCompatibleStateImageBehavior = false;
			this.listViewEngines.View = System.Windows.Forms.View.Details;
			this.listViewEngines.DoubleClick += new System.EventHandler(this.listViewEngines_DoubleClick);
			// 
			// columnHeaderEngineName
			// 
			this.columnHeaderEngineName.Text = "Name";
			this.columnHeaderEngineName.Width = 200;
			// 
			// columnHeaderEngineId
			// 
			this.columnHeaderEngineId.Text = "ID";
			this.columnHeaderEngineId.Width = 150;
			// 
			// panelButtons
			// 
			this.panelButtons.Controls.Add(this.buttonCancel);
			this.panelButtons.Controls.Add(this.buttonOk);
			this.panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelButtons.Location = new System.Drawing.Point(0, 528);
			this.panelButtons.Name = "panelButtons";
			this.panelButtons.Size = new System.Drawing.Size(583, 55);
			this.panelButtons.TabIndex = 1;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.AutoSize = true;
			this.buttonCancel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Image = global::Talvotra.Manager.ZooEditor.Properties.Resources.del;
			this.buttonCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonCancel.Location = new System.Drawing.Point(502, 16);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(66, 23);
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOk.AutoSize = true;
			this.buttonOk.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Image = global::Talvotra.Manager.ZooEditor.Properties.Resources.check;
			this.buttonOk.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonOk.Location = new System.Drawing.Point(422, 16);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(63, 23);
			this.buttonOk.TabIndex = 0;
			this.buttonOk.Text = "Select";
			this.buttonOk.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.buttonOk.UseVisualStyleBackColor = true;
			// 
			// EngineSelectControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBoxEngines);
			this.Controls.Add(this.panelButtons);
			this.Name = "EngineSelectControl";
			this.Size = new System.Drawing.Size(583, 583);
			this.groupBoxEngines.ResumeLayout(false);
			this.panelButtons.ResumeLayout(false);
			this.panelButtons.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.GroupBox groupBoxEngines;
		private System.Windows.Forms.Panel panelButtons;
		public System.Windows.Forms.Button buttonCancel;
		public System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.ListView listViewEngines;
		private System.Windows.Forms.ColumnHeader columnHeaderEngineName;
		private System.Windows.Forms.ColumnHeader columnHeaderEngineId;
	}
}
