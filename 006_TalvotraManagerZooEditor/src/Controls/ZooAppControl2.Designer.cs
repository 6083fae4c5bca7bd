using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using Talvotra.Zoo.Helper;
using Talvotra.Manager.ZooEditor.Forms;

namespace Talvotra.Manager.ZooEditor.Controls
{
	public partial class ZooAppControl2 : UserControl
	{
		private IContainer components;

		private GroupBox groupBoxName;
		private Label labelName;
		private Button buttonRename;

		private GroupBox groupBoxProps;
		private Label labelEngine;
		private Label labelPath;
		private TextBox textBoxPath;

		private Panel panelButtons;
		public Button buttonSave;

		private GroupBox groupBoxEnvs;
		private ListView listViewEnvs;
		private Panel panelEnvButtons;
		private Button buttonEnvNew;
		private Button buttonEnvDelete;
		private Button buttonEnvEdit;
		public Button buttonCancel;
		private Button buttonSelectEngine;
		private Button btnSelectFile;
		private TextBox ideCmd;
		private Label labelPrompt;

		private IServerAPI _serverApi;
		private string _path;
		private ZooApp _app;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.labelName = new System.Windows.Forms.Label();
			this.groupBoxName = new System.Windows.Forms.GroupBox();
			this.buttonRename = new System.Windows.Forms.Button();
			this.groupBoxProps = new System.Windows.Forms.GroupBox();
			this.btnSelectFile = new System.Windows.Forms.Button();
			this.ideCmd = new System.Windows.Forms.TextBox();
			this.labelPrompt = new System.Windows.Forms.Label();
			this.buttonSelectEngine = new System.Windows.Forms.Button();
			this.labelPath = new System.Windows.Forms.Label();
			this.textBoxPath = new System.Windows.Forms.TextBox();
			this.labelEngine = new System.Windows.Forms.Label();
			this.panelButtons = new System.Windows.Forms.Panel();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonSave = new System.Windows.Forms.Button();
			this.groupBoxEnvs = new System.Windows.Forms.GroupBox();
			this.listViewEnvs = new System.Windows.Forms.ListView();
			this.panelEnvButtons = new System.Windows.Forms.Panel();
			this.buttonEnvNew = new System.Windows.Forms.Button();
			this.buttonEnvDelete = new System.Windows.Forms.Button();
			this.buttonEnvEdit = new System.Windows.Forms.Button();
			System.Windows.Forms.ColumnHeader headerName = new System.Windows.Forms.ColumnHeader();
			System.Windows.Forms.ColumnHeader headerValue = new System.Windows.Forms.ColumnHeader();
			System.Windows.Forms.ColumnHeader headerOrigin = new System.Windows.Forms.ColumnHeader();
			this.groupBoxName.SuspendLayout();
			this.groupBoxProps.SuspendLayout();
			this.panelButtons.SuspendLayout();
			this.groupBoxEnvs.SuspendLayout();
			this.panelEnvButtons.SuspendLayout();
			this.SuspendLayout();
			//
			// headerName
			//
			headerName.Text = "Name";
			headerName.Width = 200;
			//
			// headerValue
			//
			headerValue.Text = "Value";
			headerValue.Width = 200;
			//
			// headerOrigin
			//
			headerOrigin.Text = "Origin";
			headerOrigin.Width = 100;
			//
			// labelName
			//
			this.labelName.AutoSize = true;
			this.labelName.Location = new System.Drawing.Point(12, 22);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(76, 13);
			this.labelName.TabIndex = 0;
			this.labelName.Text = "Django.project";
			//
			// groupBoxName
			//
			this.groupBoxName.Controls.Add(this.labelName);
			this.groupBoxName.Controls.Add(this.buttonRename);
			this.groupBoxName.Dock = System.Windows.Forms.DockStyle.Top;
			this.groupBoxName.Location = new System.Drawing.Point(6, 6);
			this.groupBoxName.Margin = new System.Windows.Forms.Padding(6);
			this.groupBoxName.Name = "groupBoxName";
			this.groupBoxName.Size = new System.Drawing.Size(569, 49);
			this.groupBoxName.TabIndex = 0;
			this.groupBoxName.TabStop = false;
			this.groupBoxName.Text = "Name";
			//
			// buttonRename
			//
			this.buttonRename.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.buttonRename.AutoSize = true;
			this.buttonRename.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonRename.Image = global::Talvotra.Manager.ZooEditor.Properties.Resources.pen;
			this.buttonRename.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonRename.Location = new System.Drawing.Point(481, 17);
			this.buttonRename.Name = "buttonRename";
			this.buttonRename.Size = new System.Drawing.Size(73, 23);
			this.buttonRename.TabIndex = 3;
			this.buttonRename.Text = "Rename";
			this.buttonRename.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.buttonRename.UseVisualStyleBackColor = true;
			this.buttonRename.Click += new System.EventHandler(this.buttonRename_Click);
			//
			// groupBoxProps
			//
			this.groupBoxProps.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.groupBoxProps.Controls.Add(this.btnSelectFile);
			this.groupBoxProps.Controls.Add(this.ideCmd);
			this.groupBoxProps.Controls.Add(this.labelPrompt);
			this.groupBoxProps.Controls.Add(this.buttonSelectEngine);
			this.groupBoxProps.Controls.Add(this.labelPath);
			this.groupBoxProps.Controls.Add(this.textBoxPath);
			this.groupBoxProps.Controls.Add(this.labelEngine);
			this.groupBoxProps.Dock = System.Windows.Forms.DockStyle.Top;
			this.groupBoxProps.Location = new System.Drawing.Point(6, 55);
			this.groupBoxProps.Margin = new System.Windows.Forms.Padding(6);
			this.groupBoxProps.Name = "groupBoxProps";
			this.groupBoxProps.Size = new System.Drawing.Size(569, 99);
			this.groupBoxProps.TabIndex = 1;
			this.groupBoxProps.TabStop = false;
			this.groupBoxProps.Text = "Properties";
			//
			// btnSelectFile
			//
			this.btnSelectFile.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.btnSelectFile.AutoSize = true;
			this.btnSelectFile.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnSelectFile.Location = new System.Drawing.Point(528, 60);
			this.btnSelectFile.Name = "btnSelectFile";
			this.btnSelectFile.Size = new System.Drawing.Size(26, 23);
			this.btnSelectFile.TabIndex = 7;
			this.btnSelectFile.Text = "...";
			this.btnSelectFile.UseVisualStyleBackColor = true;
			this.btnSelectFile.Click += new System.EventHandler(this.btnSelectFile_Click);
			//
			// ideCmd
			//
			this.ideCmd.Anchor = (System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
							| System.Windows.Forms.AnchorStyles.Right)));
			this.ideCmd.Location = new System.Drawing.Point(58, 62);
			this.ideCmd.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.ideCmd.Name = "ideCmd";
			this.ideCmd.Size = new System.Drawing.Size(464, 20);
			this.ideCmd.TabIndex = 6;
			this.ideCmd.TextChanged += new System.EventHandler(this.ideCmd_TextChanged);
			//
			// labelPrompt
			//
			this.labelPrompt.AutoSize = true;
			this.labelPrompt.Location = new System.Drawing.Point(14, 65);
			this.labelPrompt.Name = "labelPrompt";
			this.labelPrompt.Size = new System.Drawing.Size(25, 13);
			this.labelPrompt.TabIndex = 4;
			this.labelPrompt.Text = "IDE";
			//
			// buttonSelectEngine
			//
			this.buttonSelectEngine.AutoSize = true;
			this.buttonSelectEngine.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonSelectEngine.Location = new System.Drawing.Point(58, 25);
			this.buttonSelectEngine.Name = "buttonSelectEngine";
			this.buttonSelectEngine.Size = new System.Drawing.Size(83, 23);
			this.buttonSelectEngine.TabIndex = 4;
			this.buttonSelectEngine.Text = "Select Engine";
			this.buttonSelectEngine.UseVisualStyleBackColor = true;
			this.buttonSelectEngine.Click += new System.EventHandler(this.buttonSelectEngine_Click);
			//
			// labelPath
			//
			this.labelPath.AutoSize = true;
			this.labelPath.Location = new System.Drawing.Point(241, 30);
			this.labelPath.Margin = new System.Windows.Forms.Padding(20, 3, 3, 0);
			this.labelPath.Name = "labelPath";
			this.labelPath.Size = new System.Drawing.Size(35, 13);
			this.labelPath.TabIndex = 2;
			this.labelPath.Text = "Path: ";
			//
			// textBoxPath
			//
			this.textBoxPath.Location = new System.Drawing.Point(279, 27);
			this.textBoxPath.Margin = new System.Windows.Forms.Padding(0);
			this.textBoxPath.Name = "textBoxPath";
			this.textBoxPath.Size = new System.Drawing.Size(118, 20);
			this.textBoxPath.TabIndex = 5;
			this.textBoxPath.Text = "*.php";
			//
			// labelEngine
			//
			this.labelEngine.AutoSize = true;
			this.labelEngine.Location = new System.Drawing.Point(12, 30);
			this.labelEngine.Name = "labelEngine";
			this.labelEngine.Size = new System.Drawing.Size(40, 13);
			this.labelEngine.TabIndex = 0;
			this.labelEngine.Text = "Engine";
			//
			// panelButtons
			//
			this.panelButtons.Controls.Add(this.buttonCancel);
			this.panelButtons.Controls.Add(this.buttonSave);
			this.panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelButtons.Location = new System.Drawing.Point(6, 562);
			this.panelButtons.Name = "panelButtons";
			this.panelButtons.Size = new System.Drawing.Size(569, 37);
			this.panelButtons.TabIndex = 3;
			//
			// buttonCancel
			//
			this.buttonCancel.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.buttonCancel.AutoSize = true;
			this.buttonCancel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Image = global::Talvotra.Manager.ZooEditor.Properties.Resources.del;
			this.buttonCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonCancel.Location = new System.Drawing.Point(488, 6);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(66, 23);
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.buttonCancel.UseVisualStyleBackColor = true;
			//
			// buttonSave
			//
			this.buttonSave.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.buttonSave.AutoSize = true;
			this.buttonSave.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonSave.Image = global::Talvotra.Manager.ZooEditor.Properties.Resources.check;
			this.buttonSave.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonSave.Location = new System.Drawing.Point(423, 6);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(59, 23);
			this.buttonSave.TabIndex = 2;
			this.buttonSave.Text = "Apply";
			this.buttonSave.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.buttonSave.UseVisualStyleBackColor = true;
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			//
			// groupBoxEnvs
			//
			this.groupBoxEnvs.Controls.Add(this.listViewEnvs);
			this.groupBoxEnvs.Controls.Add(this.panelEnvButtons);
			this.groupBoxEnvs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxEnvs.Location = new System.Drawing.Point(6, 154);
			this.groupBoxEnvs.Name = "groupBoxEnvs";
			this.groupBoxEnvs.Padding = new System.Windows.Forms.Padding(15);
			this.groupBoxEnvs.Size = new System.Drawing.Size(569, 408);
			this.groupBoxEnvs.TabIndex = 2;
			this.groupBoxEnvs.TabStop = false;
			this.groupBoxEnvs.Text = "Environment variables";
			//
			// listViewEnvs
			//
			this.listViewEnvs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
									headerName,
									headerValue,
									headerOrigin});
			this.listViewEnvs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewEnvs.FullRowSelect = true;
			this.listViewEnvs.GridLines = true;
			this.listViewEnvs.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewEnvs.HideSelection = false;
			this.listViewEnvs.Location = new System.Drawing.Point(15, 68);
			this.listViewEnvs.MultiSelect = false;
			this.listViewEnvs.Name = "listViewEnvs";
			this.listViewEnvs.Size = new System.Drawing.Size(539, 325);
			this.listViewEnvs.TabIndex = 11;
			this.listViewEnvs.UseCompatibleStateImageBehavior = false;
			this.listViewEnvs.View = System.Windows.Forms.View.Details;
			this.listViewEnvs.SelectedIndexChanged += new System.EventHandler(this.listViewEnvs_SelectedIndexChanged);
			this.listViewEnvs.DoubleClick += new System.EventHandler(this.buttonEnvEdit_Click);
			//
			// panelEnvButtons
			//
			this.panelEnvButtons.Controls.Add(this.buttonEnvNew);
			this.panelEnvButtons.Controls.Add(this.buttonEnvDelete);
			this.panelEnvButtons.Controls.Add(this.buttonEnvEdit);
			this.panelEnvButtons.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelEnvButtons.Location = new System.Drawing.Point(15, 28);
			this.panelEnvButtons.Name = "panelEnvButtons";
			this.panelEnvButtons.Size = new System.Drawing.Size(539, 40);
			this.panelEnvButtons.TabIndex = 9;
			//
			// buttonEnvNew
			//
			this.buttonEnvNew.AutoSize = true;
			this.buttonEnvNew.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonEnvNew.Enabled = false;
			this.buttonEnvNew.Image = global::Talvotra.Manager.ZooEditor.Properties.Resources.plus;
			this.buttonEnvNew.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonEnvNew.Location = new System.Drawing.Point(127, 3);
			this.buttonEnvNew.Name = "buttonEnvNew";
			this.buttonEnvNew.Size = new System.Drawing.Size(55, 23);
			this.buttonEnvNew.TabIndex = 10;
			this.buttonEnvNew.Text = "New";
			this.buttonEnvNew.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.buttonEnvNew.UseVisualStyleBackColor = true;
			this.buttonEnvNew.Click += new System.EventHandler(this.buttonEnvNew_Click);
			//
			// buttonEnvDelete
			//
			this.buttonEnvDelete.AutoSize = true;
			this.buttonEnvDelete.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonEnvDelete.Enabled = false;
			this.buttonEnvDelete.Image = global::Talvotra.Manager.ZooEditor.Properties.Resources.del;
			this.buttonEnvDelete.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonEnvDelete.Location = new System.Drawing.Point(57, 3);
			this.buttonEnvDelete.Name = "buttonEnvDelete";
			this.buttonEnvDelete.Size = new System.Drawing.Size(64, 23);
			this.buttonEnvDelete.TabIndex = 9;
			this.buttonEnvDelete.Text = "Delete";
			this.buttonEnvDelete.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.buttonEnvDelete.UseVisualStyleBackColor = true;
			this.buttonEnvDelete.Click += new System.EventHandler(this.buttonEnvDelete_Click);
			//
			// buttonEnvEdit
			//
			this.buttonEnvEdit.AutoSize = true;
			this.buttonEnvEdit.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonEnvEdit.Enabled = false;
			this.buttonEnvEdit.Image = global::Talvotra.Manager.ZooEditor.Properties.Resources.pen;
			this.buttonEnvEdit.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonEnvEdit.Location = new System.Drawing.Point(0, 3);
			this.buttonEnvEdit.Name = "buttonEnvEdit";
			this.buttonEnvEdit.Size = new System.Drawing.Size(51, 23);
			this.buttonEnvEdit.TabIndex = 8;
			this.buttonEnvEdit.Text = "Edit";
			this.buttonEnvEdit.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.buttonEnvEdit.UseVisualStyleBackColor = true;
			this.buttonEnvEdit.Click += new System.EventHandler(this.buttonEnvEdit_Click);
			//
			// ZooAppControl2
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBoxEnvs);
			this.Controls.Add(this.panelButtons);
			this.Controls.Add(this.groupBoxProps);
			this.Controls.Add(this.groupBoxName);
			this.Name = "ZooAppControl2";
			this.Padding = new System.Windows.Forms.Padding(6);
			this.Size = new System.Drawing.Size(581, 605);
			this.groupBoxName.ResumeLayout(false);
			this.groupBoxName.PerformLayout();
			this.groupBoxProps.ResumeLayout(false);
			this.groupBoxProps.PerformLayout();
			this.panelButtons.ResumeLayout(false);
			this.panelButtons.PerformLayout();
			this.groupBoxEnvs.ResumeLayout(false);
			this.panelEnvButtons.ResumeLayout(false);
			this.panelEnvButtons.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
