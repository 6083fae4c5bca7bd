/*
 * Tests drive the example manager's Zoo tab through its controls: each test selects a tree node,
 * presses buttons found by name through ZooUi, and answers the modal windows those presses open
 * with a Dialogs queue whose steps must match the window titles in order. After a save, tests read
 * the zoo section back from the samples' applicationHost.config or from a folder's web.config and
 * compare attributes. Asserting dialogs.Done inside each using block proves every queued step ran
 * and rethrows a failed step; disposing then stops the Dialogs timer so leftover steps cannot act
 * on a later window.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ManagerExample;
using Talvotra.Tests.ManagerLib;
using Xunit;

namespace Talvotra.Tests.Zoo
{
    /// <summary>The Zoo editor plug-in (006) over the server API (007), as the example manager loads it.</summary>
    public class ZooEditorTests
    {
        [Fact]
        public void ServerNodeListsTogglesDeletesEnginesAndApplyWritesTheConfiguration()
        {
            // ManagerUi.Run hands the callback the main form and the samples folder, from which
            // AppHost and WebConfig build the paths the assertions read.
            ManagerUi.Run((form, samples) =>
            {
                // The empty node path selects the node whose tab lists the engines.
                ManagerUi.Select(form, "");
                TabPage tab = ZooUi.Tab(form);
                ListView engines = ZooUi.List(tab, "_enginesListView");
                // Assert.Equal compares the sequences item by item, so the list order matters as
                // well as the names.
                Assert.Equal(new[] { "Python 3 WSGI", "Node.js HTTP" }, engines.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.All(engines.Items.Cast<ListViewItem>(), i => Assert.True(i.Checked));

                // Unchecking item 0 shows up as disabled="true" on python.3.wsgi after the save;
                // selecting item 1 picks the engine that the delete button removes.
                engines.Items[0].Checked = false;
                engines.Items[1].Selected = true;
                // Answer presses Yes in the confirmation window whose title starts with "Removing
                // user engine".
                using (Dialogs dialogs = new Dialogs().Answer("Removing user engine", "Yes"))
                {
                    ZooUi.Click(tab, "buttonEngineDelete");
                    Assert.True(dialogs.Done);
                }
                ZooUi.Named<CheckBox>(tab, "checkBoxConsole").Checked = false;
                // The plug-in must report unsaved changes before the save; the disabled save
                // button checked at the end shows the save clears that state.
                Assert.True(form.Plugins.Single(p => p.GetType().Name == "ZooEditorPlugin").HasUnsavedChanges());
                ZooUi.Click(tab, "buttonSave");

                XElement zoo = ZooUi.Zoo(ZooUi.AppHost(samples));
                Assert.Equal("false", (string)zoo.Attribute("enableConsole"));
                // Single throws unless exactly one engine is left, so this also proves the delete
                // reached the file.
                XElement engine = zoo.Element("engines").Elements("engine").Single();
                Assert.Equal("python.3.wsgi", (string)engine.Attribute("name"));
                Assert.Equal("true", (string)engine.Attribute("disabled"));
                // The value of the first variable under the remaining engine's
                // environmentVariables.
                Assert.Equal("1", (string)engine.Element("environmentVariables").Element("add").Attribute("value"));
                Assert.False(ZooUi.Named<Button>(tab, "buttonSave").Enabled);
            });
        }

        /// <summary>
        /// Selects the node and returns the tab's application list; callers keep this reference and
        /// read its items again after later clicks.
        /// </summary>
        static ListView Apps(MainForm form, string node)
        {
            ManagerUi.Select(form, node);
            return ZooUi.List(ZooUi.Tab(form), "listViewApps");
        }

        /// <summary>
        /// The folder is a forward-slash relative path such as "sites/default/app", combined as a
        /// single segment under the samples folder.
        /// </summary>
        static string WebConfig(string samples, string folder)
        {
            return Path.Combine(samples, folder, "web.config");
        }

        [Fact]
        public void ANewApplicationGetsNamePathsEngineVariablesAndIdeAndApplyWritesTheWebConfig()
        {
            ManagerUi.Run((form, samples) =>
            {
                ListView apps = Apps(form, "Default Web Site/app");
                Assert.Empty(apps.Items);
                TabPage tab = ZooUi.Tab(form);
                // "Edit Zoo Application" is queued four times because the edit window comes back
                // to the front after each child window closes, and each return needs a step of its
                // own.
                using (Dialogs dialogs = new Dialogs()
                    .Then("Application name", f => { ZooUi.Named<TextBox>(f, "textBox").Text = "blog"; ZooUi.ClickText(f, "Ok"); })
                    .Then("Edit Zoo Application", f =>
                    {
                        ZooUi.Named<TextBox>(f, "ideCmd").Text = "/bin/sh ide.sh";
                        ZooUi.Named<TextBox>(f, "textBoxPath").Text = "*.py, /static/*";
                        ZooUi.Named<Button>(f, "buttonSelectEngine").PerformClick();
                    })
                    .Then("Select Zoo Engine", f =>
                    {
                        // Item 0 of the engine choice is python.3.wsgi, the engine expected in the
                        // list and in the file.
                        ZooUi.List(f, "listViewEngines").Items[0].Selected = true;
                        ZooUi.Named<Button>(f, "buttonOk").PerformClick();
                    })
                    .Then("Edit Zoo Application", f => ZooUi.Named<Button>(f, "buttonEnvNew").PerformClick())
                    .Then("New environment variable", f =>
                    {
                        ZooUi.Named<TextBox>(f, "textBoxName").Text = "DEBUG";
                        ZooUi.Named<TextBox>(f, "textBoxValue").Text = "1";
                        ZooUi.ClickText(f, "Ok");
                    })
                    .Then("Edit Zoo Application", f => ZooUi.Named<Button>(f, "buttonSave").PerformClick()))
                {
                    ZooUi.Click(tab, "buttonAppNew");
                    Assert.True(dialogs.Done);
                }
                // SubItems starts with the item's own text, so the three values are name, engine
                // and path.
                Assert.Equal(new[] { "blog", "python.3.wsgi", "*.py,/static/*" }, apps.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
                ZooUi.Click(tab, "buttonSave");

                // Zoo reads system.webServer/zoo from the application folder's web.config.
                XElement app = ZooUi.Zoo(WebConfig(samples, "sites/default/app")).Element("applications").Element("application");
                Assert.Equal("blog", (string)app.Attribute("name"));
                Assert.Equal("python.3.wsgi", (string)app.Attribute("engine"));
                Assert.Equal("*.py,/static/*", (string)app.Attribute("path"));
                // The engine's own PYTHONUNBUFFERED is inherited, not stored with the application.
                Assert.Equal(new[] { "IDE=/bin/sh ide.sh", "DEBUG=1" },
                    app.Element("environmentVariables").Elements("add").Select(e => (string)e.Attribute("name") + "=" + (string)e.Attribute("value")));
            });
        }

        [Fact]
        public void EditRenamesAndDeleteRemovesOnApply()
        {
            ManagerUi.Run((form, samples) =>
            {
                // This node already holds one application, hello, which the edit and delete below
                // act on.
                ListView apps = Apps(form, "Default Web Site");
                TabPage tab = ZooUi.Tab(form);
                Assert.Equal("hello", apps.Items[0].Text);
                using (Dialogs dialogs = new Dialogs()
                    .Then("Edit Zoo Application", f => ZooUi.Named<Button>(f, "buttonRename").PerformClick())
                    .Then("Rename application", f => { ZooUi.Named<TextBox>(f, "textBox").Text = "hello2"; ZooUi.ClickText(f, "Ok"); })
                    .Then("Edit Zoo Application", f => ZooUi.Named<Button>(f, "buttonSave").PerformClick()))
                {
                    ZooUi.Click(tab, "buttonAppEdit");
                    Assert.True(dialogs.Done);
                }
                // The rename shows in the list at once but reaches the file only with the save
                // that follows.
                Assert.Equal("hello2", apps.Items[0].Text);
                ZooUi.Click(tab, "buttonSave");
                Assert.Equal("hello2", (string)ZooUi.Zoo(WebConfig(samples, "sites/default")).Element("applications").Element("application").Attribute("name"));

                apps.Items[0].Selected = true;
                ZooUi.Click(tab, "buttonAppDelete");
                Assert.Empty(apps.Items);
                ZooUi.Click(tab, "buttonSave");
                // After the delete and save the applications element stays, with no children.
                Assert.Empty(ZooUi.Zoo(WebConfig(samples, "sites/default")).Element("applications").Elements());
            });
        }

        [Fact]
        public void VariablesTypedInEditStayWhenTheIdeCommandAndTheEngineChange()
        {
            ManagerUi.Run((form, samples) =>
            {
                Apps(form, "Default Web Site");
                TabPage tab = ZooUi.Tab(form);
                // Builds a step that fills in and confirms a new-variable window, reused for B and
                // C.
                Func<string, string, Action<Form>> variable = (name, value) => f =>
                {
                    ZooUi.Named<TextBox>(f, "textBoxName").Text = name;
                    ZooUi.Named<TextBox>(f, "textBoxValue").Text = value;
                    ZooUi.ClickText(f, "Ok");
                };
                // B is typed before the IDE command changes, C before the engine changes.
                using (Dialogs dialogs = new Dialogs()
                    .Then("Edit Zoo Application", f => ZooUi.Named<Button>(f, "buttonEnvNew").PerformClick())
                    .Then("New environment variable", variable("B", "2"))
                    .Then("Edit Zoo Application", f =>
                    {
                        ZooUi.Named<TextBox>(f, "ideCmd").Text = "/bin/sh ide.sh";
                        ZooUi.Named<Button>(f, "buttonEnvNew").PerformClick();
                    })
                    .Then("New environment variable", variable("C", "3"))
                    .Then("Edit Zoo Application", f => ZooUi.Named<Button>(f, "buttonSelectEngine").PerformClick())
                    .Then("Select Zoo Engine", f =>
                    {
                        // Item 1 of the engine choice is node.http, the engine asserted after the
                        // save.
                        ZooUi.List(f, "listViewEngines").Items[1].Selected = true;
                        ZooUi.Named<Button>(f, "buttonOk").PerformClick();
                    })
                    .Then("Edit Zoo Application", f => ZooUi.Named<Button>(f, "buttonSave").PerformClick()))
                {
                    ZooUi.Click(tab, "buttonAppEdit");
                    Assert.True(dialogs.Done);
                }
                ZooUi.Click(tab, "buttonSave");

                XElement app = ZooUi.Zoo(WebConfig(samples, "sites/default")).Element("applications").Element("application");
                Assert.Equal("node.http", (string)app.Attribute("engine"));
                // B, IDE and C keep the order in which they were entered, so neither the IDE
                // command change nor the engine change drops or reorders the variables typed
                // before it.
                Assert.Equal(new[] { "APP_MODE=development", "B=2", "IDE=/bin/sh ide.sh", "C=3" },
                    app.Element("environmentVariables").Elements("add").Select(e => (string)e.Attribute("name") + "=" + (string)e.Attribute("value")));
            });
        }

        [Fact]
        public void TheSwitchboardSavesTheSitesEnginesAtOnceAndTheEngineChoiceFollowsIt()
        {
            ManagerUi.Run((form, samples) =>
            {
                Apps(form, "Default Web Site");
                TabPage tab = ZooUi.Tab(form);
                using (Dialogs dialogs = new Dialogs().Then("Select allowed engines", f =>
                {
                    // Before being unchecked, row 1's third column reads "enabled".
                    Assert.Equal("enabled", ZooUi.List(f, "listViewSwitchboard").Items[1].SubItems[2].Text);
                    // Saving the switchboard writes at once: the file below is read without the
                    // tab's save button being pressed.
                    ZooUi.List(f, "listViewSwitchboard").Items[1].Checked = false;
                    ZooUi.Named<Button>(f, "buttonSave").PerformClick();
                }))
                {
                    ZooUi.Click(tab, "buttonSwitchboard");
                    Assert.True(dialogs.Done);
                }
                XElement site = ZooUi.Zoo(ZooUi.AppHost(samples)).Element("sites").Element("site");
                Assert.Equal("Default Web Site", (string)site.Attribute("name"));
                // Only python.3.wsgi stays allowed for the site once row 1 is unchecked.
                Assert.Equal(new[] { "python.3.wsgi" }, site.Elements("engine").Select(e => (string)e.Attribute("name")));

                // Captured inside the step, because the engine window is already closed when the
                // assertion runs.
                string[] offered = null;
                using (Dialogs dialogs = new Dialogs()
                    .Then("Edit Zoo Application", f => ZooUi.Named<Button>(f, "buttonSelectEngine").PerformClick())
                    .Then("Select Zoo Engine", f =>
                    {
                        // The second column holds the engine names.
                        offered = ZooUi.List(f, "listViewEngines").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray();
                        // Both windows are cancelled, so this check changes nothing.
                        ZooUi.Named<Button>(f, "buttonCancel").PerformClick();
                    })
                    .Then("Edit Zoo Application", f => ZooUi.Named<Button>(f, "buttonCancel").PerformClick()))
                {
                    ZooUi.Click(tab, "buttonAppEdit");
                    Assert.True(dialogs.Done);
                }
                Assert.Equal(new[] { "python.3.wsgi" }, offered);
            });
        }

        [Fact]
        public void OnANonApplicationNodeTheAppsHandlersAreTurnedOffAndOn()
        {
            ManagerUi.Run((form, samples) =>
            {
                // "shared" is not an application node but still lists hello; its web.config sits
                // directly under the samples folder.
                ListView apps = Apps(form, "Default Web Site/shared");
                TabPage tab = ZooUi.Tab(form);
                Assert.Equal("hello", apps.Items[0].Text);
                // On such a node the delete button acts as a toggle labelled Disable, and New is
                // disabled.
                Button toggle = ZooUi.Named<Button>(tab, "buttonAppDelete");
                Assert.Equal("Disable", toggle.Text);
                Assert.False(ZooUi.Named<Button>(tab, "buttonAppNew").Enabled);

                // The toggle writes immediately, with no save: a handlers/remove naming the
                // application appears in the folder's web.config.
                toggle.PerformClick();
                Assert.Equal("Enable", toggle.Text);
                XElement removal = ZooUi.Zoo(WebConfig(samples, "shared")).Element("handlers").Element("remove");
                Assert.Equal("hello", (string)removal.Attribute("application"));

                // The second press takes the remove out again, leaving the handlers element empty.
                toggle.PerformClick();
                Assert.Equal("Disable", toggle.Text);
                Assert.Empty(ZooUi.Zoo(WebConfig(samples, "shared")).Element("handlers").Elements());
            });
        }

        [Fact]
        public void AnApplicationWithoutEngineIsRefusedAndTheFormStaysOpen()
        {
            ManagerUi.Run((form, samples) =>
            {
                ListView apps = Apps(form, "Default Web Site/app");
                string refused = null;
                // Saving without an engine brings up a message titled "Empty engine"; the fourth
                // step only matches if the edit window shows again after that message is
                // confirmed.
                using (Dialogs dialogs = new Dialogs()
                    .Then("Application name", f => { ZooUi.Named<TextBox>(f, "textBox").Text = "blog"; ZooUi.ClickText(f, "Ok"); })
                    .Then("Edit Zoo Application", f => ZooUi.Named<Button>(f, "buttonSave").PerformClick())
                    .Then("Empty engine", f => { refused = f.Text; ZooUi.ClickText(f, "OK"); })
                    .Then("Edit Zoo Application", f => ZooUi.Named<Button>(f, "buttonCancel").PerformClick()))
                {
                    ZooUi.Click(ZooUi.Tab(form), "buttonAppNew");
                    Assert.True(dialogs.Done);
                }
                // Dialogs matches titles by prefix, so the exact title is checked here.
                Assert.Equal("Empty engine", refused);
                // Cancelling after the refusal leaves no application in the list.
                Assert.Empty(apps.Items);
            });
        }

        [Fact]
        public void AnEditedEngineIsWrittenOnApplyAndOnlyUserEnginesCanBeDeleted()
        {
            ManagerUi.Run((form, samples) =>
            {
                ManagerUi.Select(form, "");
                TabPage tab = ZooUi.Tab(form);
                ListView engines = ZooUi.List(tab, "_enginesListView");
                // Item 0 is python.3.wsgi, whose edit window title the first step expects.
                engines.Items[0].Selected = true;
                using (Dialogs dialogs = new Dialogs()
                    .Then("Engine python.3.wsgi", f =>
                    {
                        PropertyGrid grid = ManagerUi.Find<PropertyGrid>(f);
                        // The property is set through its descriptor, as the grid would set it;
                        // the value is passed as a long.
                        System.ComponentModel.TypeDescriptor.GetProperties(grid.SelectedObject)["maxInstances"].SetValue(grid.SelectedObject, 8L);
                        System.ComponentModel.TypeDescriptor.GetProperties(grid.SelectedObject)["displayName"].SetValue(grid.SelectedObject, "Python 3 App");
                        // Shown checks that Ok and Cancel lie wholly inside the window, so a user
                        // could press them.
                        Assert.True(ZooUi.Shown(f, "Ok") && ZooUi.Shown(f, "Cancel"));
                        ZooUi.ClickText(f, "Ok");
                    }))
                {
                    ZooUi.Click(tab, "buttonEngineEdit");
                    Assert.True(dialogs.Done);
                }
                // With python.3.wsgi selected the delete button stays disabled, while the first
                // test could delete the engine at index 1.
                Assert.False(ZooUi.Named<Button>(tab, "buttonEngineDelete").Enabled);
                ZooUi.Click(tab, "buttonSave");
                // The edited engine is the first one in applicationHost.config.
                XElement engine = ZooUi.Zoo(ZooUi.AppHost(samples)).Element("engines").Elements("engine").First();
                Assert.Equal("8", (string)engine.Attribute("maxInstances"));
                Assert.Equal("Python 3 App", (string)engine.Attribute("displayName"));
            });
        }
    }
}
