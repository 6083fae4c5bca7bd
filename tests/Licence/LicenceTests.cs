using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using AboutUI;
using App.SiteTree;
using KeyRegistration;
using Talvotra.Ape.Editor;
using Talvotra.Ape.Editor.Controls;
using Talvotra.Ape.HardKey;
using Talvotra.Tests.Manager;
using Xunit;
using static Talvotra.Tests.Licence.LicenceDialog;

namespace Talvotra.Tests.Licence
{
    /// <summary>
    /// The licensing jobs through the licence manager as the tree's menu item and the editor's
    /// Help > License manager open it, and the rules behind them. Names, keys and flags the code
    /// reads from its hidden string store are blank placeholders; the tests show where that stops a job.
    /// </summary>
    public class LicenceTests
    {
        const string Name = "Jane Doe";
        const string Key = "ABCDE-FGHIJ-KLMNO-PQRST";

        static string LicensesConf(ManagerSession s)
        {
            return File.ReadAllText(Path.Combine(s.InstallDir, "licenses.conf"));
        }

        /// <summary>
        /// Job 1 (and 3 from the menu): the tree starts here only with the code's WEB_SERVER_4 flag,
        /// where the tree's licence item is disabled, so the editor's item opens the manager. The
        /// stored mode is read from a registry key whose name is hidden, so it opens server-wide;
        /// the per-site list needs the IIS version, read from a hidden key too, so choosing
        /// per-site shows the error and the dialog closes, asking whether to keep the changed mode.
        /// </summary>
        [Fact]
        public void LicenceManagerOpensServerWideAndPerSiteStopsAtTheSiteList()
        {
            using (ManagerSession s = new ManagerSession())
            using (Answers answers = new Answers("OK", "No"))
            {
                s.Answer = "-";
                s.StartTree();
                Assert.False(((ToolStripMenuItem)s.Field("miLicenseManager")).Enabled);
                Drive<SiteLicenseForm>(() => Field<ToolStripMenuItem>(s.Editor, "licenseManagerItem").PerformClick(), f =>
                {
                    Assert.True(Field<RadioButton>(f, "rbServer").Checked);
                    Field<RadioButton>(f, "rbPerSite").Checked = true;
                    Pump();
                    Assert.False(f.Visible);
                });
                Assert.Equal(new[] { "OK", "No" }, answers.Seen);
                Assert.False(RegistrationHelper.IsPerSiteLicensingMode);
            }
        }

        /// <summary>
        /// Job 2: a made-up key is shown invalid with the trial warning. OK writes it to
        /// licenses.conf (the OK and Register texts are both blank placeholders, so they compare
        /// equal) and storing the mode fails on its hidden key; About reads the key back and refuses it.
        /// </summary>
        [Fact]
        public void EditorLicenseManagerRefusesMadeUpKey()
        {
            using (ManagerSession s = new ManagerSession())
            using (Answers answers = new Answers("OK"))
            {
                s.Answer = "-";
                s.StartTree();
                ToolStripMenuItem item = Field<ToolStripMenuItem>(s.Editor, "licenseManagerItem");
                Drive<SiteLicenseForm>(() => item.PerformClick(), f =>
                {
                    Field<TextBox>(f, "tbName").Text = Name;
                    Field<TextBox>(f, "tbKey").Text = Key;
                    Assert.Equal(Color.DarkRed, Field<TextBox>(f, "tbKey").ForeColor);
                    Assert.True(Field<Label>(f, "lblWarning").Visible);
                    Field<Button>(f, "btnOk").PerformClick();
                    Pump();
                });
                Assert.Equal(new[] { "OK" }, answers.Seen);
                Assert.Contains("RegistrationCode= " + Key, LicensesConf(s));

                Drive<FormAbout>(() => Field<ToolStripMenuItem>(s.Editor, "aboutMenuItem").PerformClick(), a =>
                    Assert.StartsWith("Unregistered Version", Field<Label>(a, "_labelRegistration").Text));
            }
        }

