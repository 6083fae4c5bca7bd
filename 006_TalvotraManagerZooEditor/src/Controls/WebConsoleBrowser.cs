using System;
using System.Windows.Forms;
using Talvotra.Zoo.Helper;

namespace Talvotra.Manager.ZooEditor.Controls
{
	/// <summary>
	/// Shows an application's web console. The console's address is secret and made for this
	/// visit, so it is removed from the application when the window closes.
	/// </summary>
	public class WebConsoleBrowser : UserControl
	{
		private readonly TextBox textBoxAddress = new TextBox();
		private readonly WebBrowser webBrowser = new WebBrowser();
		private string _serverPath;
		private ZooApp _app;

		public WebConsoleBrowser()
		{
			textBoxAddress.Dock = DockStyle.Top;
			textBoxAddress.ReadOnly = true;
			webBrowser.Dock = DockStyle.Fill;
			Controls.Add(webBrowser);
			Controls.Add(textBoxAddress);
		}

		public ZooWebappControl ZooWebappControl { private get; set; }

		public void Init(string serverPath, ZooApp app, IServerAPI api, string consoleUrl)
		{
			_serverPath = serverPath;
			_app = app;
			textBoxAddress.Text = consoleUrl;
			webBrowser.Navigate(consoleUrl);
		}

		public void OnParentFormClosing(object sender, FormClosingEventArgs e)
		{
			ZooWebappControl.RemoveWebConsoleUrl(_serverPath, _app, _app.GetConsoleUrl());
		}
	}
}
