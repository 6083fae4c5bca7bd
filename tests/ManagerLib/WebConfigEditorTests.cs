/*
 * Drives the example manager's web.config plug-in through its real main form. Each test runs
 * inside ManagerUi.Run, which hands over the form and the folder of copied sample sites. The test
 * selects a tree node and then works on the Scintilla editor in the "web.config" tab or on the
 * menu items. Edits go through the editor text, saves and reloads go through menu clicks, and
 * outside changes are plain file writes on the sample folder. Message boxes are answered inside a
 * MessageBoxAnswer scope, and the text it captured is checked after the action that raised them.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ManagerExample;
using ScintillaNET;
using Talvotra.Manager.Lib;
using Xunit;

namespace Talvotra.Tests.ManagerLib
{
    /// <summary>The web.config plug-in (005) as the example manager loads it.</summary>
    public class WebConfigEditorTests
    {
        /// <summary>
        /// Finds the plug-in by the simple name of its runtime type; Single throws unless exactly
        /// one loaded plug-in has that name, so a missing or doubled load fails here.
        /// </summary>
        static ITalvotraManagerPlugin WebConfig(MainForm form)
        {
            return form.Plugins.Single(p => p.GetType().Name == "WebConfigEditor");
        }

        static Scintilla Editor(MainForm form)
        {
            // Callers select a node first, so the tab holds that node's file when the editor is
            // fetched.
            return ManagerUi.Find<Scintilla>(ManagerUi.Tab(form, "web.config"));
        }

        [Fact]
        public void TheTabShowsTheSelectedNodesWebConfigWithLineNumbersAndXmlColours()
        {
            ManagerUi.Run((form, samples) =>
            {
                ManagerUi.Select(form, "Default Web Site/app");
                Scintilla sci = Editor(form);
                // The editor must hold the application's own file exactly as it is on disk, not
                // the site root's file.
                Assert.Equal(File.ReadAllText(Path.Combine(samples, "sites", "default", "app", "web.config")), sci.Text);
                // Margin 0 is the line-number margin, and its width is expected to be 35.
                Assert.Equal(35, sci.Margins.Margin0.Width);
                RichTextBox box = ManagerUi.Find<RichTextBox>(sci);
                // IndexOf finds the '<', and the + 1 moves onto the first letter of the element
                // name, so this one-character selection reads the colour given to tag names.
                box.Select(sci.Text.IndexOf("<configuration") + 1, 1);
                // Colours are compared by ARGB value, because Color equality would also compare
                // names.
                Assert.Equal(System.Drawing.Color.Blue.ToArgb(), box.SelectionColor.ToArgb());
            });
        }

        [Fact]
        public void CtrlSSavesCtrlRReloadsAndUnsavedEditsAreMarked()
        {
            ManagerUi.Run((form, samples) =>
            {
                string file = Path.Combine(samples, "sites", "second", "web.config");
                ManagerUi.Select(form, "Second Site");
                Scintilla sci = Editor(form);
                TabPage tab = ManagerUi.Tab(form, "web.config");

                // Assigning the text counts as an edit, and the tab title gains " *".
                sci.Text = "<configuration><!-- saved --></configuration>";
                Assert.Equal("web.config *", tab.Text);
                ToolStripMenuItem save = ManagerUi.MenuItem(form, "Save");
                Assert.Equal(Keys.Control | Keys.S, save.ShortcutKeys);
                // Ctrl+S writes the editor text to the node's file and drops the mark.
                save.PerformClick();
                Assert.Equal("<configuration><!-- saved --></configuration>", File.ReadAllText(file));
                Assert.Equal("web.config", tab.Text);

                // This second edit is thrown away: Reload reads the file back, so the text returns
                // to what was saved and the mark clears again.
                sci.Text = "<configuration />";
                ToolStripMenuItem reload = ManagerUi.MenuItem(form, "Reload");
                Assert.Equal(Keys.Control | Keys.R, reload.ShortcutKeys);
                reload.PerformClick();
                Assert.Equal("<configuration><!-- saved --></configuration>", sci.Text);
                Assert.Equal("web.config", tab.Text);
            });
        }

        [Fact]
        public void SavingIntoAMissingFolderOffersToCreateIt()
        {
            ManagerUi.Run((form, samples) =>
            {
                string dir = Path.Combine(samples, "sites", "default", "app");
                ManagerUi.Select(form, "Default Web Site/app");
                // The folder is removed only after the node is selected, so the editor has already
                // loaded the file and the save has to deal with the missing folder.
                Directory.Delete(dir, true);
                Scintilla sci = Editor(form);
                sci.Text = "<configuration />";
                // Answering Yes to the prompt lets the save create the folder before it writes.
                using (MessageBoxAnswer box = new MessageBoxAnswer(DialogResult.Yes))
                {
                    ManagerUi.MenuItem(form, "Save").PerformClick();
                    Assert.Contains("does not exist", box.Text);
                }
                Assert.Equal("<configuration />", File.ReadAllText(Path.Combine(dir, "web.config")));
            });
        }

        [Fact]
        public void DecliningToCreateTheFolderKeepsTheEditsUnsaved()
        {
            ManagerUi.Run((form, samples) =>
            {
                string dir = Path.Combine(samples, "sites", "default", "app");
                ManagerUi.Select(form, "Default Web Site/app");
                Directory.Delete(dir, true);
                Editor(form).Text = "<configuration />";
                // Answering No still makes TrySaveChanges return true, and the folder is not
                // created.
                using (new MessageBoxAnswer(DialogResult.No))
                    Assert.True(WebConfig(form).TrySaveChanges());
                Assert.False(Directory.Exists(dir));
            });
        }

        [Fact]
        public void AnOutsideChangeReloadsTheTab()
        {
            ManagerUi.Run((form, samples) =>
            {
                string file = Path.Combine(samples, "sites", "second", "web.config");
                ManagerUi.Select(form, "Second Site");
                Scintilla sci = Editor(form);
                File.WriteAllText(file, "<configuration><!-- outside --></configuration>");
                // The reload happens while messages are pumped; Pump reports whether the text
                // changed.
                Assert.True(ManagerUi.Pump(() => sci.Text.Contains("outside")));
                // With no local edits, an outside reload leaves nothing marked unsaved.
                Assert.False(sci.Modified);
            });
        }

        [Fact]
        public void AnOutsideChangeAsksFirstWhenThereAreLocalEdits()
        {
            ManagerUi.Run((form, samples) =>
            {
                string file = Path.Combine(samples, "sites", "second", "web.config");
                ManagerUi.Select(form, "Second Site");
                Scintilla sci = Editor(form);
                sci.Text = "<configuration><!-- mine --></configuration>";
                // With local edits, the outside write raises a prompt instead of reloading; No
                // keeps the local text and its " *" mark.
                using (MessageBoxAnswer box = new MessageBoxAnswer(DialogResult.No))
                {
                    File.WriteAllText(file, "<configuration><!-- outside --></configuration>");
                    Assert.True(box.Seen());
                    Assert.Contains("web.config has been modified", box.Text);
                }
                Assert.Contains("mine", sci.Text);
                Assert.EndsWith(" *", ManagerUi.Tab(form, "web.config").Text);
            });
        }

        [Fact]
        public void ADeletionOutsideIsAskedAboutAndYesReloads()
        {
            ManagerUi.Run((form, samples) =>
            {
                string file = Path.Combine(samples, "sites", "second", "web.config");
                ManagerUi.Select(form, "Second Site");
                Scintilla sci = Editor(form);
                sci.Text = "<configuration><!-- mine --></configuration>";
                // Answering Yes after a deletion reloads from the missing file, which leaves an
                // empty editor with nothing unsaved.
                using (MessageBoxAnswer box = new MessageBoxAnswer(DialogResult.Yes))
                {
                    File.Delete(file);
                    Assert.True(box.Seen());
                    Assert.Contains("deleted", box.Text);
                }
                Assert.Equal("", sci.Text);
                Assert.False(WebConfig(form).HasUnsavedChanges());
            });
        }

        [Fact]
        public void TheMenusAboutCallsTheManagersAboutAndHelpIsCaughtWithoutABrowser()
        {
            ManagerUi.Run((form, samples) =>
            {
                ManagerUi.Select(form, "Second Site");
                ManagerUi.Tab(form, "web.config");
                using (MessageBoxAnswer box = new MessageBoxAnswer(DialogResult.OK))
                {
                    // About shows the editor's name and version text through the manager's About
                    // box.
                    ManagerUi.MenuItem(form, "About").PerformClick();
                    Assert.Contains("Talvotra Web.config editor, version", box.Text);
                }
                ToolStripMenuItem help = ManagerUi.MenuItem(form, "View help");
                Assert.Equal(Keys.F1, help.ShortcutKeys);
                // Clicking help with no browser available must not throw; after that the Tools
                // menu is checked to be disabled.
                help.PerformClick();
                Assert.False(ManagerUi.MenuItem(form, "Tools").Enabled);
            });
        }
    }
}
