/*
 * Shows a debugger page in an embedded WebBrowser opened at the start URL. A 3-second timer
 * refreshes it while it still shows that page. After each load, the element with id "me_link" is
 * hooked so that a click opens its href through UITools.gotoUrl. TryClose(true) stops the timer,
 * disposes the browser and tells the parent editor tab to stop the debugger. TryClose(false)
 * refuses to close.
 */
using System;
using System.Windows.Forms;
using Talvotra.Ape.Editor.Controls;

namespace Talvotra.Ape.Editor.RichEditor
{
	public class DebuggerTab : System.Windows.Forms.TabPage, IBaseEditorTab
	{
		string _startUrl;
		WebBrowser _browser;
		EditorTab _parentEditorTab;
		Timer _timer;
		HtmlElement _linkStopSession;

		public System.Uri Url {	get { return _browser.Url; } }

		internal EditorTab ParentEditorTab { get { return _parentEditorTab; } }

		internal DebuggerTab(string startUrl, EditorTab parentEditorTab)
		{
			_startUrl = startUrl;
			_parentEditorTab = parentEditorTab;
			InitializeComponent();
			_browser.Navigate(startUrl);
		}
		
		private void InitializeComponent()
		{
			this.Text = "Debugger";
			this.Padding = new System.Windows.Forms.Padding(4);

			_browser = new System.Windows.Forms.WebBrowser() {Dock = System.Windows.Forms.DockStyle.Fill};
			_browser.ScrollBarsEnabled = false;
			_browser.DocumentCompleted += this.DocumentCompleted;
			this.Controls.Add(_browser);

			_timer = new System.Windows.Forms.Timer();
			_timer.Interval = 3000;
			_timer.Tick += this.TimerTick;
			_timer.Start();
		}

		void DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			if(null!=_browser.Document)
			{
				_linkStopSession = _browser.Document.GetElementById("me_link");
				if(null!=_linkStopSession)
				{
					_linkStopSession.Click += this.LinkStopSessionOnClick;
				}
			}
		}
		void LinkStopSessionOnClick(object sender, System.Windows.Forms.HtmlElementEventArgs htmlElementEventArgs)
		{
			// Setting ReturnValue to false cancels the link's own navigation inside the embedded
			// browser.
			htmlElementEventArgs.ReturnValue = false;
			string url = _linkStopSession.GetAttribute("href");
			if(!String.IsNullOrEmpty(url)) UITools.gotoUrl(url);
		}

		/// <summary>
		/// The timer is stopped while a tick runs and started again afterwards, so the refresh
		/// repeats every three seconds. Refresh runs only if the path and
		/// query still match the start URL, so a page the user navigated to is left alone.
		/// </summary>
		void TimerTick(object sender, EventArgs e)
		{
			_timer.Stop();
			string curUrl = new Uri(_startUrl).PathAndQuery;
			if(null==_browser.Url)
			{
				_timer.Start();
				return;
			}
			string navigatedUrl = _browser.Url.PathAndQuery;
			if(curUrl == navigatedUrl) _browser.Refresh();
			_timer.Start();
		}

		public void Navigate(string url)
		{
			_browser.Navigate(url);
		}

		public bool TryClose(bool force)
		{
			if(force)
			{
				_timer.Stop();
				_browser.Dispose();
				_parentEditorTab.StopApeDebugger();
			}
			// The return value tells the caller whether the tab closed, and that happens only when
			// force is true.
			return force;
		}

		public bool IsSticked { get { return true; } }
	}
}
