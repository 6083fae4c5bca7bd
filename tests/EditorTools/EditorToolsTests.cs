using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Talvotra.Ape.Editor;
using Talvotra.Ape.Editor.Controls;
using Talvotra.Ape.Editor.RichEditor;
using Talvotra.Ape.HardKey;
using Talvotra.Tests.Manager;
using Talvotra.Tests.WebModule;
using Xunit;

namespace Talvotra.Tests.EditorTools
{
    /// <summary>
    /// Issue 19's jobs from the editor's menus and shortcuts, with EditorControl as MainForm creates it.
    /// </summary>
    public class EditorToolsTests
    {
        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Calls open (which shows TForm modally); once ready holds, runs steps and closes the form.</summary>
        static void Dialog<TForm>(Action open, Func<TForm, bool> ready, Action<TForm> steps) where TForm : Form
        {
            Exception failure = null;
            DateTime end = DateTime.Now.AddSeconds(30);
            bool ran = false;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    TForm form = f as TForm;
                    if (form == null || !form.Visible || !ready(form) && DateTime.Now < end) continue;
                    timer.Stop();
                    ran = true;
                    try { steps(form); }
                    catch (Exception ex) { failure = ex; }
                    if (form.Visible) form.Close();
                    return;
                }
            };
            timer.Start();
            open();
            timer.Dispose();
            if (failure != null) throw new Exception("Dialog steps failed", failure);
            Assert.True(ran, typeof(TForm).Name + " was not shown");
        }

        static string Htaccess(ManagerSession s, string text)
        {
            string path = Path.Combine(s.Site("default"), ".htaccess");
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Job 5: Help > About shows the edition and version, and the registration or trial days as the
        /// licence code reports them (a fresh install: no free-installation flag, no valid key).
        /// </summary>
        [Fact]
        public void AboutShowsEditionAndTrialAsTheLicenceCodeReports()
        {
            using (ManagerSession s = new ManagerSession())
            {
                s.Answer = "-";
                s.Start(new[] { Htaccess(s, "") });
                int days = 0;
                string trial = RegistrationHelper.CheckFakeTrial(ref days) ? days + " days of trial left" : "Trial expired";
                Dialog<FormAbout>(() => Field<ToolStripMenuItem>(s.Editor, "aboutMenuItem").PerformClick(), f => true, f =>
                {
                    Assert.StartsWith("Talvotra Ape\nVersion " + typeof(EditorControl).Assembly.GetName().Version, Field<Label>(f, "_labelAbout").Text);
                    Assert.Equal("Unregistered Version\n" + trial, Field<Label>(f, "_labelRegistration").Text);
                    Assert.False(Field<Button>(f, "_bUpgrade").Visible);
                });
            }
        }

        static int FreePort()
        {
            System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
