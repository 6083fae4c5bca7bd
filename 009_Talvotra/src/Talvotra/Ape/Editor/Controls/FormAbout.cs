/*
 * Shows an about dialog whose text is built when the form loads: the version string of the
 * executing assembly, plus a registration status taken from the registrator service and the
 * licenses file. The load handler works down a fixed order. It checks for a free installation
 * first, then per-site licensing mode, and only then the server-wide registration with its trial
 * state. It stops at the first case that applies. The buttons close the dialog with OK, open the
 * update checker, or open a download page.
 */
using System;
using System.Windows.Forms;

using Talvotra.Ape.HardKey;
using System.Reflection;

namespace Talvotra.Ape.Editor.Controls
{	
	class FormAbout : Form {

		/// <summary>
		/// Supplied by the constructor and queried only in FormAbout_Load.
		/// </summary>
		IRegistratorService _registratorService;

		private System.ComponentModel.IContainer components;
		private Label _labelAbout;
		private Button _buttonOk;
		private LinkLabel _linkSite;
		private Label _labelRegistration;
		private Button _bCheckNewVersion;
		private PictureBox _logoBox;
		private Button _bUpgrade;

		internal FormAbout(IRegistratorService registratorService)
		{
			_registratorService = registratorService;
			InitializeComponent();
			UITools.SetGoodFont(this);
		}

		private void _buttonOk_Click(object sender, EventArgs e) {
			DialogResult = DialogResult.OK;
			Close();
		}

		private void FormAbout_Load(object sender, EventArgs e) {
			bool freeInstallation = _registratorService.IsFreeInstallation();

			String appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			// The " Free" suffix is added only for free installations, and the version follows the
			// four-part Version format.
			_labelAbout.Text = string.Format("Talvotra Ape{0}\nVersion {1}\n© 2002-2013 Talvotra Tech Corp",
				freeInstallation? " Free":string.Empty, appVersion);
			// _labelAbout is AutoSize, so its height grows with the three text lines; the link is
			// moved to 3 pixels below the label's new bottom edge.
			_linkSite.Location = new System.Drawing.Point(_linkSite.Location.X, _labelAbout.Location.Y + _labelAbout.Size.Height + 3);
			// The LinkData stored here is the address that _link_LinkClicked passes to
			// UITools.gotoUrl.
			_linkSite.Links.Add(0, 150, "http://www.vendor.example/");

			// Stacks the registration label 10 pixels below the link after the link has been
			// moved.
			_labelRegistration.Location = new System.Drawing.Point(_labelRegistration.Location.X, _linkSite.Location.Y + _linkSite.Height + 10);

			// A free installation shows the upgrade button and returns, so no license data is
			// read.
			if (freeInstallation) {
				_labelRegistration.Text = "Free Edition";
				_labelRegistration.ForeColor = System.Drawing.Color.Green;
				_bUpgrade.Font = new System.Drawing.Font(_bUpgrade.Font, System.Drawing.FontStyle.Underline);
				_bUpgrade.Visible = true;
				return;
			}

			bool bPerSiteLicensingMode = _registratorService.GetPerSiteLicensingMode();
			if (bPerSiteLicensingMode) {
				_labelRegistration.Text = "Per-site licensing mode enabled";
				_labelRegistration.ForeColor = System.Drawing.Color.Green;
				return;
			}

			// Any exception from reading licenses.conf is swallowed, and the label keeps whatever
			// text it already had.
			try {
				// Check for server-wide registration
				RegistrationData regData = LicensesConf.GetServerRegistration();
				if (regData.Valid) {
					_labelRegistration.Text = string.Format("Registered to: {0}", regData.Name);
					_labelRegistration.ForeColor = System.Drawing.Color.Green;
				} else {
					int trialDaysLeft = 0;
					// CheckFakeTrial fills trialDaysLeft through ref; the count is shown only when
					// it returns true.
					if (RegistrationHelper.CheckFakeTrial(ref trialDaysLeft)) {
						_labelRegistration.Text = string.Format("Unregistered Version\n{0} days of trial left", trialDaysLeft);
					} else {
						_labelRegistration.Text = "Unregistered Version\nTrial expired";
					}
					_labelRegistration.ForeColor = System.Drawing.Color.Red;
				}
			}
			catch(Exception) {
			}
		}

		private void _link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			UITools.gotoUrl(e.Link.LinkData.ToString());
		}

