/*
 * Runs the example manager through ManagerUi.Run, which supplies the main form and a samples
 * folder, to test the Zoo plug-in's menu actions and its reaction to outside edits of its
 * configuration files. Dialogs is given the expected modal windows by title, in order, with either
 * a button to press or an action to run. Dialogs.Done is checked after the click that opens them.
 * ManagerUi.Pump waits until a condition holds, because file changes and started processes show up
 * only after a delay.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using ManagerExample;
using Talvotra.Tests.ManagerLib;
using Xunit;

namespace Talvotra.Tests.Zoo
{
    /// <summary>The application actions of the Zoo plug-in's menu, and outside changes of its files.</summary>
    public class ZooActionsTests
    {
        /// <summary>
        /// Menu actions act on the selected node, so the site is selected and the Zoo tab opened
        /// before the steps run.
        /// </summary>
        static void OnDefaultSite(System.Action<MainForm, string> steps)
        {
            ManagerUi.Run((form, samples) =>
            {
                ManagerUi.Select(form, "Default Web Site");
                ZooUi.Tab(form);
                steps(form, samples);
            });
        }

        /// <summary>
        /// This is the web.config in the samples tree for the default site, where the Zoo settings
        /// of its application live.
        /// </summary>
        static string SiteWebConfig(string samples)
        {
            return Path.Combine(samples, "sites", "default", "web.config");
        }

        [Fact]
        public void ExportWritesTheApplicationsEnvironmentToACmdFile()
        {
            OnDefaultSite((form, samples) =>
            {
                string target = Path.Combine(samples, "env.cmd");
                // Two windows carry this title one after the other. The first is answered with OK.
                // The second is the save dialog, where the file name box showing environment.cmd
                // is replaced with the target path.
                using (Dialogs dialogs = new Dialogs()
                    .Answer("Export application environment", "OK")
                    .Then("Export application environment", f =>
                    {
                        f.Controls.OfType<ComboBox>().First(c => c.Text == "environment.cmd").Text = target;
                        ZooUi.ClickText(f, "Save");
                    }))
                {
                    ManagerUi.MenuItem(form, "Export environment").PerformClick();
                    Assert.True(dialogs.Done);
                }
                string script = File.ReadAllText(target);
                // The path variables are set only when they are still empty in the calling shell,
                // while APP_MODE and PYTHONUNBUFFERED are always set.
                Assert.Contains("if \"%APPL_PHYSICAL_PATH%\" equ \"\" set APPL_PHYSICAL_PATH=" + Path.Combine(samples, "sites", "default"), script);
                Assert.Contains("if \"%APPL_VIRTUAL_PATH%\" equ \"\" set APPL_VIRTUAL_PATH=/", script);
                Assert.Contains("set APP_MODE=development", script);
                Assert.Contains("set PYTHONUNBUFFERED=1", script);
            });
        }

        [Fact]
        public void StartIdeAsksForTheCommandOnceAndRunsItWithTheApplicationsVariables()
        {
            OnDefaultSite((form, samples) =>
            {
                string site = Path.Combine(samples, "sites", "default");
                // The script dumps its environment into the site folder, so the test can see which
                // variables the IDE process received.
                File.WriteAllText(Path.Combine(site, "ide.sh"), "env > \"$APPL_PHYSICAL_PATH/ide-env.txt\"\n");
                using (Dialogs dialogs = new Dialogs().Then("Select IDE", f =>
                {
                    // The command contains %APPL_PHYSICAL_PATH%, which must be expanded before the
                    // process starts, otherwise ide.sh would not be found.
                    ZooUi.Named<TextBox>(f, "textBox").Text = "/bin/sh %APPL_PHYSICAL_PATH%/ide.sh";
                    ZooUi.ClickText(f, "Ok");
                }))
                {
                    ManagerUi.MenuItem(form, "Start IDE").PerformClick();
                    Assert.True(dialogs.Done);
                }
                string output = Path.Combine(site, "ide-env.txt");
                // The process runs on its own, so the test waits until the file exists and already
                // contains APP_MODE, not just until it has been created.
                Assert.True(ManagerUi.Pump(() => File.Exists(output) && File.ReadAllText(output).Contains("APP_MODE")));
                string env = File.ReadAllText(output);
                Assert.Contains("APPL_PHYSICAL_PATH=" + site + "\n", env);
                Assert.Contains("APPL_VIRTUAL_PATH=/\n", env);
                Assert.Contains("APP_MODE=development\n", env);
                Assert.Contains("PYTHONUNBUFFERED=1\n", env);
                // The command is stored as the IDE variable in web.config, which is why it is
                // asked for only once.
                XElement ide = ZooUi.Zoo(SiteWebConfig(samples)).Descendants("add").Single(a => (string)a.Attribute("name") == "IDE");
                Assert.Equal("/bin/sh %APPL_PHYSICAL_PATH%/ide.sh", (string)ide.Attribute("value"));
            });
        }

        [Fact]
        public void TheWebConsoleGetsASecretAddressOnTheSitesBindingUntilItsWindowCloses()
        {
            OnDefaultSite((form, samples) =>
            {
                string address = null, stored = null;
                // The console window's title carries the site name and virtual path. Both values
                // are read while it is open, because closing it removes the stored address.
                using (Dialogs dialogs = new Dialogs().Then("Talvotra Zoo Web Console - Default Web Site/", f =>
                {
                    address = ManagerUi.Find<TextBox>(f).Text;
                    stored = (string)ZooUi.Zoo(SiteWebConfig(samples)).Descendants("add").Single(a => (string)a.Attribute("name") == "CONSOLE_URL").Attribute("value");
                    f.Close();
                }))
                {
                    ManagerUi.MenuItem(form, "Start web console").PerformClick();
                    Assert.True(dialogs.Done);
                }
                Assert.Matches(new Regex("^http://127.0.0.1:8080/_auto_console_[A-Za-z0-9]{12}$"), address);
                Assert.EndsWith(stored, address);
                // Once the window has closed, CONSOLE_URL is removed from web.config.
                Assert.DoesNotContain("CONSOLE_URL", File.ReadAllText(SiteWebConfig(samples)));
            });
        }

        [Fact]
        public void AnOutsideChangeOfTheAppsConfigurationIsReloaded()
        {
            OnDefaultSite((form, samples) =>
            {
                ListView apps = ZooUi.List(ZooUi.Tab(form), "listViewApps");
                string file = SiteWebConfig(samples);
                // A second application is inserted before the closing tag, so the list grows from
                // one item to two once the file watcher reloads.
                File.WriteAllText(file, File.ReadAllText(file).Replace("</applications>", "<application name=\"world\" engine=\"node.http\" path=\"*\" /></applications>"));
                Assert.True(ManagerUi.Pump(() => apps.Items.Count == 2));
                Assert.Equal("world", apps.Items[1].Text);
            });
        }

        [Fact]
        public void AnOutsideChangeAsksFirstWhenThePanelHasUnappliedEdits()
        {
            OnDefaultSite((form, samples) =>
            {
                TabPage tab = ZooUi.Tab(form);
                ListView apps = ZooUi.List(tab, "listViewApps");
                // Clearing the box leaves an unapplied edit. Answering Yes to Reload throws it
                // away, so the box is checked again afterwards.
                ZooUi.Named<CheckBox>(tab, "checkBoxConsole").Checked = false;
                string file = SiteWebConfig(samples);
                using (Dialogs dialogs = new Dialogs().Answer("Reload", "Yes"))
                {
                    File.WriteAllText(file, File.ReadAllText(file).Replace("</applications>", "<application name=\"world\" engine=\"node.http\" path=\"*\" /></applications>"));
                    Assert.True(ManagerUi.Pump(() => dialogs.Done && apps.Items.Count == 2));
                }
                Assert.True(ZooUi.Named<CheckBox>(tab, "checkBoxConsole").Checked);
            });
        }

        [Fact]
        public void OnTheServerNodeAnOutsideChangeReloadsThePanel()
        {
            ManagerUi.Run((form, samples) =>
            {
                // An empty path selects the server node, whose panel reads applicationHost.config.
                // After the reload, Apply stays disabled because nothing is pending.
                ManagerUi.Select(form, "");
                TabPage tab = ZooUi.Tab(form);
                Button apply = ZooUi.Named<Button>(tab, "buttonSave");
                CheckBox console = ZooUi.Named<CheckBox>(tab, "checkBoxConsole");
                Assert.True(console.Checked);
                string file = ZooUi.AppHost(samples);
                File.WriteAllText(file, File.ReadAllText(file).Replace("enableConsole=\"true\"", "enableConsole=\"false\""));
                Assert.True(ManagerUi.Pump(() => !console.Checked));
                Assert.False(apply.Enabled);
            });
        }

        [Fact]
        public void LeavingANodeWithUnappliedZooEditsOffersToSaveThem()
        {
            OnDefaultSite((form, samples) =>
            {
                // With an edit pending, leaving the node asks in the "Talvotra Zoo editor" window.
                // Yes saves before the selection moves, so web.config then holds
                // enableConsole="false".
                ZooUi.Named<CheckBox>(ZooUi.Tab(form), "checkBoxConsole").Checked = false;
                using (Dialogs dialogs = new Dialogs().Answer("Talvotra Zoo editor", "Yes"))
                {
                    TreeNode second = ManagerUi.Select(form, "Second Site");
                    Assert.True(dialogs.Done);
                    Assert.Same(second, form.Tree.SelectedNode);
                }
                Assert.Equal("false", (string)ZooUi.Zoo(SiteWebConfig(samples)).Attribute("enableConsole"));
            });
        }
    }
}
