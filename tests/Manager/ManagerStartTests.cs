/*
 * Tests the manager window through ManagerSession on the copied samples. The tree must show its
 * sites and icons, F5 must reread registration, and selecting a site must open its .htaccess or
 * warn about a broken web.config. miLicense must activate, remove and renew the module, and the
 * window must handle its exit item, the unsaved-changes prompt, file arguments, a missing IIS
 * version and a declined EULA. A site's registration state is judged by its node color.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.SiteTree;
using Talvotra.Ape.Editor.RichEditor;
using Talvotra.Ape.Manager;
using Xunit;

namespace Talvotra.Tests.Manager
{
    /// <summary>
    /// The manager's jobs, through MainForm as Program.Main creates it. The tree window is entered with
    /// the version flag argument, because the registry key the IIS version is read from is a hidden
    /// string (blank placeholder) that cannot be set.
    /// </summary>
    public class ManagerStartTests
    {
        /// <summary>
        /// The exact color of a site node without a working registration, compared by its ARGB
        /// value.
        /// </summary>
        static readonly Color Red = Color.FromArgb(230, 0, 0);

        static EditorTab Tab(EditorControl editor, string file)
        {
            foreach (TabPage page in editor.Tabs.TabPages)
            {
                EditorTab tab = page as EditorTab;
                // Filenames are compared case-insensitively, and null is returned when no tab
                // holds the file.
                if (tab != null && string.Equals(tab.Filename, file, StringComparison.OrdinalIgnoreCase)) return tab;
            }
            return null;
        }

        [Fact]
        public void WindowShowsTreeOfSampleConfiguration()
        {
            using (ManagerSession s = new ManagerSession())
            {
                s.StartTree();
                TreeNode server = s.Tree.Nodes[0];
                // Icons are checked by image index only: 0 for the server, 4 for the shared
                // folder, and 2 for at least one child of the default site.
                Assert.Equal(0, server.ImageIndex);
                List<string> sites = new List<string>();
                foreach (TreeNode n in server.Nodes) sites.Add(n.Text);
                Assert.Equal(new[] { "Default Web Site", "Second Site" }, sites);

                TreeNode shared = s.Node("Default Web Site", "shared");
                Assert.NotNull(shared);
                Assert.Equal(4, shared.ImageIndex);
                Assert.Contains(s.Node("Default Web Site").Nodes.Cast<TreeNode>(), n => n.ImageIndex == 2);
                TreeNode site = s.Node("Second Site");
                s.Select(site);
                Assert.Equal(Red, site.ForeColor);
            }
        }

        [Fact]
        public void F5RereadsTheRegistrationStatus()
        {
            using (ManagerSession s = new ManagerSession())
            {
                s.StartTree();
                TreeNode site = s.Node("Second Site");
                s.Select(site);
                Assert.Equal(Red, site.ForeColor);

                // After an .htaccess is written and the module registered for the site root, F5
                // sent to onTreeKeyDown must reread the state and give the node the normal text
                // color.
                File.WriteAllText(Path.Combine(s.Site("second"), ".htaccess"), "RewriteEngine On\n");
                new Iis7Metabase().Register("Second Site", "/", "0.0.0.0");
                s.Call("onTreeKeyDown", new KeyEventArgs(Keys.F5));

                Assert.Equal(SystemColors.WindowText, site.ForeColor);
            }
        }

        [Fact]
        public void SelectingSiteOpensItsHtaccess()
        {
            using (ManagerSession s = new ManagerSession())
            {
                string htaccess = Path.Combine(s.Site("default"), ".htaccess");
                File.WriteAllText(htaccess, "RewriteEngine On\n");
                s.StartTree();
                s.Select(s.Node("Default Web Site"));

                EditorTab tab = Tab(s.Editor, htaccess);
                Assert.NotNull(tab);
                Assert.Equal("RewriteEngine On\n", tab.TextBox.Text);
            }
        }

        [Fact]
        public void SelectingSiteWithBrokenConfigurationShowsWarning()
        {
            using (ManagerSession s = new ManagerSession())
            {
                // The unclosed element makes web.config not well-formed. The error must appear on
                // the site's registration and in the tab's private info panel.
                File.WriteAllText(Path.Combine(s.Site("second"), "web.config"), "<configuration>\n<system.webServer>\n</configuration>\n");
                s.StartTree();
                TreeNode site = s.Node("Second Site");
                s.Select(site);

                Assert.Contains("not well-formed", TreeHelper.NodeTools.GetApeRegistration((TreeNode2)site.Tag).Error);
                EditorTab tab = (EditorTab)s.Editor.Tabs.SelectedTab;
                Control info = (Control)typeof(EditorTab).GetField("_infoPanel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tab);
                Assert.True(info.Visible);
                Assert.Equal(Red, site.ForeColor);
            }
        }

        [Fact]
        public void EditConfigOpensMissingHtaccess()
        {
            using (ManagerSession s = new ManagerSession())
            {
                s.StartTree();
                s.Select(s.Node("Second Site"));
                // Tabs are cleared first, so a matching tab found afterwards can only come from
                // miEditConfig.
                s.Editor.Tabs.TabPages.Clear();
                s.Click("miEditConfig");

                Assert.NotNull(Tab(s.Editor, Path.Combine(s.Site("second"), ".htaccess")));
            }
        }

        [Fact]
        public void MenuActivatesAndRemovesModuleOnSite()
        {
            using (ManagerSession s = new ManagerSession())
            {
                string webConfig = Path.Combine(s.Site("default"), "web.config");
                s.StartTree();
                s.Select(s.Node("Default Web Site"));
                // miLicense toggles: the first click adds the module to web.config and the second
                // removes it.
                s.Click("miLicense");
                Assert.Contains("Talvotra.Ape.ApeModule", File.ReadAllText(webConfig));
                Assert.True(TreeHelper.NodeTools.GetApeRegistration((TreeNode2)s.Tree.SelectedNode.Tag).IsApeRegistered());

                s.Click("miLicense");
                Assert.DoesNotContain("Talvotra.Ape.ApeModule", File.ReadAllText(webConfig));
            }
        }

        [Fact]
        public void MenuRenewsOutdatedModule()
        {
            using (ManagerSession s = new ManagerSession())
            {
                string webConfig = Path.Combine(s.Site("default"), "web.config");
                new Iis7Metabase().Register("Default Web Site", "/", "1.2.3.4");
                s.StartTree();
                s.Select(s.Node("Default Web Site"));
                s.Click("miLicense");

                string text = File.ReadAllText(webConfig);
                Assert.DoesNotContain("1.2.3.4", text);
                Assert.Contains("Version=" + TreeHelper.GetApeVersion(), text);
            }
        }

        [Fact]
        public void ExitClosesWindow()
        {
            using (ManagerSession s = new ManagerSession())
            {
                s.StartTree();
                s.Select(s.Node("Default Web Site"));
                ContextMenuStrip menu = (ContextMenuStrip)s.Field("toolStripMenu");
                // Exit is taken as the last item of the context menu.
                menu.Items[menu.Items.Count - 1].PerformClick();
                ManagerSession.Pump(() => s.Form.IsDisposed);

                Assert.True(s.Form.IsDisposed);
            }
        }

        [Fact]
        public void ClosingWithUnsavedChangesAsksFirst()
        {
            using (ManagerSession s = new ManagerSession())
            {
                s.StartTree();
                s.Select(s.Node("Default Web Site"));
                ((EditorTab)s.Editor.Tabs.SelectedTab).TextBox.Text = "RewriteEngine Off\n";

                // Cancel on the save prompt must keep the window open after exactly one dialog; No
                // then lets it close without saving.
                s.Answer = "Cancel";
                s.Form.Close();
                ManagerSession.Pump(() => s.DialogsAnswered > 0);
                Assert.Equal(1, s.DialogsAnswered);
                Assert.False(s.Form.IsDisposed);

                s.Answer = "No";
                s.Form.Close();
                ManagerSession.Pump(() => s.Form.IsDisposed);
                Assert.True(s.Form.IsDisposed);
            }
        }

        [Fact]
        public void FileArgumentsOpenBareEditor()
        {
            using (ManagerSession s = new ManagerSession())
            {
                string a = Path.Combine(s.Site("default"), "web.config");
                string b = Path.Combine(s.Site("second"), "web.config");
                s.Start(new[] { a, b });

                // With file arguments the tree field stays null and each file gets its own tab.
                Assert.Null(s.Tree);
                Assert.NotNull(Tab(s.Editor, a));
                Assert.NotNull(Tab(s.Editor, b));
            }
        }

        [Fact]
        public void WithoutIisVersionTheWindowClosesAtStart()
        {
            using (ManagerSession s = new ManagerSession())
            {
                // With no arguments the window answers one dialog and is disposed by the time
                // Start returns.
                s.Start(new string[0]);

                Assert.Equal(1, s.DialogsAnswered);
                Assert.True(s.Form.IsDisposed);
            }
        }

        [Fact]
        public void DecliningTheEulaEndsTheStart()
        {
            using (ManagerSession s = new ManagerSession())
            {
                // buttonNo matches by control name, so the decline button of the EULA dialog is
                // pressed.
                s.Answer = "buttonNo";
                // Program.Main is private and static, so it is invoked by reflection to run the
                // whole start, EULA included.
                MethodInfo main = typeof(MainForm).Assembly.GetType("App.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                main.Invoke(null, new object[] { new string[0] });

                Assert.Equal(1, s.DialogsAnswered);
                // No main window may be left open after the EULA is declined.
                foreach (Form f in Application.OpenForms)
                    Assert.False(f is MainForm);
            }
        }
    }
}
