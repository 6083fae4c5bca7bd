/*
 * Checks a server for a newer build once the dialog is shown. The Shown handler starts a
 * BackgroundWorker that downloads a text response and disables Cancel. It then pumps messages
 * until the worker finishes. The completion handler stores the text in serverResponse or shows the
 * error. ShowVersion then reads that field, compares the build number in it with the fourth part
 * of the assembly version, and reveals the changelog and download links when the server's build is
 * higher.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace Talvotra.Ape.Editor.Controls
{
	class FormCheckUpdates : Form
	{
		private IContainer components;
		private PictureBox _img;
		private Button _bCancel;
		private Label _lStatus;
		private LinkLabel _linkChangeLog;
		private LinkLabel _linkDownload;
		private BackgroundWorker bgw;
		/// <summary>
		/// Set only by a successful completion; null makes ShowVersion just hide the loader image.
		/// </summary>
		private string serverResponse;

		public FormCheckUpdates() {
			InitializeComponent();
			UITools.SetGoodFont(this);

			// These links stay hidden until ShowVersion finds a newer build.
			_linkChangeLog.Links.Add(0,
				200,
				"http://www.vendor.example/ape/doc/changelog.htm");
			_linkDownload.Links.Add(0,
				200,
				"http://www.vendor.example/download-ape.htm");
			bgw = new BackgroundWorker();
			bgw.DoWork += new DoWorkEventHandler(bgw_DoWork);
			bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FormCheckUpdates));
			this._img = new PictureBox();
			this._bCancel = new Button();
			this._lStatus = new Label();
			this._linkChangeLog = new LinkLabel();
			this._linkDownload = new LinkLabel();
			((ISupportInitialize)(this._img)).BeginInit();
			this.SuspendLayout();
			// 
			// _img
			// 
			this._img.Image = Resources.loader;
			this._img.Location = new System.Drawing.Point(12, 12);
			this._img.Name = "_img";
			this._img.Size = new System.Drawing.Size(20, 20);
			this._img.TabIndex = 0;
			this._img.TabStop = false;
			// 
			// _bCancel
			// 
			this._bCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this._bCancel.DialogResult = DialogResult.Cancel;
			this._bCancel.Location = new System.Drawing.Point(207, 60);
			this._bCancel.Name = "_bCancel";
			this._bCancel.Size = new System.Drawing.Size(75, 23);
			this._bCancel.TabIndex = 1;
			this._bCancel.Text = "Cancel";
			this._bCancel.UseVisualStyleBackColor = true;
			this._bCancel.Click += new EventHandler(this._bCancel_Click);
			// 
			// _lStatus
			// 
			this._lStatus.AutoSize = true;
			this._lStatus.Location = new System.Drawing.Point(38, 17);
			this._lStatus.Name = "_lStatus";
			this._lStatus.Size = new System.Drawing.Size(135, 15);
			this._lStatus.TabIndex = 2;
			this._lStatus.Text = "Checking new version...";
			// 
			// _linkChangeLog
			// 
			this._linkChangeLog.AutoSize = true;
			this._linkChangeLog.Location = new System.Drawing.Point(9, 35);
			this._linkChangeLog.Name = "_linkChangeLog";
			this._linkChangeLog.Size = new System.Drawing.Size(88, 15);
			this._linkChangeLog.TabIndex = 3;
			this._linkChangeLog.TabStop = true;
			this._linkChangeLog.Text = "see changelog";
			this._linkChangeLog.Visible = false;
			this._linkChangeLog.LinkClicked += new LinkLabelLinkClickedEventHandler(this._link_LinkClicked);
			// 
			// _linkDownload
			// 
			this._linkDownload.AutoSize = true;
			this._linkDownload.Location = new System.Drawing.Point(9, 55);
			this._linkDownload.Name = "_linkDownload";
			this._linkDownload.Size = new System.Drawing.Size(61, 15);
			this._linkDownload.TabIndex = 4;
			this._linkDownload.TabStop = true;
			this._linkDownload.Text = "download";
			this._linkDownload.Visible = false;
			this._linkDownload.LinkClicked += new LinkLabelLinkClickedEventHandler(this._link_LinkClicked);
			// 
			// FormCheckUpdates
			// 
			this.AcceptButton = this._bCancel;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this._bCancel;
			this.ClientSize = new System.Drawing.Size(294, 95);
			this.Controls.Add(this._linkDownload);
			this.Controls.Add(this._linkChangeLog);
			this.Controls.Add(this._lStatus);
			this.Controls.Add(this._bCancel);
			this.Controls.Add(this._img);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormCheckUpdates";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Check for Updates";
			this.Shown += new EventHandler(this.FormCheckNewVersion_Shown);
			((ISupportInitialize)(this._img)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void _bCancel_Click(object sender, EventArgs e) {
			Close();
		}

		private void FormCheckNewVersion_Shown(object sender, EventArgs e) {
			// The worker posts its completion through the form's message queue, so DoEvents lets
			// the completion handler run. When IsBusy turns false, serverResponse has been set or
			// the error shown, and ShowVersion can read it.
			bgw.RunWorkerAsync();
			_bCancel.Enabled = false;
			while (bgw.IsBusy)
				Application.DoEvents();
			_bCancel.Enabled = true;
			ShowVersion();
		}

		static readonly string NEW_VERSION_URL = "http://www.vendor.example/download/versions.asp";

		void bgw_DoWork(object sender, DoWorkEventArgs e) {
			// The environment variable, when set, replaces the default address; the timeout is
			// 12000 ms, i.e. 12 seconds.
			HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(Environment.GetEnvironmentVariable("TALVOTRA_VERSIONS_URL") ?? NEW_VERSION_URL);
			myRequest.Timeout = 12000;
			HttpWebResponse myResponse = (HttpWebResponse)myRequest.GetResponse();
			if (HttpStatusCode.OK == myResponse.StatusCode) {
				StreamReader s = new StreamReader(myResponse.GetResponseStream());
				e.Result = s.ReadToEnd();
			} else {
				// Thrown exceptions reach bgw_RunWorkerCompleted as e.Error.
				throw new Exception("Broken server response");
			}
		}

		void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			if (e.Error != null) {
				ShowError(e.Error.Message);
				return;
			}
			if (e.Cancelled) {
				return;
			}
			serverResponse = e.Result.ToString();
		}

		private void ShowError(string s) {
			_img.Visible = false;
			// ShowVersion passes an empty string on parse failures, which selects the generic
			// text.
			if (!string.IsNullOrEmpty(s))
				_lStatus.Text = s;
			else
				_lStatus.Text = "Sorry, an error occurred";
			_lStatus.ForeColor = System.Drawing.Color.Red;
			this.Refresh();
		}

		/// <summary>
		/// Parses serverResponse string and displays results in UI.
		/// </summary>
		private void ShowVersion() {
			_img.Visible = false;
			if (serverResponse == null)
				return;

			try {
				String appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
				// The build is the fourth version component: "3.1.0.1234" gives 1234.
				int curVersion = int.Parse(appVersion.Split('.')[3]);

				// Multiline lets ^ and $ match a single line inside the response, e.g.
				// "ApeBuild=1250" gives 1250.
				Regex re = new Regex(
				  @"^ApeBuild=(\d+)$",
				  RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);
				if (re.IsMatch(serverResponse)) {
					GroupCollection gc = re.Match(serverResponse).Groups;
					int newVersion = int.Parse(gc[1].Value.ToString());
					// An equal build counts as up to date; with 1234 against 1250 the links appear
					// instead.
					if (curVersion >= newVersion)
						_lStatus.Text = "You are using the latest version of Talvotra Ape.\nThank you!";
					else {
						_lStatus.Text = "New version available: build " + newVersion;
						_linkChangeLog.Visible = true;
						_linkDownload.Visible = true;
					}
					_lStatus.Location = new System.Drawing.Point(10, 10);
					_bCancel.Text = "Done";
				}
			}
			catch (Exception) {
				ShowError("");
			}
		}

		private void _link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			gotoUrl(e.Link.LinkData.ToString());
		}

		/// <summary>
		/// The URL is the process file name, so the shell opens it with its default handler; any
		/// failure is ignored.
		/// </summary>
		private void gotoUrl(string url) {
			try {
				System.Diagnostics.Process myProc = new System.Diagnostics.Process();
				myProc.StartInfo.FileName = url;
				myProc.Start();
			} catch (Exception) { }
		}
	}
}
