/*
 * Puts each configuration scope's ModulePage, made by SnapinHost.CreatePage, in its own tab; a
 * scope for which no page comes back gets no tab. SnapinHost.Leave can refuse both a tab switch
 * and the closing of the window.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Web.Management.Client.Win32;
using Microsoft.Web.Management.Server;

namespace SnapinExample
{
    /// <summary>
    /// One tab per scope of the sample configuration: the server, a site and an application. A page
    /// is activated when its tab is shown and asked before it is left.
    /// </summary>
    public class MainForm : Form
    {
        readonly TabControl tabs = new TabControl();

        public MainForm(ModuleProvider provider)
        {
            Text = "IIS Manager (example)";
            ClientSize = new Size(900, 600);
            tabs.Dock = DockStyle.Fill;
            Controls.Add(tabs);
            AddPage(provider, ManagementScope.Server, "Server", new ManagementConfigurationPath { PathType = ConfigurationPathType.Server });
            AddPage(provider, ManagementScope.Site, "Default Web Site", new ManagementConfigurationPath { PathType = ConfigurationPathType.Site, SiteName = "Default Web Site", ApplicationPath = "/" });
            AddPage(provider, ManagementScope.Application, "Default Web Site/app", new ManagementConfigurationPath { PathType = ConfigurationPathType.Application, SiteName = "Default Web Site", ApplicationPath = "/app" });
            // Deselecting fires before the switch, so cancelling it keeps the old tab and never
            // raises Selected for the new one.
            tabs.Deselecting += (sender, e) => { if (e.TabPage != null && !SnapinHost.Leave(Page(e.TabPage))) e.Cancel = true; };
            tabs.Selected += (sender, e) => { if (e.TabPage != null) Activate(e.TabPage); };
            // Activates the tab that is selected when the window first appears, since no tab
            // change has raised Selected for it.
            Shown += (sender, e) => { if (tabs.SelectedTab != null) Activate(tabs.SelectedTab); };
            FormClosing += (sender, e) => { if (tabs.SelectedTab != null && !SnapinHost.Leave(Page(tabs.SelectedTab))) e.Cancel = true; };
        }

        public TabControl Tabs { get { return tabs; } }

        public static ModulePage Page(TabPage tab)
        {
            // AddPage makes the page the tab's only control; any other first control makes this
            // cast throw.
            return (ModulePage)tab.Controls[0];
        }

        /// <summary>The first activation of each page is the initial one.</summary>
        void Activate(TabPage tab)
        {
            // Tag is null until the first activation, so the flag is true once per tab and false
            // afterwards; Tag must not be used for anything else.
            SnapinHost.Activate(Page(tab), tab.Tag == null);
            tab.Tag = true;
        }

        void AddPage(ModuleProvider provider, ManagementScope scope, string title, ManagementConfigurationPath path)
        {
            ModulePage page = SnapinHost.CreatePage(provider, scope, path);
            if (page == null)
                return;
            TabPage tab = new TabPage(title);
            page.Dock = DockStyle.Fill;
            tab.Controls.Add(page);
            tabs.TabPages.Add(tab);
        }
    }
}
