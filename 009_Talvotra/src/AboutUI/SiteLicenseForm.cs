/*
 * Lets the user pick server-wide or per-site licensing, and edits registrations through the
 * injected registrator service. Each radio-button change switches the layout and the warning.
 * Every edit of the name or key box re-checks the server registration. The site list's check boxes
 * decide which of the Reset, Register and Make-free buttons are enabled. Each site action edits
 * the SiteInfo objects in _sites in place, saves the whole dictionary through
 * SiteDictionaryFile.SaveSites and the service, then redraws the list. Most handlers catch any
 * exception, show it, set Cancel and close the form.
 */
#region usings

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App.Popup;
using Talvotra.Ape.Editor;
using Talvotra.Ape.Editor.Controls;
using Talvotra.Ape.Editor.IIS;
using KeyRegistration;

#endregion

namespace AboutUI
{
	/// <summary>
	/// Lets the user choose between server-wide and per-site licensing.
	/// </summary>
	[NineRays.Obfuscator.Obfuscate]
	internal partial class SiteLicenseForm : Form
	{
		/// <summary>
		/// Every check and save goes through this service; the constructor throws when it is null,
		/// so the handlers call it without a guard.
		/// </summary>
		private readonly IRegistratorService _registratorService;
		/// <summary>
		/// The mode in effect when the form opened; it is compared with rbPerSite.Checked to choose
		/// the warning and to decide whether closing must ask about saving.
		/// </summary>
		private bool _perSiteMode;
		private bool _unlimited;
		/// <summary>
		/// Sites keyed by a numeric id; site actions change these SiteInfo objects and then persist
		/// the entire dictionary.
		/// </summary>
		private Dictionary<long, SiteInfo> _sites;
		/// <summary>
		/// License pools keyed by license key; the entry under _freeLicenseKey supplies the Left
		/// count that caps how many sites may be made free.
		/// </summary>
		private Dictionary<string, LicenseInfo> _licenses = new Dictionary<string, LicenseInfo>();
		/// <summary>
		/// Set when ApplyChanges completes, so FormClosing skips its prompt.
		/// </summary>
		private bool _saved;
		private readonly string _freeLicenseKey = (string)StringTable.DecodeAt15590Len28();
		private readonly int _freeSitesLimit = 3;

		private System.ComponentModel.IContainer components;
		private Panel panelServer;
		private TextBox tbKey;
		private TextBox tbName;
		private Label lblKey;
		private Label lblName;
		private Button btnOk;
		private RadioButton rbPerSite;
		private RadioButton rbServer;
		private Label lblMode;
		private Panel panelPerSite;
		private TableLayoutPanel tlpLayout;
		private Panel panelRegistration;
		private Label lblRegistered;
		private Panel panelBottom;
		private Label lblWarning;
		private PictureBox pbWarning;
		private ImageList imageList;
		private TableLayoutPanel tlpSites;
		private ListView lvSites;
		private ColumnHeader chSite;
		private ColumnHeader chLicense;
		private Panel panelSiteButtons;
		private Button btnMakeFree;
		private Button btnRegisterSites;
		private Button btnReset;
		private TextBox tbDetails;
		private Button btnBuy;
		private Button btnPurchase;

		/// <summary>
		/// Initializes a new instance of the <see cref="SiteLicenseForm"/> class.
		/// </summary>
		/// <param name="registratorService">The registrator service.</param>
		public SiteLicenseForm(IRegistratorService registratorService)
		{
			_registratorService = registratorService;
			if (_registratorService == null)
				throw new NullReferenceException((string)StringTable.DecodeAt15326Len36());

			// The controls must exist before the font, image and image-list setup below touches
			// them.
			InitializeComponent();

			UITools.SetGoodFont(this);
			btnPurchase.Font = new Font(Font, FontStyle.Underline);
			pbWarning.Image = Talvotra.Ape.Editor.Resources.warning;
			// Becomes index 0 of the list view's small image list.
			imageList.Images.Add(Talvotra.Ape.Editor.Resources.home);
		}

