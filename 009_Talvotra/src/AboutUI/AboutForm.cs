/*
 * Builds and runs a fixed-size modal about dialog. InitializeComponent creates and places a logo,
 * labels and buttons. The constructor stores the registrator service and applies a font. The click
 * handlers close the dialog, open a link or show a download dialog.
 */
using Talvotra.Ape.Editor;
using Talvotra.Ape.Editor.Controls;
using System.Windows.Forms;
using System;
using System.Windows.Forms.VisualStyles;
using System.ComponentModel;
using System.Drawing;

namespace AboutUI
{
    internal partial class AboutForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.LinkLabel linkLabel;
        private System.Windows.Forms.Label noticeLabel;
        private System.Windows.Forms.Button downloadButton;
        private System.Windows.Forms.PictureBox logoPictureBox;
        private System.Windows.Forms.Button reportBugButton;
        private Talvotra.Ape.Editor.IRegistratorService registratorService;
        protected override void Dispose(bool disposing)
        {
            // This disposes the container only when called with disposing true and when components
            // exists; the double negation reduces to disposing && components != null.
            if ((((!(disposing)) || (components == (null))) == false))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Layout stays suspended while the controls are configured and resumes once at the end.
        /// BeginInit and EndInit bracket the picture box setup. AcceptButton makes Enter trigger
        /// okButton.
        /// </summary>
        private void InitializeComponent()
        {
            this.titleLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.linkLabel = new System.Windows.Forms.LinkLabel();
            this.noticeLabel = new System.Windows.Forms.Label();
            this.downloadButton = new System.Windows.Forms.Button();
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.reportBugButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.SuspendLayout();
            this.titleLabel.AutoSize = true;
            this.titleLabel.Location = new System.Drawing.Point(4, 79);
            this.titleLabel.Margin = new System.Windows.Forms.Padding(6);
            this.titleLabel.Name = App.Popup.StringTable.ReadSegment18964Len22();
            this.titleLabel.Size = new System.Drawing.Size(73, 15);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = App.Popup.StringTable.ReadSegment198Len22();
            this.okButton.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.okButton.Location = new System.Drawing.Point(237, 198);
            this.okButton.Name = App.Popup.StringTable.ReadSegment18776Len18();
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = App.Popup.StringTable.ReadSegment18628Len6();
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            this.linkLabel.AutoSize = true;
            this.linkLabel.Location = new System.Drawing.Point(4, 130);
            this.linkLabel.Margin = new System.Windows.Forms.Padding(6);
            this.linkLabel.Name = App.Popup.StringTable.ReadSegment18334Len18();
            this.linkLabel.Size = new System.Drawing.Size(127, 15);
            this.linkLabel.TabIndex = 2;
            this.linkLabel.TabStop = true;
            this.linkLabel.Text = App.Popup.StringTable.ReadSegment2232Len38();
            this.linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            this.noticeLabel.AutoSize = true;
            this.noticeLabel.Location = new System.Drawing.Point(4, 157);
            this.noticeLabel.Margin = new System.Windows.Forms.Padding(6);
            this.noticeLabel.Name = App.Popup.StringTable.ReadSegment17914Len36();
            this.noticeLabel.Size = new System.Drawing.Size(115, 15);
            this.noticeLabel.TabIndex = 3;
            this.noticeLabel.Text = App.Popup.StringTable.ReadSegment17318Len38();
            this.downloadButton.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.downloadButton.Location = new System.Drawing.Point(193, 79);
            this.downloadButton.Name = App.Popup.StringTable.ReadSegment17052Len34();
            this.downloadButton.Size = new System.Drawing.Size(119, 23);
            this.downloadButton.TabIndex = 8;
            this.downloadButton.Text = App.Popup.StringTable.ReadSegment16668Len36();
            this.downloadButton.UseVisualStyleBackColor = true;
            this.downloadButton.Click += new System.EventHandler(this.downloadButton_Click);
            this.logoPictureBox.BackColor = System.Drawing.Color.White;
            this.logoPictureBox.BackgroundImage = Talvotra.Ape.Editor.Resources.Talvotra_APE;
            this.logoPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.logoPictureBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.logoPictureBox.Location = new System.Drawing.Point(0, 0);
            this.logoPictureBox.Name = App.Popup.StringTable.ReadSegment16354Len16();
            this.logoPictureBox.Size = new System.Drawing.Size(324, 70);
            this.logoPictureBox.TabIndex = 10;
            this.logoPictureBox.TabStop = false;
            this.reportBugButton.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.reportBugButton.AutoSize = true;
            this.reportBugButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.reportBugButton.ForeColor = System.Drawing.Color.Blue;
            this.reportBugButton.Location = new System.Drawing.Point(7, 196);
            this.reportBugButton.Name = App.Popup.StringTable.ReadSegment19672Len18();
            this.reportBugButton.Size = new System.Drawing.Size(143, 25);
            this.reportBugButton.TabIndex = 11;
            this.reportBugButton.Text = App.Popup.StringTable.ReadSegment19322Len46();
            this.reportBugButton.UseVisualStyleBackColor = true;
            this.reportBugButton.Visible = false;
            this.reportBugButton.Click += new System.EventHandler(this.reportBugButton_Click);
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(324, 233);
            this.Controls.Add(this.reportBugButton);
            this.Controls.Add(this.logoPictureBox);
            this.Controls.Add(this.downloadButton);
            this.Controls.Add(this.noticeLabel);
            this.Controls.Add(this.linkLabel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.titleLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = App.Popup.StringTable.ReadSegment16166Len18();
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = App.Popup.StringTable.ReadSegment198Len22();
            this.Load += new System.EventHandler(this.AboutForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        internal AboutForm(Talvotra.Ape.Editor.IRegistratorService d)
        {
            this.registratorService = d;
            // The controls must be created before SetGoodFont runs, so it comes after
            // InitializeComponent.
            this.InitializeComponent();
            UITools.SetGoodFont(this);
        }
        private void okButton_Click(object d, System.EventArgs e)
        {
            // Setting DialogResult makes ShowDialog return OK to the caller.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }
        private void linkLabel_LinkClicked(object d, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // The target URL comes from the clicked link's LinkData.
            Talvotra.Ape.Editor.Controls.UITools.gotoUrl(e.Link.LinkData.ToString());
        }
        private void downloadButton_Click(object d, System.EventArgs e)
        {
            DownloadDialog f = new DownloadDialog();
            // The download dialog is modal, so this handler blocks until it closes.
            f.ShowDialog();
        }
        private void reportBugButton_Click(object d, System.EventArgs e)
        {
            Talvotra.Ape.Editor.Controls.UITools.gotoUrl(App.Popup.StringTable.ReadSegment12942Len86());
        }
    }
}