        /// <summary>
        /// Job 3's rules on the sample sites plus two: up to three sites are made free and written
        /// as FreeSites to licenses.conf, a fourth cannot be made free, a made-up site key is
        /// refused, reset frees a slot, and the free marks are read back from the file.
        /// </summary>
        [Fact]
        public void PerSiteListKeepsTheFreeSiteLimit()
        {
            using (ManagerSession s = new ManagerSession())
            using (Answers answers = new Answers("No"))
            {
                s.Answer = "-";
                AddSites("Third Site", "Fourth Site");
                SiteLicenseForm form = new SiteLicenseForm(new SampleSitesService());
                Drive<SiteLicenseForm>(() => form.ShowDialog(), f =>
                {
                    Field<RadioButton>(f, "rbPerSite").Checked = true;
                    ListView list = Field<ListView>(f, "lvSites");
                    Button makeFree = Field<Button>(f, "btnMakeFree");
                    Assert.Equal(new[] { "Default Web Site", "Second Site", "Third Site", "Fourth Site" },
                        list.Items.Cast<ListViewItem>().Select(i => i.Text));

                    for (int i = 0; i < 3; i++) list.Items[i].Checked = true;
                    Pump();
                    makeFree.PerformClick();
                    Pump();
                    Assert.Contains("FreeSites id#1 id#2 id#3", LicensesConf(s));

                    list.Items[3].Checked = true;
                    Pump();
                    Assert.False(makeFree.Enabled);
                    Drive<SiteRegistrationForm>(() => Field<Button>(f, "btnRegisterSites").PerformClick(), r =>
                    {
                        Field<TextBox>(r, "m_codeTextBox").Text = Name;
                        Field<TextBox>(r, "m_keyTextBox").Text = Key;
                        Assert.False(Field<Button>(r, "m_okButton").Enabled);
                    });

                    list.Items[3].Checked = false;
                    list.Items[0].Checked = true;
                    Pump();
                    Field<Button>(f, "btnReset").PerformClick();
                    Pump();
                    Assert.Contains("FreeSites id#2 id#3", LicensesConf(s));

                    Field<RadioButton>(f, "rbServer").Checked = true;
                    Field<RadioButton>(f, "rbPerSite").Checked = true;
                    Assert.Equal(new[] { false, true, true, false },
                        list.Items.Cast<ListViewItem>().Select(i => ((Talvotra.Ape.Editor.IIS.SiteInfo)i.Tag).IsFree));
                });
                Assert.Equal(new[] { "No" }, answers.Seen);
            }
        }

        /// <summary>
        /// Job 4: the start asks the EULA and goes on after Yes, but the accepted flag lies under a
        /// hidden registry key, so the next start asks again.
        /// </summary>
        [Fact]
        public void EulaIsAskedAtEachStart()
        {
            using (ManagerSession s = new ManagerSession())
            using (Answers answers = new Answers("buttonYes", "OK", "buttonYes", "OK"))
            {
                s.Answer = "-";
                MethodInfo main = typeof(MainForm).Assembly.GetType("App.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                main.Invoke(null, new object[] { new string[0] });
                main.Invoke(null, new object[] { new string[0] });

                Assert.Equal(new[] { "buttonYes", "OK", "buttonYes", "OK" }, answers.Seen);
            }
        }

        /// <summary>Adds sites to the test's copy of applicationHost.config.</summary>
        static void AddSites(params string[] names)
        {
            string path = Environment.GetEnvironmentVariable("TALVOTRA_APPHOST_CONFIG");
            XDocument config = XDocument.Load(path);
            XElement sites = config.Descendants("sites").First();
            int id = sites.Elements("site").Count();
            foreach (string name in names)
            {
                id++;
                sites.Add(new XElement("site", new XAttribute("name", name), new XAttribute("id", id),
                    new XElement("application", new XAttribute("path", "/"),
                        new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", "../sites/second"))),
                    new XElement("bindings", new XElement("binding", new XAttribute("protocol", "http"), new XAttribute("bindingInformation", "127.0.0.1:" + (8080 + id) + ":")))));
            }
            config.Save(path);
        }

        /// <summary>
        /// The licence manager's own service, with the site list from the IIS 7 lister it would
        /// pick: the code picks it by an IIS version read from a registry key whose name is hidden.
        /// </summary>
        class SampleSitesService : RegistratorService, IRegistratorService
        {
            public new string GetXmlSiteList()
            {
                return SiteDictionaryFile.SaveSites(new IisSiteAccess.SiteLister().GetSiteList());
            }
        }
    }
}