		private static void ShowError(Exception ex)
		{
			MessageBox.Show(ex.Message, (string)StringTable.ReadSegment10922Len54(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			UITools.gotoUrl(e.Link.LinkData.ToString());
		}

		/// <summary>
		/// Both radio buttons share this handler, and each one unchecks the other by hand because
		/// they sit in separate panels and so are not grouped automatically.
		/// </summary>
		private void rbMode_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				if (sender == rbPerSite)
				{
					if (rbPerSite.Checked)
					{
						rbServer.Checked = false;
						rbServer.TabStop = true;
						DisableServerRegistration();
						ShowSites(true);
						UpdateWarning(rbPerSite.Checked);
					}
				}
				else if (sender == rbServer && rbServer.Checked)
				{
					rbPerSite.Checked = false;
					rbPerSite.TabStop = true;
					ShowServerLayout();
					UpdateServerRegistration();
					UpdateWarning(rbPerSite.Checked);
				}
			}
			catch (Exception ex)
			{
				ShowError(ex);
				DialogResult = DialogResult.Cancel;
				Close();
			}
		}

		/// <summary>
		/// When perSite matches a per-site mode that is already active, this hides the warning and
		/// restores the plain OK caption. Switching into per-site mode from server mode shows the
		/// warning, sets the same caption a valid server key sets, and enables OK. When perSite is
		/// false and neither branch applies, nothing changes here.
		/// </summary>
		private void UpdateWarning(bool perSite)
		{
			if (_unlimited)
			{
				lblWarning.Visible = false;
				pbWarning.Visible = false;
			}

			if (perSite == _perSiteMode && _perSiteMode)
			{
				lblWarning.Visible = false;
				pbWarning.Visible = false;
				btnOk.Text = (string)StringTable.DecodeAt15054Len10();
				return;
			}

			if (perSite)
			{
				lblWarning.Text = (string)StringTable.DecodeAt4416Len102();
				lblWarning.Visible = true;
				pbWarning.Visible = true;
				btnOk.Text = (string)StringTable.DecodeAt12140Len10();
				btnOk.Enabled = true;
			}
		}

		/// <summary>
		/// Ends with the site-list row (index 2) at 0 and the registration row (index 4) taking the
		/// whole percent share, then hides the list.
		/// </summary>
		private void ShowServerLayout()
		{
			for (int percent = 0; percent < 100; percent += 5)
			{
				tlpLayout.RowStyles[2].Height = 100 - percent;
				tlpLayout.RowStyles[4].Height = percent;
			}

			tlpLayout.RowStyles[2].Height = 0f;
			tlpLayout.RowStyles[4].Height = 100f;
			lvSites.Visible = false;
		}

		private void DisableServerRegistration()
		{
			rbServer.ForeColor = SystemColors.WindowText;
			tbName.Enabled = false;
			tbKey.Enabled = false;
			btnPurchase.Enabled = false;
		}

		/// <summary>
		/// Runs on every edit of either box. A valid name/key pair turns both boxes green and sets
		/// the OK caption that ApplyChanges tests before saving. Otherwise both boxes turn red and
		/// the warning is rebuilt from CheckTrial.
		/// </summary>
		private void tbRegistration_TextChanged(object sender, EventArgs e)
		{
			try
			{
				if (_registratorService.IsRegisteredForServer(tbName.Text, tbKey.Text))
				{
					tbName.ForeColor = Color.Green;
					tbKey.ForeColor = Color.Green;
					btnOk.Text = (string)StringTable.DecodeAt12140Len10();
					lblWarning.Visible = false;
					pbWarning.Visible = false;
				}
				else
				{
					tbName.ForeColor = Color.DarkRed;
					tbKey.ForeColor = Color.DarkRed;
					btnOk.Text = (string)StringTable.DecodeAt15054Len10();

					int daysLeft = _registratorService.CheckTrial();
					// A positive day count picks one of two formatted messages, depending on
					// whether both boxes are still empty; zero or less uses a fixed message with
					// no count.
					if (daysLeft > 0)
					{
						if (string.IsNullOrEmpty(tbName.Text) && string.IsNullOrEmpty(tbKey.Text))
							lblWarning.Text = string.Format((string)StringTable.DecodeAt7270Len40(), daysLeft);
						else
							lblWarning.Text = string.Format((string)StringTable.DecodeAt7198Len112(), daysLeft);
					}
					else
					{
						lblWarning.Text = (string)StringTable.DecodeAt6068Len108();
					}

					lblWarning.Visible = true;
					pbWarning.Visible = true;
				}
			}
			catch (Exception ex)
			{
				ShowError(ex);
				DialogResult = DialogResult.Cancel;
				Close();
			}
		}

