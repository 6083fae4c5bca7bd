/*
 * Dialog that reads a registration code and key, checks them through RegistrationHelper on every
 * edit, and enables Register only for a valid SITE license with enough slots for the checked
 * sites. Slots come from the licenses dictionary when it holds the upper-cased code; otherwise the
 * key's own NumOfSites sets the cap. Register builds the registration data again, writes it into
 * each checked item's SiteInfo tag and closes the dialog with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Microsoft.Web.Administration;
using Talvotra.Ape.Editor.Controls;
using Talvotra.Ape.Editor.IIS;

namespace Talvotra.Ape.Editor.Controls {
	public class SiteRegistrationForm : Form {
		private Dictionary<long, SiteInfo> m_sites;
		/// <summary>
		/// Looked up with ToUpperInvariant codes, so a key matches only if it is stored
		/// upper-cased.
		/// </summary>
		private Dictionary<String, LicenseInfo> m_licenses;
		/// <summary>
		/// Items from the caller's list view; their count drives the title and the slot checks, and
		/// their Tag should hold a SiteInfo.
		/// </summary>
		private ListView.CheckedListViewItemCollection m_checkedSiteItems;
		private IContainer components;
		private Button m_okButton;
		private TextBox m_keyTextBox;
		private Label m_codeLabel;
		private TextBox m_codeTextBox;
		private Label m_keyLabel;
		private Label m_validationMessageLabel;
		private Button m_linkLicense;

		public SiteRegistrationForm(Dictionary<long, SiteInfo> sites, Dictionary<String, LicenseInfo> licenses, ListView.CheckedListViewItemCollection checkedSiteItems) {
			InitializeComponent();

			m_sites = sites;
			m_licenses = licenses;
			m_checkedSiteItems = checkedSiteItems;
			UITools.SetGoodFont(this);

			// The extra UIStr entry is appended only when more than one site is checked; for one
			// site an empty string is passed.
			this.Text = String.Format(UIStr.Get("SiteRegistration_Title"), m_checkedSiteItems.Count, (m_checkedSiteItems.Count > 1 ? UIStr.Get("S") : ""));
			//Solid underlined link button
			m_linkLicense.Font = new Font(Font, FontStyle.Underline);
		}

		/// <summary>
		/// Any exception from starting the process is caught and dropped, so nothing is shown to
		/// the user.
		/// </summary>
		static void LaunchCommandLineApp(string path){
			try{
				Process process = new Process();
				process.StartInfo.FileName = path;
				/* launch the process */
				process.Start();
			}catch(Exception){
			}
		}

		private void m_linkLicense_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			LaunchCommandLineApp(e.Link.LinkData.ToString());
		}


		/// <summary>
		/// Bound to TextChanged on both boxes, so it runs per keystroke and must first reset the
		/// button and message before deciding again.
		/// </summary>
		private void ValidateKey(object sender, EventArgs e) {
			m_okButton.Enabled = false;
            m_validationMessageLabel.Text = String.Empty;
            m_validationMessageLabel.Visible = false;

			Talvotra.Ape.HardKey.RegistrationData regData = Talvotra.Ape.HardKey.RegistrationHelper.CreateRegistrationData(m_codeTextBox.Text, m_keyTextBox.Text);
            if (regData.Valid) {
                m_codeTextBox.ForeColor = Color.Green;
                m_keyTextBox.ForeColor = Color.Green;

                if (HardKey.LicenseType.SITE == regData.LicenseType) {
                    if (m_licenses.ContainsKey(regData.Code.ToUpperInvariant())) {
                        //check for available slots
                        if (m_checkedSiteItems.Count <= m_licenses[regData.Code.ToUpperInvariant()].Left) {
                            m_okButton.Enabled = true;
                        } else {
                            m_validationMessageLabel.Text = String.Format(UIStr.Get("SiteRegistration_NotEnoughSlots"),
                                m_checkedSiteItems.Count, (m_checkedSiteItems.Count > 1 ? UIStr.Get("S") : ""),
                                m_licenses[regData.Code.ToUpperInvariant()].Left, (m_licenses[regData.Code.ToUpperInvariant()].Left > 1 ? UIStr.Get("S") : ""),
                                m_licenses[regData.Code.ToUpperInvariant()].Used, (m_licenses[regData.Code.ToUpperInvariant()].Used > 1 ? UIStr.Get("S") : ""),
                                (m_licenses[regData.Code.ToUpperInvariant()].Used > 1 ? UIStr.Get("Are") : UIStr.Get("Is")));
                            m_validationMessageLabel.Visible = true;
                        }
                    } else {
                        // Code not in the dictionary: for example NumOfSites 5 with 6 checked
                        // sites shows the message and leaves Register disabled.
                        if (m_checkedSiteItems.Count > regData.NumOfSites) {
                            m_validationMessageLabel.Text = String.Format(UIStr.Get("SiteRegistration_Licensed"), regData.NumOfSites, (regData.NumOfSites > 1 ? UIStr.Get("S") : ""), m_checkedSiteItems.Count, (m_checkedSiteItems.Count > 1 ? UIStr.Get("S") : ""));
                            m_validationMessageLabel.Visible = true;
                        } else {
                            m_okButton.Enabled = true;
                        }
                    }
                } else {
                    m_validationMessageLabel.Text = UIStr.Get("SiteRegistration_NeedSite");
                    m_validationMessageLabel.Visible = true;
                }
            } else {
                // Invalid input only recolors the text; no message is shown and Register stays
                // disabled.
                m_codeTextBox.ForeColor = Color.DarkRed;
                m_keyTextBox.ForeColor = Color.DarkRed;
            }
        }


		private void m_okButton_Click(object sender, EventArgs e) {
			Talvotra.Ape.HardKey.RegistrationData regData = Talvotra.Ape.HardKey.RegistrationHelper.CreateRegistrationData(m_codeTextBox.Text, m_keyTextBox.Text);
			// Slots are not checked again here; the button is only enabled after ValidateKey has
			// passed them.
			if (regData.Valid && HardKey.LicenseType.SITE == regData.LicenseType) {
				foreach (ListViewItem lvi in m_checkedSiteItems) {
					// Items whose Tag is not a SiteInfo are skipped.
					SiteInfo si = lvi.Tag as SiteInfo;
					if (null != si) {
						si.Registration = regData;
					}
				}
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}

		private void m_linkTrial_LinkClicked(object sender, EventArgs e) {
            UITools.gotoUrl("http://www.vendor.example/download/trial/?version=Ape");
        }

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Register starts disabled, both text boxes route TextChanged to ValidateKey, the key box
		/// is limited to 23 characters, and the license button's Click goes to
		/// m_linkTrial_LinkClicked.
		/// </summary>
		private void InitializeComponent() {
			this.m_okButton = new Button();
			this.m_keyTextBox = new TextBox();
			this.m_codeLabel = new Label();
			this.m_codeTextBox = new TextBox();
			this.m_keyLabel = new Label();
			this.m_validationMessageLabel = new Label();
			this.m_linkLicense = new Button();
			this.SuspendLayout();
			//
			// m_okButton
			//
			this.m_okButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.m_okButton.AutoSize = true;
			this.m_okButton.Enabled = false;
			this.m_okButton.Location = new Point(277, 69);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new Size(75, 25);
			this.m_okButton.TabIndex = 16;
			this.m_okButton.Text = "Register";
			this.m_okButton.UseVisualStyleBackColor = true;
			this.m_okButton.Click += new EventHandler(this.m_okButton_Click);
			//
			// m_keyTextBox
			//
			this.m_keyTextBox.Location = new Point(128, 37);
			this.m_keyTextBox.MaxLength = 23;
			this.m_keyTextBox.Name = "m_keyTextBox";
			this.m_keyTextBox.Size = new Size(224, 20);
			this.m_keyTextBox.TabIndex = 14;
			this.m_keyTextBox.TextChanged += new EventHandler(this.ValidateKey);
			//
			// m_codeLabel
			//
			this.m_codeLabel.AutoSize = true;
			this.m_codeLabel.Location = new Point(12, 10);
			this.m_codeLabel.Name = "m_codeLabel";
			this.m_codeLabel.Size = new Size(110, 15);
			this.m_codeLabel.TabIndex = 11;
			this.m_codeLabel.Text = "Registration code:";
			//
			// m_codeTextBox
			//
			this.m_codeTextBox.Location = new Point(128, 7);
			this.m_codeTextBox.Name = "m_codeTextBox";
			this.m_codeTextBox.Size = new Size(224, 20);
			this.m_codeTextBox.TabIndex = 13;
			this.m_codeTextBox.TextChanged += new EventHandler(this.ValidateKey);
			//
			// m_keyLabel
			//
			this.m_keyLabel.AutoSize = true;
			this.m_keyLabel.Location = new Point(12, 40);
			this.m_keyLabel.Name = "m_keyLabel";
			this.m_keyLabel.Size = new Size(105, 15);
			this.m_keyLabel.TabIndex = 12;
			this.m_keyLabel.Text = "Registration key:";
			//
			// m_validationMessageLabel
			//
			this.m_validationMessageLabel.AutoSize = true;
			this.m_validationMessageLabel.ForeColor = Color.DarkRed;
			this.m_validationMessageLabel.Location = new Point(12, 113);
			this.m_validationMessageLabel.Name = "m_validationMessageLabel";
			this.m_validationMessageLabel.Size = new Size(87, 15);
			this.m_validationMessageLabel.TabIndex = 17;
			this.m_validationMessageLabel.Text = "m_validationMessageLabel";
			this.m_validationMessageLabel.Visible = false;
			//
			// m_linkLicense
			//
			this.m_linkLicense.AutoSize = true;
			this.m_linkLicense.Cursor = Cursors.Hand;
			this.m_linkLicense.ForeColor = Color.Blue;
			this.m_linkLicense.Location = new Point(15, 69);
			this.m_linkLicense.Name = "m_linkLicense";
			this.m_linkLicense.Size = new Size(154, 25);
			this.m_linkLicense.TabIndex = 18;
			this.m_linkLicense.Text = "Get a trial license";
			this.m_linkLicense.UseVisualStyleBackColor = true;
			this.m_linkLicense.Click += new EventHandler(this.m_linkTrial_LinkClicked);
			//
			// SiteRegistrationForm
			//
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(364, 182);
			this.Controls.Add(this.m_linkLicense);
			this.Controls.Add(this.m_validationMessageLabel);
			this.Controls.Add(this.m_okButton);
			this.Controls.Add(this.m_keyTextBox);
			this.Controls.Add(this.m_codeLabel);
			this.Controls.Add(this.m_codeTextBox);
			this.Controls.Add(this.m_keyLabel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "SiteRegistrationForm";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "SiteRegistrationForm";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