		private void _linkRegister_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
		}

		private void _textRegName_TextChanged(object sender, EventArgs e) {
			CheckRegistration();
		}

		private void _textRegCode_TextChanged(object sender, EventArgs e) {
			CheckRegistration();
		}

		private void CheckRegistration() {
		}

		private void _bCheckNewVersion_Click(object sender, EventArgs e) {
			FormCheckUpdates check = new FormCheckUpdates();
			check.ShowDialog();
		}

		private void _bUpgrade_Click(object sender, EventArgs e) {
			UITools.gotoUrl("http://www.vendor.example/download-ape.htm");
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this._labelAbout = new Label();
			this._buttonOk = new Button();
			this._linkSite = new LinkLabel();
			this._labelRegistration = new Label();
			this._bCheckNewVersion = new Button();
			this._logoBox = new PictureBox();
			this._bUpgrade = new Button();
			((System.ComponentModel.ISupportInitialize)(this._logoBox)).BeginInit();
			this.SuspendLayout();
			// 
			// _labelAbout
			// 
			this._labelAbout.AutoSize = true;
			this._labelAbout.Location = new System.Drawing.Point(4, 79);
			this._labelAbout.Margin = new Padding(6);
			this._labelAbout.Name = "_labelAbout";
			this._labelAbout.Size = new System.Drawing.Size(73, 15);
			this._labelAbout.TabIndex = 0;
			this._labelAbout.Text = "Talvotra Ape";
			// 
			// _buttonOk
			// 
			this._buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this._buttonOk.Location = new System.Drawing.Point(237, 198);
			this._buttonOk.Name = "_buttonOk";
			this._buttonOk.Size = new System.Drawing.Size(75, 23);
			this._buttonOk.TabIndex = 1;
			this._buttonOk.Text = "&Ok";
			this._buttonOk.UseVisualStyleBackColor = true;
			this._buttonOk.Click += new EventHandler(this._buttonOk_Click);
			// 
			// _linkSite
			// 
			this._linkSite.AutoSize = true;
			this._linkSite.Location = new System.Drawing.Point(4, 130);
			this._linkSite.Margin = new Padding(6);
			this._linkSite.Name = "_linkSite";
			this._linkSite.Size = new System.Drawing.Size(127, 15);
			this._linkSite.TabIndex = 2;
			this._linkSite.TabStop = true;
			this._linkSite.Text = "www.vendor.example";
			this._linkSite.LinkClicked += new LinkLabelLinkClickedEventHandler(this._link_LinkClicked);
			// 
			// _labelRegistration
			// 
			this._labelRegistration.AutoSize = true;
			this._labelRegistration.Location = new System.Drawing.Point(4, 157);
			this._labelRegistration.Margin = new Padding(6);
			this._labelRegistration.Name = "_labelRegistration";
			this._labelRegistration.Size = new System.Drawing.Size(115, 15);
			this._labelRegistration.TabIndex = 3;
			this._labelRegistration.Text = "Unregistred Version";
			// 
			// _bCheckNewVersion
			// 
			this._bCheckNewVersion.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this._bCheckNewVersion.Location = new System.Drawing.Point(193, 79);
			this._bCheckNewVersion.Name = "_bCheckNewVersion";
			this._bCheckNewVersion.Size = new System.Drawing.Size(119, 23);
			this._bCheckNewVersion.TabIndex = 8;
			this._bCheckNewVersion.Text = "Check for &Updates";
			this._bCheckNewVersion.UseVisualStyleBackColor = true;
			this._bCheckNewVersion.Click += new EventHandler(this._bCheckNewVersion_Click);
			// 
			// _logoBox
			// 
			this._logoBox.BackColor = System.Drawing.Color.White;
			this._logoBox.BackgroundImage = Resources.talvotra_ape_210x70;
			this._logoBox.BackgroundImageLayout = ImageLayout.Center;
			this._logoBox.Dock = DockStyle.Top;
			this._logoBox.Location = new System.Drawing.Point(0, 0);
			this._logoBox.Name = "_logoBox";
			this._logoBox.Size = new System.Drawing.Size(324, 70);
			this._logoBox.TabIndex = 10;
			this._logoBox.TabStop = false;
			// 
			// _bUpgrade
			// 
			this._bUpgrade.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this._bUpgrade.AutoSize = true;
			this._bUpgrade.Cursor = Cursors.Hand;
			this._bUpgrade.ForeColor = System.Drawing.Color.Blue;
			this._bUpgrade.Location = new System.Drawing.Point(7, 196);
			this._bUpgrade.Name = "_bUpgrade";
			this._bUpgrade.Size = new System.Drawing.Size(143, 25);
			this._bUpgrade.TabIndex = 11;
			this._bUpgrade.Text = "Upgrade to Full edition";
			this._bUpgrade.UseVisualStyleBackColor = true;
			this._bUpgrade.Visible = false;
			this._bUpgrade.Click += new EventHandler(this._bUpgrade_Click);
			// 
			// FormAbout
			// 
			this.AcceptButton = this._buttonOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(324, 233);
			this.Controls.Add(this._bUpgrade);
			this.Controls.Add(this._logoBox);
			this.Controls.Add(this._bCheckNewVersion);
			this.Controls.Add(this._labelRegistration);
			this.Controls.Add(this._linkSite);
			this.Controls.Add(this._buttonOk);
			this.Controls.Add(this._labelAbout);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormAbout";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Talvotra Ape";
			this.Load += new EventHandler(this.FormAbout_Load);
			((System.ComponentModel.ISupportInitialize)(this._logoBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
