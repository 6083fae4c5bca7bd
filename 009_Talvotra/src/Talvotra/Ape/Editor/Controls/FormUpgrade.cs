/*
 * Small fixed dialog with a message, a button that opens a web site and a Close button. Both
 * buttons set DialogResult.Cancel, so either click also closes the dialog. On load, the fonts and
 * label text come from UITools and the project resources.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Talvotra.Ape.Editor.Controls
{
	public class FormUpgrade : System.Windows.Forms.Form
	{
        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Label label1;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
this.btnOK = new System.Windows.Forms.Button();
this.button2 = new System.Windows.Forms.Button();
this.label1 = new System.Windows.Forms.Label();
this.SuspendLayout();
// 
// btnOK
// 
this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
this.btnOK.AutoSize = true;
this.btnOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
this.btnOK.ForeColor = System.Drawing.Color.Blue;
this.btnOK.Location = new System.Drawing.Point(12, 106);
this.btnOK.Name = "btnOK";
this.btnOK.Size = new System.Drawing.Size(152, 26);
this.btnOK.TabIndex = 0;
this.btnOK.Text = "Developer's Web Site";
this.btnOK.UseVisualStyleBackColor = true;
this.btnOK.Click += new System.EventHandler(this.button1_Click);
// 
// button2
// 
this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
this.button2.AutoSize = true;
this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
this.button2.Location = new System.Drawing.Point(265, 107);
this.button2.Name = "button2";
this.button2.Size = new System.Drawing.Size(75, 25);
this.button2.TabIndex = 1;
this.button2.Text = "Close";
this.button2.UseVisualStyleBackColor = true;
// 
// label1
// 
this.label1.AutoSize = true;
this.label1.Location = new System.Drawing.Point(12, 9);
this.label1.Name = "label1";
this.label1.Size = new System.Drawing.Size(273, 15);
this.label1.TabIndex = 2;
this.label1.Text = "Please accept our thanks and upgrade your copy";
// 
// FormUpgrade
// 
this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
this.ClientSize = new System.Drawing.Size(352, 144);
this.Controls.Add(this.label1);
this.Controls.Add(this.button2);
this.Controls.Add(this.btnOK);
this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
this.Name = "FormUpgrade";
this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
this.Text = "Talvotra Ape 2.0";
this.Load += new System.EventHandler(this.Form4_Load);
this.ResumeLayout(false);
this.PerformLayout();
}
		#endregion

		public FormUpgrade()
		{
			InitializeComponent();
		}

		private void Form4_Load (object sender, System.EventArgs e)
		{
			UITools.SetGoodFont(this);

			// Underlines the button so it reads like a link, using the form font after UITools has
			// set it.
			btnOK.Font = new Font(Font, FontStyle.Underline);
			// Overrides the designer's label text with the resource string.
			label1.Text = Talvotra.Ape.Editor.Properties.Resources.Upgrade_Label;					
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			UITools.gotoUrl(Talvotra.Ape.Editor.Properties.Resources.Talvotra_Website);					
		}
	}
}
