/*
 * Shows the license text in a read-only box and closes with DialogResult Yes or No, depending on
 * which button is pressed. The static helpers read and store acceptance as the string "yes" in the
 * registry. The form itself never calls acceptEULA, so storing acceptance is left to the caller.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using Talvotra.Ape.HardKey;

namespace Talvotra.Ape.Editor.Controls
{
	public class FormEULA : Form
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tab = new System.Windows.Forms.TableLayoutPanel();
            this.rtbLicense = new System.Windows.Forms.RichTextBox();
            this.buttonsPanel = new System.Windows.Forms.Panel();
            this.buttonNo = new System.Windows.Forms.Button();
            this.buttonYes = new System.Windows.Forms.Button();
            this.tab.SuspendLayout();
            this.buttonsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tab
            // 
            this.tab.ColumnCount = 1;
            this.tab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tab.Controls.Add(this.rtbLicense, 0, 0);
            this.tab.Controls.Add(this.buttonsPanel, 0, 1);
            this.tab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tab.Location = new System.Drawing.Point(0, 0);
            this.tab.Name = "tab";
            this.tab.RowCount = 2;
            this.tab.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tab.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 65F));
            this.tab.Size = new System.Drawing.Size(565, 493);
            this.tab.TabIndex = 0;
            // 
            // rtbLicense
            // 
            this.rtbLicense.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbLicense.Location = new System.Drawing.Point(3, 3);
            this.rtbLicense.Name = "rtbLicense";
            this.rtbLicense.ReadOnly = true;
            this.rtbLicense.Size = new System.Drawing.Size(559, 422);
            this.rtbLicense.TabIndex = 0;
            this.rtbLicense.Text = "";
            // 
            // buttonsPanel
            // 
            this.buttonsPanel.Controls.Add(this.buttonNo);
            this.buttonsPanel.Controls.Add(this.buttonYes);
            this.buttonsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonsPanel.Location = new System.Drawing.Point(3, 431);
            this.buttonsPanel.Name = "buttonsPanel";
            this.buttonsPanel.Size = new System.Drawing.Size(559, 59);
            this.buttonsPanel.TabIndex = 1;
            // 
            // buttonNo
            // 
            this.buttonNo.Location = new System.Drawing.Point(289, 3);
            this.buttonNo.Name = "buttonNo";
            this.buttonNo.Size = new System.Drawing.Size(267, 47);
            this.buttonNo.TabIndex = 1;
            this.buttonNo.Text = "I don\'t accept the terms in the END-USER LICENSE AGREEMENT for Talvotra Ape.";
            this.buttonNo.UseVisualStyleBackColor = true;
            this.buttonNo.Click += new System.EventHandler(this.buttonNo_Click);
            // 
            // buttonYes
            // 
            this.buttonYes.Location = new System.Drawing.Point(3, 3);
            this.buttonYes.Name = "buttonYes";
            this.buttonYes.Size = new System.Drawing.Size(271, 47);
            this.buttonYes.TabIndex = 0;
            this.buttonYes.Text = "I agree with the terms in the END-USER LICENSE AGREEMENT.";
            this.buttonYes.UseVisualStyleBackColor = true;
            this.buttonYes.Click += new System.EventHandler(this.buttonYes_Click);
            // 
            // FormEULA
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(565, 493);
            this.Controls.Add(this.tab);
            this.MinimumSize = new System.Drawing.Size(580, 500);
            this.Name = "FormEULA";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "End-User License Agreement";
            this.tab.ResumeLayout(false);
            this.buttonsPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel tab;
        private RichTextBox rtbLicense;
        private Panel buttonsPanel;
        private Button buttonNo;
        private Button buttonYes;


        public FormEULA()
		{
			// Controls are created here, so the license text and colour below can only be set
			// after this call.
			InitializeComponent();

            this.Icon = Resources.Ape16x16;
            UITools.SetGoodFont(this);

            rtbLicense.Rtf = Resources.license;
            // White overrides the greyed background that a read-only RichTextBox otherwise shows.
            rtbLicense.BackColor = System.Drawing.Color.White;
        }

        private void buttonYes_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Yes;
            this.Close();
        }

        private void buttonNo_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.No;
            this.Close();
        }




        #region Registry


        public static bool checkEULAAccepted()
        {
            // A missing value yields the empty default and a missing key yields null; both compare
            // unequal to "yes". The test ignores case, so "YES" also counts.
            return string.Equals((string)Registry.GetValue(RegistrationHelper.KEY_TALVOTRA_APE, RegistrationHelper.ACCEPT_EULA, string.Empty), "yes", StringComparison.OrdinalIgnoreCase);
        }
        public static void acceptEULA()
        {
            Registry.SetValue(RegistrationHelper.KEY_TALVOTRA_APE, RegistrationHelper.ACCEPT_EULA, "yes");
        }
        #endregion

    }
}
