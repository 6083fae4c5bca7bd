/*
 * Shows a modal prompt dialog with a label, one text box and a "..." browse button, and hands the
 * edited text back to the caller. Show fills the prompt, caption and default text on a new form
 * and returns the text only when the dialog closes with OK; any other close gives string.Empty.
 * The browse button runs ChoiseFile, which opens a file picker in the system directory and puts
 * the chosen path into the text box.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Talvotra.Manager.ZooEditor.Forms
{
    public class EditCommandForm : System.Windows.Forms.Form
    {
		private System.Windows.Forms.Label labelPrompt;
		private System.Windows.Forms.TextBox textBox;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button btnSelectFile;

		public static string Show( string prompt, string title, string defaltValue )
		{
			EditCommandForm dlg = new EditCommandForm();
			dlg.labelPrompt.Text = prompt;
			dlg.Text = title;
			dlg.textBox.Text = defaltValue;
			// Enter presses OK through AcceptButton and Escape presses Cancel through
			// CancelButton, so callers get the same empty string for Cancel as for an empty entry
			// accepted with OK.
			if ( DialogResult.OK != dlg.ShowDialog() )
				return string.Empty;

			return dlg.textBox.Text;
		}

		public EditCommandForm() {
			Font = SystemFonts.MessageBoxFont;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditCommandForm));
            this.labelPrompt = new System.Windows.Forms.Label();
            this.textBox = new System.Windows.Forms.TextBox();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.btnSelectFile = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelPrompt
            // 
            this.labelPrompt.AutoSize = true;
            this.labelPrompt.Location = new System.Drawing.Point(10, 7);
            this.labelPrompt.Name = "labelPrompt";
            this.labelPrompt.Size = new System.Drawing.Size(35, 13);
            this.labelPrompt.TabIndex = 0;
            this.labelPrompt.Text = "label1";
            // 
            // textBox
            // 
            this.textBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox.Location = new System.Drawing.Point(13, 36);
            this.textBox.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.textBox.Name = "textBox";
            this.textBox.Size = new System.Drawing.Size(301, 20);
            this.textBox.TabIndex = 1;
            // 
            // buttonOk
            // 
            this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOk.AutoSize = true;
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Location = new System.Drawing.Point(202, 73);
            this.buttonOk.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(64, 23);
            this.buttonOk.TabIndex = 3;
            this.buttonOk.Text = "Ok";
            this.buttonOk.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.AutoSize = true;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(280, 73);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(64, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // btnSelectFile
            // 
            this.btnSelectFile.AutoSize = true;
            this.btnSelectFile.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnSelectFile.Location = new System.Drawing.Point(317, 34);
            this.btnSelectFile.Name = "btnSelectFile";
            this.btnSelectFile.Size = new System.Drawing.Size(26, 23);
            this.btnSelectFile.TabIndex = 2;
            this.btnSelectFile.Text = "...";
            this.btnSelectFile.UseVisualStyleBackColor = true;
            this.btnSelectFile.Click += new System.EventHandler(this.btnSelectFile_Click);
            // 
            // EditCommandForm
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(355, 107);
            this.Controls.Add(this.btnSelectFile);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.labelPrompt);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "EditCommandForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PromtForm";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		private void btnSelectFile_Click( object sender, System.EventArgs e ) {
			string fileName = ChoiseFile();
			// An empty result means the picker was cancelled, so the text already in the box is
			// kept.
			if(string.IsNullOrEmpty(fileName)){
				return;
			}
			this.textBox.Text = fileName;
		}

		public static string ChoiseFile() {
			FileDialog saveFileDialog = new OpenFileDialog();
			saveFileDialog.CheckFileExists = true;
			saveFileDialog.InitialDirectory = Environment.SystemDirectory;
			saveFileDialog.FileName = "cmd.exe";
			saveFileDialog.Filter = "exe files (*.exe)|*.exe|All files (*.*)|*.*";
			if ( DialogResult.OK == saveFileDialog.ShowDialog() ) {
				// A path such as C:\Program Files\a.exe comes back as "C:\Program Files\a.exe"
				// with the quotes included, so it stays one token in a command line.
				if ( saveFileDialog.FileName.Contains(" ") ) {
					saveFileDialog.FileName = "\"" + saveFileDialog.FileName + "\"";
				}
				return saveFileDialog.FileName;
			}
			return string.Empty;
		}
	}
}
