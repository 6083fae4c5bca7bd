/*
 * Exercises the IIS Manager snap-in as the example host loads it. Each test registers the provider
 * in the sample administration.config under the version of the assembly it comes from, then loads
 * it through SnapinHost. It then either creates and shows a module page or calls the service
 * directly. A ManagerSession wraps each test: it supplies the site and install folders, counts the
 * dialogs it answers and picks their answer through Answer. Pages are shown in a throwaway form,
 * which each test disposes at the end.
 */
using System.IO;
using System.Windows.Forms;
using Microsoft.Web.Management.Client.Win32;
using Microsoft.Web.Management.Server;
using SnapinExample;
using Talvotra.Ape.Editor;
using Talvotra.Ape.Editor.RichEditor;
using Talvotra.Ape.Editor.Snapin;
using Talvotra.Ape.Manager;
using Talvotra.Tests.Manager;
using Xunit;

namespace Talvotra.Tests.Snapin
{
    /// <summary>
    /// The snap-in's jobs, through the snap-in as the example loads it: the provider registered by
    /// SnapinRegistrator in the sample administration.config, its module and page on a local connection.
    /// </summary>
    public class SnapinTests
    {
        static ModuleProvider Provider()
        {
            // Registering under the assembly's own version keeps the type name in
            // administration.config in step with the assembly that LoadProvider then loads.
            new SnapinRegistrator().Register(typeof(SnapinProvider).Assembly.GetName().Version.ToString());
            return SnapinHost.LoadProvider();
        }

        static ManagementConfigurationPath SitePath()
        {
            return new ManagementConfigurationPath { PathType = ConfigurationPathType.Site, SiteName = "Default Web Site", ApplicationPath = "/" };
        }

        /// <summary>The page shown and activated in a window, as the example does; its failure message is answered.</summary>
        static EditorControl Show(ManagerSession s, ModulePage page)
        {
            Form form = new Form { ClientSize = new System.Drawing.Size(800, 500) };
            page.Dock = DockStyle.Fill;
            form.Controls.Add(page);
            form.Show();
            SnapinHost.Activate(page, true);
            // The condition is never true, so messages are pumped for the whole limit of 200,
            // which gives activation and any failure dialog time to run.
            ManagerSession.Pump(() => false, 200);
            // The editor must be the page's first child control; otherwise the cast throws.
            return (EditorControl)page.Controls[0];
        }

        [Fact]
        public void EachScopeShowsTheEditorPage()
        {
            using (ManagerSession s = new ManagerSession())
            {
                ModuleProvider provider = Provider();
                ManagementConfigurationPath[] paths =
                {
                    new ManagementConfigurationPath { PathType = ConfigurationPathType.Server },
                    SitePath(),
                    new ManagementConfigurationPath { PathType = ConfigurationPathType.Application, SiteName = "Default Web Site", ApplicationPath = "/app" },
                };
                // Scopes and paths pair up by index: server, site root, then /app.
                ManagementScope[] scopes = { ManagementScope.Server, ManagementScope.Site, ManagementScope.Application };
                for (int i = 0; i < scopes.Length; i++)
                {
                    ModulePage page = SnapinHost.CreatePage(provider, scopes[i], paths[i]);
                    Assert.Equal("Talvotra Ape", page.Text);
                    EditorControl editor = Show(s, page);
                    // Ctrl+N is sent straight to the key handler and must open exactly one tab in
                    // each scope.
                    editor.Editor_KeyDown(editor, new KeyEventArgs(Keys.Control | Keys.N));
                    Assert.Single(editor.Tabs.TabPages);
                    // Disposing the form closes it before the next scope's page is shown.
                    page.FindForm().Dispose();
                }
            }
        }

        [Fact]
        public void ServiceAnswersFileAndRegistrationCallsForTheSample()
        {
            using (ManagerSession s = new ManagerSession())
            {
                ModuleProvider provider = Provider();
                // The service is created through its non-public constructor. Its management unit
                // is set before any call, and GetPathType then reports site scope.
                SnapinService service = (SnapinService)System.Activator.CreateInstance(provider.ServiceType, true);
                service.ManagementUnit = new ManagementUnit { ConfigurationPath = SitePath() };
                string htaccess = Path.Combine(s.Site("default"), ".htaccess");

                // Round trip of a file in the site folder, using the encoding the service reports
                // for that file.
                service.WriteFile(htaccess, service.GetFileEncoding(htaccess), "RewriteEngine On\n", false);
                Assert.True(service.Exists(htaccess));
                Assert.Equal("RewriteEngine On\n", service.ReadFile(htaccess, service.GetFileEncoding(htaccess)));
                Assert.Equal(new FileInfo(htaccess).Length, service.GetFileSize(htaccess));
                Assert.Equal((int)ConfigurationPathType.Site, service.GetPathType());

                // Saving stores the name in licenses.conf under the install folder, yet the
                // made-up key still does not count as registered.
                service.SaveServerRegistration("Jane Doe", "ABCD-EFGH-IJKL-MNOP");
                Assert.Contains("Jane Doe", File.ReadAllText(Path.Combine(s.InstallDir, "licenses.conf")));
                Assert.False(service.IsRegisteredForServer("Jane Doe", "ABCD-EFGH-IJKL-MNOP"));
            }
        }

        [Fact]
        public void LeavingThePageWithUnsavedChangesAsks()
        {
            using (ManagerSession s = new ManagerSession())
            {
                ModulePage page = SnapinHost.CreatePage(Provider(), ManagementScope.Site, SitePath());
                EditorControl editor = Show(s, page);
                editor.Editor_KeyDown(editor, new KeyEventArgs(Keys.Control | Keys.N));
                ((EditorTab)editor.Tabs.SelectedTab).TextBox.Text = "RewriteEngine On\n";
                // The count taken before leaving lets each step check that exactly one dialog was
                // answered.
                int answered = s.DialogsAnswered;

                // Cancel on the unsaved-changes prompt keeps the page, so Leave returns false; No
                // discards the edit and lets the page go.
                s.Answer = "Cancel";
                Assert.False(SnapinHost.Leave(page));
                Assert.Equal(answered + 1, s.DialogsAnswered);
                s.Answer = "No";
                Assert.True(SnapinHost.Leave(page));
                page.FindForm().Dispose();
            }
        }

        [Fact]
        public void LicenceManagerIsRefusedBelowServerScope()
        {
            using (ManagerSession s = new ManagerSession())
            {
                EditorControl editor = Show(s, SnapinHost.CreatePage(Provider(), ManagementScope.Site, SitePath()));
                int answered = s.DialogsAnswered;
                // The menu item is a private field, reached by reflection so it can be clicked as
                // a user would.
                ToolStripMenuItem item = (ToolStripMenuItem)typeof(EditorControl).GetField("licenseManagerItem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(editor);

                item.PerformClick();

                // At site scope the click answers one dialog and opens no licence form.
                Assert.Equal(answered + 1, s.DialogsAnswered);
                foreach (Form f in Application.OpenForms)
                    Assert.False(f.GetType().Name == "SiteLicenseForm");
                editor.FindForm().Dispose();
            }
        }
    }
}