		private void SaveServerRegistration()
		{
			try
			{
				_registratorService.SaveServerRegistration(tbName.Text, tbKey.Text);
			}
			catch (EditorException ex)
			{
				MessageBox.Show(ex.Message, (string)StringTable.DecodeAt10048Len38(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			UpdateServerRegistration();
		}

		/// <summary>
		/// Enables each button only if every checked site allows it. Example: two unregistered
		/// sites checked with Left = 1 enables Register, but not Reset, and not Make-free because 2
		/// &gt; 1 (unless _unlimited).
		/// </summary>
		private void lvSites_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			try
			{
				bool canReset = true;
				bool canRegister = true;
				bool canMakeFree = true;
				int unregistered = 0;

				if (lvSites.CheckedItems.Count == 0)
				{
					btnReset.Enabled = false;
					btnRegisterSites.Enabled = false;
					btnMakeFree.Enabled = false;
					return;
				}

				foreach (ListViewItem item in lvSites.CheckedItems)
				{
					SiteInfo site = item.Tag as SiteInfo;
					if (site == null)
						continue;

					if (site.IsFree)
					{
						canMakeFree = false;
						canRegister = false;
					}
					else if (site.Registration == null || !site.Registration.Valid)
					{
						canReset = false;
						unregistered++;
					}
					else
					{
						canRegister = false;
						canMakeFree = false;
					}
				}

				// If _licenses has no entry under the free key, the indexer throws and the catch
				// below closes the form.
				if (unregistered > _licenses[_freeLicenseKey].Left)
					canMakeFree = false;

				btnReset.Enabled = canReset;
				btnRegisterSites.Enabled = canRegister;
				if (_unlimited)
					btnMakeFree.Enabled = true;
				else
					btnMakeFree.Enabled = canMakeFree;
			}
			catch (Exception ex)
			{
				ShowError(ex);
				DialogResult = DialogResult.Cancel;
				Close();
			}
		}

		/// <summary>
		/// Clears both the free flag and the registration of each checked site, then saves; if
		/// saving fails with an EditorException, the list is not redrawn.
		/// </summary>
		private void btnReset_Click(object sender, EventArgs e)
		{
			try
			{
				foreach (ListViewItem item in lvSites.CheckedItems)
				{
					SiteInfo site = item.Tag as SiteInfo;
					if (site != null)
					{
						site.IsFree = false;
						site.Registration = null;
					}
				}

				try
				{
					_registratorService.SaveSitesRegistartion(SiteDictionaryFile.SaveSites(_sites));
				}
				catch (EditorException ex)
				{
					MessageBox.Show(ex.Message, (string)StringTable.DecodeAt10048Len38(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}

				ShowSites(false);
			}
			catch (Exception ex)
			{
				ShowError(ex);
				DialogResult = DialogResult.Cancel;
				Close();
			}
		}

		private void btnRegisterSites_Click(object sender, EventArgs e)
		{
			try
			{
				// The child dialog gets the same _sites and _licenses objects plus the checked
				// items, so its edits land here; saving happens only when it returns OK.
				SiteRegistrationForm form = new SiteRegistrationForm(_sites, _licenses, lvSites.CheckedItems);
				if (DialogResult.OK == form.ShowDialog())
				{
					try
					{
						_registratorService.SaveSitesRegistartion(SiteDictionaryFile.SaveSites(_sites));
					}
					catch (EditorException ex)
					{
						MessageBox.Show(ex.Message, (string)StringTable.DecodeAt10048Len38(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						return;
					}

					ShowSites(false);
				}
			}
			catch (Exception ex)
			{
				ShowError(ex);
				DialogResult = DialogResult.Cancel;
				Close();
			}
		}

		private void btnMakeFree_Click(object sender, EventArgs e)
		{
			try
			{
				// Counts every checked item, even ones already free. Example: Left = 2 with three
				// checked shows the upgrade dialog and changes no site, yet the unchanged
				// dictionary is still saved and redrawn below.
				if (lvSites.CheckedItems.Count <= _licenses[_freeLicenseKey].Left)
				{
					foreach (ListViewItem item in lvSites.CheckedItems)
					{
						SiteInfo site = item.Tag as SiteInfo;
						if (site != null)
							site.IsFree = true;
					}
				}
				else
				{
					FormUpgrade upgrade = new FormUpgrade();
					upgrade.ShowDialog();
				}

				try
				{
					_registratorService.SaveSitesRegistartion(SiteDictionaryFile.SaveSites(_sites));
				}
				catch (EditorException ex)
				{
					MessageBox.Show(ex.Message, (string)StringTable.DecodeAt10048Len38(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}

				ShowSites(false);
			}
			catch (Exception ex)
			{
				ShowError(ex);
				DialogResult = DialogResult.Cancel;
				Close();
			}
		}

		private void lvSites_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				// MultiSelect is off, so at most one row is selected; its second sub-item's Tag
				// text fills the details box, and any other case clears it.
				if (lvSites.SelectedItems.Count == 1
					&& lvSites.SelectedItems[0].SubItems.Count >= 2
					&& lvSites.SelectedItems[0].SubItems[1].Tag != null)
				{
					tbDetails.Text = lvSites.SelectedItems[0].SubItems[1].Tag.ToString();
					return;
				}

				tbDetails.Clear();
			}
			catch (Exception ex)
			{
				ShowError(ex);
				DialogResult = DialogResult.Cancel;
				Close();
			}
		}

		private void btnBuy_Click(object sender, EventArgs e)
		{
			UITools.gotoUrl((string)StringTable.ReadSegment12942Len86());
		}

		private void btnPurchase_Click(object sender, EventArgs e)
		{
			UITools.gotoUrl((string)StringTable.DecodeAt2218Len74());
		}

		/// <summary>
		/// The server registration is saved only in server mode, and only while OK shows the
		/// caption that a valid key check sets. The mode is written either way, and _saved then
		/// lets FormClosing pass without a prompt.
		/// </summary>
		private void ApplyChanges(object sender)
		{
			try
			{
				if (btnOk.Text == (string)StringTable.DecodeAt12140Len10() && rbServer.Checked)
					SaveServerRegistration();

				_registratorService.SetPerSiteLicensingMode(rbPerSite.Checked);
				_saved = true;
			}
			catch (Exception ex)
			{
				ShowError(ex);
				DialogResult = DialogResult.Cancel;
				Close();
			}
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			ApplyChanges(sender);
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Prompts only when nothing was saved and the chosen mode differs from the one at open.
		/// Cancel keeps the form open, No closes and discards, and Yes runs ApplyChanges and then
		/// closes.
		/// </summary>
		private void SiteLicenseForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (_saved)
			{
				e.Cancel = false;
				return;
			}

			if (_perSiteMode != rbPerSite.Checked)
			{
				DialogResult result = MessageBox.Show((string)StringTable.DecodeAt3996Len100(), Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
				if (DialogResult.Cancel == result)
				{
					e.Cancel = true;
					return;
				}

				if (DialogResult.No == result)
				{
					e.Cancel = false;
					return;
				}

				if (DialogResult.Yes == result)
				{
					ApplyChanges(btnOk);
					e.Cancel = false;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			// components owns the image list created with it in InitializeComponent.
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		/// <summary>
		/// tlpLayout's six rows hold the mode label, the per-site radio, the site list (50%), the
		/// server radio, the registration fields (50%) and the bottom bar. ShowServerLayout works
		/// by rewriting rows 2 and 4. The list view's check boxes raise ItemChecked.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SiteLicenseForm));
			panelServer = new Panel();
			rbServer = new RadioButton();
			tbKey = new TextBox();
			tbName = new TextBox();
			lblKey = new Label();
			lblName = new Label();
			btnOk = new Button();
			rbPerSite = new RadioButton();
			lblMode = new Label();
			panelPerSite = new Panel();
			tlpLayout = new TableLayoutPanel();
			tlpSites = new TableLayoutPanel();
			lvSites = new ListView();
			chSite = new ColumnHeader();
			chLicense = new ColumnHeader();
			imageList = new ImageList(components);
			panelSiteButtons = new Panel();
			btnMakeFree = new Button();
			btnRegisterSites = new Button();
			btnReset = new Button();
			tbDetails = new TextBox();
			panelRegistration = new Panel();
			btnPurchase = new Button();
			lblRegistered = new Label();
			panelBottom = new Panel();
			btnBuy = new Button();
			pbWarning = new PictureBox();
			lblWarning = new Label();
			panelServer.SuspendLayout();
			panelPerSite.SuspendLayout();
			tlpLayout.SuspendLayout();
			tlpSites.SuspendLayout();
			panelSiteButtons.SuspendLayout();
			panelRegistration.SuspendLayout();
			panelBottom.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)pbWarning).BeginInit();
			SuspendLayout();
			//
			// panelServer
			//
			panelServer.Controls.Add(rbServer);
			panelServer.Dock = DockStyle.Fill;
			panelServer.Location = new Point(3, 240);
			panelServer.Name = (string)StringTable.DecodeAt2684Len38();
			panelServer.Size = new Size(401, 26);
			panelServer.TabIndex = 11;
			//
			// rbServer
			//
			rbServer.AutoSize = true;
			rbServer.Location = new Point(8, 3);
			rbServer.Name = (string)StringTable.DecodeAt2292Len22();
			rbServer.Size = new Size(132, 19);
			rbServer.TabIndex = 1;
			rbServer.TabStop = true;
			rbServer.Tag = StringTable.DecodeAt310Len2();
			rbServer.Text = (string)StringTable.DecodeAt2086Len38();
			rbServer.UseVisualStyleBackColor = true;
			rbServer.CheckedChanged += new EventHandler(rbMode_CheckedChanged);
			//
			// tbKey
			//
			tbKey.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			tbKey.Location = new Point(121, 29);
			tbKey.MaxLength = 23;
			tbKey.Name = (string)StringTable.DecodeAt1278Len24();
			tbKey.Size = new Size(271, 20);
			tbKey.TabIndex = 3;
			tbKey.TextChanged += new EventHandler(tbRegistration_TextChanged);
			//
			// tbName
			//
			tbName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			tbName.Location = new Point(121, 3);
			tbName.Name = (string)StringTable.DecodeAt17588Len24();
			tbName.Size = new Size(271, 20);
			tbName.TabIndex = 2;
			tbName.TextChanged += new EventHandler(tbRegistration_TextChanged);
			//
			// lblKey
			//
			lblKey.AutoSize = true;
			lblKey.Location = new Point(5, 32);
			lblKey.Name = (string)StringTable.DecodeAt25202Len26();
			lblKey.Size = new Size(105, 15);
			lblKey.TabIndex = 1;
			lblKey.Text = (string)StringTable.DecodeAt24774Len34();
			//
			// lblName
			//
			lblName.AutoSize = true;
			lblName.Location = new Point(5, 8);
			lblName.Name = (string)StringTable.DecodeAt1006Len26();
			lblName.Size = new Size(110, 15);
			lblName.TabIndex = 0;
			lblName.Text = (string)StringTable.DecodeAt484Len34();
			//
			// btnOk
			//
			btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnOk.AutoSize = true;
			btnOk.Location = new Point(317, 13);
			btnOk.Name = (string)StringTable.DecodeAt2032Len8();
			btnOk.Size = new Size(75, 25);
			btnOk.TabIndex = 12;
			btnOk.Text = (string)StringTable.DecodeAt1930Len12();
			btnOk.UseVisualStyleBackColor = true;
			btnOk.Click += new EventHandler(btnOk_Click);
			//
			// rbPerSite
			//
			rbPerSite.AutoSize = true;
			rbPerSite.Location = new Point(8, 3);
			rbPerSite.Name = (string)StringTable.DecodeAt1810Len22();
			rbPerSite.Size = new Size(115, 19);
			rbPerSite.TabIndex = 0;
			rbPerSite.TabStop = true;
			rbPerSite.Tag = StringTable.DecodeAt294Len2();
			rbPerSite.Text = (string)StringTable.DecodeAt1500Len34();
			rbPerSite.UseVisualStyleBackColor = true;
			rbPerSite.CheckedChanged += new EventHandler(rbMode_CheckedChanged);
			//
			// lblMode
			//
			lblMode.AutoSize = true;
			lblMode.Location = new Point(3, 5);
			lblMode.Margin = new Padding(3, 5, 3, 0);
			lblMode.Name = (string)StringTable.DecodeAt1230Len24();
			lblMode.Size = new Size(131, 15);
			lblMode.TabIndex = 16;
			lblMode.Text = (string)StringTable.DecodeAt8170Len44();
			//
			// panelPerSite
			//
			panelPerSite.Controls.Add(rbPerSite);
			panelPerSite.Dock = DockStyle.Fill;
			panelPerSite.Location = new Point(3, 27);
			panelPerSite.Name = (string)StringTable.DecodeAt176Len22();
			panelPerSite.Size = new Size(401, 26);
			panelPerSite.TabIndex = 17;
			//
			// tlpLayout
			//
			tlpLayout.ColumnCount = 1;
			tlpLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
			tlpLayout.Controls.Add(tlpSites, 0, 2);
			tlpLayout.Controls.Add(panelServer, 0, 3);
			tlpLayout.Controls.Add(panelPerSite, 0, 1);
			tlpLayout.Controls.Add(lblMode, 0, 0);
			tlpLayout.Controls.Add(panelRegistration, 0, 4);
			tlpLayout.Controls.Add(panelBottom, 0, 5);
			tlpLayout.Dock = DockStyle.Fill;
			tlpLayout.Location = new Point(0, 0);
			tlpLayout.Name = (string)StringTable.DecodeAt14Len24();
			tlpLayout.RowCount = 6;
			tlpLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 24f));
			tlpLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 32f));
			tlpLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
			tlpLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 32f));
			tlpLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
			tlpLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 44f));
			tlpLayout.Size = new Size(407, 495);
			tlpLayout.TabIndex = 18;
			//
			// tlpSites
			//
			tlpSites.ColumnCount = 1;
			tlpSites.ColumnStyles.Add(new ColumnStyle());
			tlpSites.Controls.Add(lvSites, 0, 0);
			tlpSites.Controls.Add(panelSiteButtons, 0, 2);
			tlpSites.Controls.Add(tbDetails, 0, 1);
			tlpSites.Dock = DockStyle.Fill;
			tlpSites.Location = new Point(3, 59);
			tlpSites.Name = (string)StringTable.DecodeAt25060Len50();
			tlpSites.RowCount = 3;
			tlpSites.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
			tlpSites.RowStyles.Add(new RowStyle(SizeType.Absolute, 60f));
			tlpSites.RowStyles.Add(new RowStyle(SizeType.Absolute, 40f));
			tlpSites.Size = new Size(401, 175);
			tlpSites.TabIndex = 11;
			//
			// lvSites
			//
			lvSites.Activation = ItemActivation.OneClick;
			lvSites.CheckBoxes = true;
			lvSites.Columns.AddRange(new ColumnHeader[] { chSite, chLicense });
			lvSites.Dock = DockStyle.Fill;
			lvSites.FullRowSelect = true;
			lvSites.GridLines = true;
			lvSites.HideSelection = false;
			lvSites.Location = new Point(3, 3);
			lvSites.MultiSelect = false;
			lvSites.Name = (string)StringTable.DecodeAt24428Len20();
			lvSites.ShowGroups = false;
			lvSites.ShowItemToolTips = true;
			lvSites.Size = new Size(395, 69);
			lvSites.SmallImageList = imageList;
			lvSites.TabIndex = 3;
			lvSites.UseCompatibleStateImageBehavior = false;
			lvSites.View = View.Details;
			lvSites.ItemChecked += new ItemCheckedEventHandler(lvSites_ItemChecked);
			lvSites.SelectedIndexChanged += new EventHandler(lvSites_SelectedIndexChanged);
			//
			// chSite
			//
			chSite.Text = (string)StringTable.DecodeAt136Len8();
			chSite.Width = 219;
			//
			// chLicense
			//
			chLicense.Text = (string)StringTable.DecodeAt2708Len14();
			chLicense.Width = 135;
			//
			// imageList
			//
			imageList.ColorDepth = ColorDepth.Depth8Bit;
			imageList.ImageSize = new Size(16, 16);
			imageList.TransparentColor = Color.Transparent;
			//
			// panelSiteButtons
			//
			panelSiteButtons.Controls.Add(btnMakeFree);
			panelSiteButtons.Controls.Add(btnRegisterSites);
			panelSiteButtons.Controls.Add(btnReset);
			panelSiteButtons.Dock = DockStyle.Fill;
			panelSiteButtons.Location = new Point(3, 138);
			panelSiteButtons.Name = (string)StringTable.DecodeAt23972Len48();
			panelSiteButtons.Size = new Size(395, 34);
			panelSiteButtons.TabIndex = 4;
			//
			// btnMakeFree
			//
			btnMakeFree.Enabled = false;
			btnMakeFree.Location = new Point(258, 3);
			btnMakeFree.Name = (string)StringTable.DecodeAt23568Len30();
			btnMakeFree.Size = new Size(131, 23);
			btnMakeFree.TabIndex = 2;
			btnMakeFree.Text = (string)StringTable.DecodeAt23284Len38();
			btnMakeFree.UseVisualStyleBackColor = true;
			btnMakeFree.Click += new EventHandler(btnMakeFree_Click);
			//
			// btnRegisterSites
			//
			btnRegisterSites.Enabled = false;
			btnRegisterSites.Location = new Point(132, 3);
			btnRegisterSites.Name = (string)StringTable.DecodeAt22840Len22();
			btnRegisterSites.Size = new Size(120, 23);
			btnRegisterSites.TabIndex = 1;
			btnRegisterSites.Text = (string)StringTable.DecodeAt13842Len34();
			btnRegisterSites.UseVisualStyleBackColor = true;
			btnRegisterSites.Click += new EventHandler(btnRegisterSites_Click);
			//
			// btnReset
			//
			btnReset.Enabled = false;
			btnReset.Location = new Point(5, 3);
			btnReset.Name = (string)StringTable.DecodeAt13464Len24();
			btnReset.Size = new Size(121, 23);
			btnReset.TabIndex = 0;
			btnReset.Text = (string)StringTable.DecodeAt13166Len30();
			btnReset.UseVisualStyleBackColor = true;
			btnReset.Click += new EventHandler(btnReset_Click);
			//
			// tbDetails
			//
			tbDetails.Dock = DockStyle.Fill;
			tbDetails.Font = new Font((string)StringTable.ReadSegment21696Len16(), 8.830189f, FontStyle.Regular, GraphicsUnit.Point, 204);
			tbDetails.Location = new Point(3, 78);
			tbDetails.Multiline = true;
			tbDetails.Name = (string)StringTable.DecodeAt21338Len32();
			tbDetails.ReadOnly = true;
			tbDetails.ScrollBars = ScrollBars.Vertical;
			tbDetails.Size = new Size(395, 54);
			tbDetails.TabIndex = 5;
			//
			// panelRegistration
			//
			panelRegistration.Controls.Add(btnPurchase);
			panelRegistration.Controls.Add(lblRegistered);
			panelRegistration.Controls.Add(tbKey);
			panelRegistration.Controls.Add(lblName);
			panelRegistration.Controls.Add(tbName);
			panelRegistration.Controls.Add(lblKey);
			panelRegistration.Dock = DockStyle.Fill;
			panelRegistration.Location = new Point(3, 272);
			panelRegistration.Name = (string)StringTable.DecodeAt21082Len28();
			panelRegistration.Size = new Size(401, 175);
			panelRegistration.TabIndex = 18;
			//
			// btnPurchase
			//
			btnPurchase.AutoSize = true;
			btnPurchase.Cursor = Cursors.Hand;
			btnPurchase.ForeColor = Color.Blue;
			btnPurchase.Location = new Point(8, 60);
			btnPurchase.Name = (string)StringTable.DecodeAt24210Len14();
			btnPurchase.Size = new Size(154, 25);
			btnPurchase.TabIndex = 10;
			btnPurchase.Text = (string)StringTable.DecodeAt24068Len48();
			btnPurchase.UseVisualStyleBackColor = true;
			btnPurchase.Click += new EventHandler(btnPurchase_Click);
			//
			// lblRegistered
			//
			lblRegistered.AutoSize = true;
			lblRegistered.ForeColor = Color.Green;
			lblRegistered.Location = new Point(5, 93);
			lblRegistered.Name = (string)StringTable.DecodeAt20906Len36();
			lblRegistered.Size = new Size(86, 15);
			lblRegistered.TabIndex = 9;
			lblRegistered.Text = (string)StringTable.DecodeAt976Len30();
			lblRegistered.Visible = false;
			//
			// panelBottom
			//
			panelBottom.Controls.Add(btnBuy);
			panelBottom.Controls.Add(pbWarning);
			panelBottom.Controls.Add(lblWarning);
			panelBottom.Controls.Add(btnOk);
			panelBottom.Dock = DockStyle.Fill;
			panelBottom.Location = new Point(3, 453);
			panelBottom.Name = (string)StringTable.DecodeAt20454Len26();
			panelBottom.Size = new Size(401, 39);
			panelBottom.TabIndex = 19;
			//
			// btnBuy
			//
			btnBuy.AutoSize = true;
			btnBuy.Cursor = Cursors.Hand;
			btnBuy.Font = new Font((string)StringTable.DecodeAt10714Len40(), 7.471698f, FontStyle.Underline, GraphicsUnit.Point, 204);
			btnBuy.ForeColor = Color.Blue;
			btnBuy.Location = new Point(8, 17);
			btnBuy.Name = (string)StringTable.ReadSegment19672Len18();
			btnBuy.Size = new Size(139, 25);
			btnBuy.TabIndex = 15;
			btnBuy.Text = (string)StringTable.ReadSegment19322Len46();
			btnBuy.UseVisualStyleBackColor = true;
			btnBuy.Visible = false;
			btnBuy.Click += new EventHandler(btnBuy_Click);
			//
			// pbWarning
			//
			pbWarning.Location = new Point(8, 5);
			pbWarning.Name = (string)StringTable.DecodeAt18794Len24();
			pbWarning.Size = new Size(16, 16);
			pbWarning.TabIndex = 14;
			pbWarning.TabStop = false;
			pbWarning.Visible = false;
			//
			// lblWarning
			//
			lblWarning.AutoSize = true;
			lblWarning.ForeColor = Color.DarkRed;
			lblWarning.Location = new Point(30, 3);
			lblWarning.Name = (string)StringTable.DecodeAt18634Len28();
			lblWarning.Size = new Size(99, 15);
			lblWarning.TabIndex = 13;
			lblWarning.Text = (string)StringTable.DecodeAt8804Len32();
			lblWarning.Visible = false;
			//
			// SiteLicenseForm
			//
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(407, 495);
			Controls.Add(tlpLayout);
			Icon = (Icon)resources.GetObject((string)StringTable.ReadSegment18022Len20());
			MinimumSize = new Size(410, 450);
			Name = (string)StringTable.DecodeAt17646Len36();
			StartPosition = FormStartPosition.CenterParent;
			Text = (string)StringTable.ReadSegment10922Len54();
			Load += new EventHandler(SiteLicenseForm_Load);
			FormClosing += new FormClosingEventHandler(SiteLicenseForm_FormClosing);
			panelServer.ResumeLayout(false);
			panelServer.PerformLayout();
			panelPerSite.ResumeLayout(false);
			panelPerSite.PerformLayout();
			tlpLayout.ResumeLayout(false);
			tlpLayout.PerformLayout();
			tlpSites.ResumeLayout(false);
			tlpSites.PerformLayout();
			panelSiteButtons.ResumeLayout(false);
			panelRegistration.ResumeLayout(false);
			panelRegistration.PerformLayout();
			panelBottom.ResumeLayout(false);
			panelBottom.PerformLayout();
			((System.ComponentModel.ISupportInitialize)pbWarning).EndInit();
			ResumeLayout(false);
		}
	}
}
