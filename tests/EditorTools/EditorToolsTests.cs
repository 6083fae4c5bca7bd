/*
 * Drives the editor's tools end to end. Each test starts a ManagerSession on an .htaccess file or
 * on the site tree, then presses a menu item or key by reaching private fields and handlers
 * through reflection. It then checks the dialog that Drive hands back, the file text, or a real
 * outside effect. Those outside effects come from a local HttpListener serving a versions page, a
 * WebHost running the web module on written config, a scan of /proc for the started tester
 * process, and the tester run directly under mono with its console redirected. The update check
 * puts back the environment variable and synchronization context it changes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Talvotra.Ape.Editor;
using Talvotra.Ape.Editor.Controls;
using Talvotra.Ape.Editor.RichEditor;
using Talvotra.Ape.HardKey;
using Talvotra.Tests.Manager;
using static Talvotra.Tests.Licence.LicenceDialog;
using Talvotra.Tests.WebModule;
using Xunit;

namespace Talvotra.Tests.EditorTools
{
    /// <summary>
    /// The editor tools' jobs from the editor's menus and shortcuts, with EditorControl as MainForm creates it.
    /// </summary>
    public class EditorToolsTests
    {
        /// <summary>
        /// Writes the given text as the default site's .htaccess in the session's samples copy,
        /// replacing any earlier file, and returns its path so it can be passed to Start as a file
        /// argument. An empty text still gives a file the editor can open.
        /// </summary>
        static string Htaccess(ManagerSession s, string text)
        {
            string path = Path.Combine(s.Site("default"), ".htaccess");
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Job 4: Help > Check for updates reads the versions page named by TALVOTRA_VERSIONS_URL (a local
        /// page here) and offers the newer build; a page that fails shows the error.
        /// </summary>
        [Fact]
        public void CheckForUpdatesComparesTheBuildOnTheVersionsPage()
        {
            // One past the editor assembly's revision, so the page always offers a build newer
            // than the running one: with a revision of 41 the page says ApeBuild=42 and the dialog
            // must report build 42.
            int build = typeof(EditorControl).Assembly.GetName().Version.Revision + 1;
            HttpListener listener = new HttpListener();
            int port = FreePort();
            // The prefix is the bare root, so any path on this port reaches the listener,
            // including the versions.asp path set below.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // Captured by the server lambda and read on every request, so setting it to 500 later
            // changes the next answer without restarting the listener.
            int status = 200;
            System.Threading.Thread server = new System.Threading.Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext c;
                    // GetContext throws once listener.Close runs in the finally block, which ends
                    // the loop and the thread. IsBackground keeps the thread from holding the
                    // process open if that never happens.
                    try { c = listener.GetContext(); } catch (Exception) { return; }
                    c.Response.StatusCode = status;
                    // The same body is sent whatever the status, so the failing case differs from
                    // the good one only in its status code.
                    byte[] body = System.Text.Encoding.ASCII.GetBytes("Product=Ape\nApeBuild=" + build + "\n");
                    c.Response.OutputStream.Write(body, 0, body.Length);
                    c.Response.Close();
                }
            }) { IsBackground = true };
            server.Start();
            Environment.SetEnvironmentVariable("TALVOTRA_VERSIONS_URL", "http://127.0.0.1:" + port + "/versions.asp");
            // Saved so the finally block can put back the runner's context after the plain one is
            // installed below.
            System.Threading.SynchronizationContext context = System.Threading.SynchronizationContext.Current;
            try
            {
                using (ManagerSession s = new ManagerSession())
                {
                    // Unless a button is labelled or named with a dash, the session's timer
                    // presses nothing, which leaves each dialog open for Drive to read.
                    s.Answer = "-";
                    s.Start(new[] { Htaccess(s, "") });
                    ToolStripMenuItem item = Field<ToolStripMenuItem>(s.Editor, "downloadMenuItem");
                    // A plain context: Mono's WinForms one posts to the first thread that made a control (an earlier
                    // test's), where the check's worker would never be told it is done.
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Threading.SynchronizationContext());
                    // The check runs asynchronously, so Drive waits for the cancel button to read
                    // Done before checking the status text and that the download link is shown.
                    Drive<FormCheckUpdates>(() => item.PerformClick(), f => Field<Button>(f, "_bCancel").Text == "Done", f =>
                    {
                        Assert.Equal("New version available: build " + build, Field<Label>(f, "_lStatus").Text);
                        Assert.True(Field<LinkLabel>(f, "_linkDownload").Visible);
                    });
                    // The second check gets a 500. Its end is detected by the status label turning
                    // red, and the label text must carry the code.
                    status = 500;
                    Drive<FormCheckUpdates>(() => item.PerformClick(), f => Field<Label>(f, "_lStatus").ForeColor == Color.Red, f =>
                        Assert.Contains("500", Field<Label>(f, "_lStatus").Text));
                }
            }
            finally
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(context);
                // Cleared so later tests do not point the update check at the closed listener.
                Environment.SetEnvironmentVariable("TALVOTRA_VERSIONS_URL", null);
                listener.Close();
            }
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
                // The expected line comes from calling RegistrationHelper.CheckFakeTrial here, so
                // the test holds for any remaining days. For example, true with days set to 12
                // expects "12 days of trial left", and false expects "Trial expired".
                string trial = RegistrationHelper.CheckFakeTrial(ref days) ? days + " days of trial left" : "Trial expired";
                // The condition f => true accepts the dialog as soon as it is found, since About
                // has no background work to wait for.
                Drive<FormAbout>(() => Field<ToolStripMenuItem>(s.Editor, "aboutMenuItem").PerformClick(), f => true, f =>
                {
                    // StartsWith leaves room for whatever the label shows after the version.
                    Assert.StartsWith("Talvotra Ape\nVersion " + typeof(EditorControl).Assembly.GetName().Version, Field<Label>(f, "_labelAbout").Text);
                    Assert.Equal("Unregistered Version\n" + trial, Field<Label>(f, "_labelRegistration").Text);
                    Assert.False(Field<Button>(f, "_bUpgrade").Visible);
                });
            }
        }

        /// <summary>
        /// Job 2: View > Password generator opens the generator on the open file; Insert puts the line at
        /// the caret, Ctrl+Enter inserts one and goes on. The web module's auth accepts the crypt and the
        /// plain Basic lines, and refuses a wrong password.
        /// </summary>
        [Fact]
        public void PasswordGeneratorLinesPassTheWebModulesAuth()
        {
            using (WebHost host = new WebHost())
            using (ManagerSession s = new ManagerSession())
            {
                s.Answer = "-";
                s.Start(new[] { Htaccess(s, "") });
                // The text box of the single tab that Start opened; the generator inserts its
                // lines here.
                EditorTextBox box = ((EditorTab)s.Editor.Tabs.SelectedTab).TextBox;
                ToolStripMenuItem item = Field<ToolStripMenuItem>(s.Editor, "licensesItem");
                // Fills the form the same way for each user. Password and confirmation are both
                // "pw" so they agree, and the realm is taken as given (empty in both calls).
                Action<PasswdForm, string, string> type = (f, user, realm) =>
                {
                    Field<TextBox>(f, "_tUsername").Text = user;
                    Field<TextBox>(f, "_tPassword").Text = "pw";
                    Field<TextBox>(f, "_tConfirm").Text = "pw";
                    Field<TextBox>(f, "_tRealm").Text = realm;
                };
                // Form_KeyDown is private, so the Ctrl+Enter shortcut is invoked by reflection
                // with the form as sender. It inserts a line and leaves the form open for the next
                // user.
                Action<PasswdForm> ctrlEnter = f => f.GetType().GetMethod("Form_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(f, new object[] { f, new KeyEventArgs(Keys.Control | Keys.Enter) });
                Drive<PasswdForm>(() => item.PerformClick(), f => true, f =>
                {
                    // Crypt for bob and plain for tom, so the file holds one line of each kind for
                    // the two protected folders below.
                    Field<RadioButton>(f, "_rbCrypt").Checked = true;
                    type(f, "bob", "");
                    ctrlEnter(f);
                    Field<RadioButton>(f, "_rbPlain").Checked = true;
                    type(f, "tom", "");
                    Field<Button>(f, "_buttonInsert").PerformClick();
                });
                // A crypt line carries a 13-character hash after the colon, while the plain line
                // keeps the password as typed. The order proves the Ctrl+Enter line went in before
                // the Insert line, and each line ends with a newline.
                Assert.Matches("^bob:.{13}\ntom:pw\n$", box.Text);

                // Authentication mode None turns off ASP.NET's own authentication in the site, so
                // only the .htaccess rules decide access.
                host.Write("web.config", File.ReadAllText(Path.Combine(host.Site, "web.config")).Replace("<system.web>", "<system.web><authentication mode=\"None\" />"));
                // Loads Basic auth, env for SetEnv, the file-based user store, and the valid-user
                // check that the two .htaccess files rely on.
                host.WriteConf("LoadModule auth_basic_module modules/mod_auth_basic.so\nLoadModule env_module modules/mod_env.so\n"
                    + "LoadModule authn_file_module modules/mod_authn_file.so\nLoadModule authz_user_module modules/mod_authz_user.so\n");
                // The generated lines become the user file that both folders point at.
                host.Write("users", box.Text);
                host.Write("b/index.html", "secret");
                host.Write("b/.htaccess", "AuthType Basic\nAuthName b\nAuthUserFile " + host.Site + "/users\nRequire valid-user\n");
                host.Write("p/index.html", "secret");
                // Only /p sets enable_plaintext_passwords, so tom's plain line is tried there,
                // while bob's crypt line is checked under /b.
                host.Write("p/.htaccess", "SetEnv enable_plaintext_passwords 1\nAuthType Basic\nAuthName p\nAuthUserFile " + host.Site + "/users\nRequire valid-user\n");
                host.Start();
                Func<string, string, string, HttpStatusCode> status = (path, user, password) =>
                {
                    // Each probe sends the user and password as request credentials and keeps only
                    // the response's status code.
                    using (HttpWebResponse r = host.Get(path, q => q.Credentials = new NetworkCredential(user, password)))
                        return r.StatusCode;
                };
                // For each kind of line, the right password must pass and a one-letter change must
                // be refused.
                Assert.Equal(HttpStatusCode.OK, status("/b/index.html", "bob", "pw"));
                Assert.Equal(HttpStatusCode.Unauthorized, status("/b/index.html", "bob", "px"));
                Assert.Equal(HttpStatusCode.OK, status("/p/index.html", "tom", "pw"));
                Assert.Equal(HttpStatusCode.Unauthorized, status("/p/index.html", "tom", "px"));
            }
        }

        /// <summary>
        /// Job 3: F9 on the site's .htaccess (opened from the tree, with the site's binding) turns the developer
        /// module on with a SetEnv mod_developer key, which the web module in its host then accepts, and opens the
        /// debugger tab; back on the file's tab, F9 again closes it and comments the line out, and the key is refused.
        /// </summary>
        [Fact]
        public void F9StartsAndStopsTheDebuggerOnTheSite()
        {
            using (WebHost host = new WebHost())
            using (ManagerSession s = new ManagerSession())
            {
                s.Answer = "-";
                // developer_module is the module that reads the SetEnv mod_developer key F9
                // writes, and env_module makes SetEnv take effect.
                host.WriteConf("LoadModule env_module modules/mod_env.so\nLoadModule developer_module modules/mod_developer.so\n");
                host.Write(".htaccess", "# site\n");
                // A minimal ASP.NET page, so the response body shows whether the debugger
                // bootstrap was injected.
                host.Write("page.aspx", "<%@ Page Language=\"C#\" %><html><head><title>t</title></head><body>b</body></html>");
                host.Start();
                string config = Environment.GetEnvironmentVariable("TALVOTRA_APPHOST_CONFIG");
                // Rewrites the manager's config so Default Web Site points at the host's folder
                // and its binding uses the host's port. The tree then opens the same .htaccess
                // that the host serves.
                File.WriteAllText(config, File.ReadAllText(config).Replace("\"../sites/default\"", "\"" + host.Site + "\"").Replace("127.0.0.1:8080:", "127.0.0.1:" + host.Port + ":"));
                s.StartTree();
                s.Select(s.Node("Default Web Site"));
                EditorTab tab = (EditorTab)s.Editor.Tabs.SelectedTab;
                string htaccess = Path.Combine(host.Site, ".htaccess");

                // Editor_KeyDown is called directly with the tab's text box as sender, as a real
                // key press in it would arrive.
                s.Editor.Editor_KeyDown(tab.TextBox, new KeyEventArgs(Keys.F9));
                // A condition that is never true makes Pump simply run the message loop for 300
                // ms, letting the tab switch and file write finish.
                ManagerSession.Pump(() => false, 300);
                Assert.IsType<DebuggerTab>(s.Editor.Tabs.SelectedTab);
                // Takes the key from an uncommented SetEnv line; Multiline lets ^ and $ match at
                // each line. An empty group means no such line was written.
                string key = System.Text.RegularExpressions.Regex.Match(File.ReadAllText(htaccess), @"^SetEnv mod_developer (secure-key-\d+)$", System.Text.RegularExpressions.RegexOptions.Multiline).Groups[1].Value;
                Assert.NotEqual("", key);
                // While debugging, the compile item shows the AutocompleteMenu resource text;
                // after F9 again it must read Compile.
                Assert.Equal(StringResources.AutocompleteMenu, Field<ToolStripMenuItem>(s.Editor, "compileMenuItem").Text);
                // The query value is the key followed by _s1, and the bootstrap marker in the page
                // shows the module accepted the key.
                Assert.Contains("ape_debugger_bootstrap", host.Body("/page.aspx?ape_debug=" + key + "_s1"));

                // F9 is sent from the file's tab, so that tab is selected again first.
                s.Editor.Tabs.SelectedTab = tab;
                s.Editor.Editor_KeyDown(tab.TextBox, new KeyEventArgs(Keys.F9));
                ManagerSession.Pump(() => false, 300);
                Assert.DoesNotContain(s.Editor.Tabs.TabPages.Cast<TabPage>(), p => p is DebuggerTab);
                // The line must remain with a leading # and the same key rather than be deleted.
                Assert.Contains("#SetEnv mod_developer " + key, File.ReadAllText(htaccess));
                Assert.Equal(StringResources.Compile, Field<ToolStripMenuItem>(s.Editor, "compileMenuItem").Text);
                // The same request as before must now lack the marker, because the commented key
                // is no longer accepted.
                Assert.DoesNotContain("ape_debugger_bootstrap", host.Body("/page.aspx?ape_debug=" + key + "_s1"));
            }
        }

        /// <summary>The rule tester with the web module beside it in the install root, which loads the rewrite module.</summary>
        static string InstallTester(string installDir)
        {
            // Copies every DLL from the test run folder, overwriting any earlier copy, so the
            // tester loads the same assemblies the tests use.
            foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                File.Copy(f, Path.Combine(installDir, Path.GetFileName(f)), true);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringResources.ToolFileName), Path.Combine(installDir, StringResources.ToolFileName), true);
            // A config loading only the rewrite module, since the rules given to the tester need
            // nothing else.
            File.WriteAllText(Path.Combine(installDir, "httpd.conf"), "LoadModule rewrite_module modules/mod_rewrite.so\n");
            // Points the install root at installDir, written with a trailing slash.
            File.WriteAllText(Path.Combine(installDir, "applicationHost.config"),
                "<configuration><system.webServer><TalvotraApe InstallDir=\"" + installDir + "/\" /></system.webServer></configuration>");
            return Path.Combine(installDir, StringResources.ToolFileName);
        }

        /// <summary>Job 1: F4 (View > RewriteRule tester) starts the tester from the install root on the open file.</summary>
        [Fact]
        public void F4StartsTheRuleTesterOnTheOpenFile()
        {
            using (ManagerSession s = new ManagerSession())
            {
                s.Answer = "-";
                // The tester is placed in the session's install folder, the one the registry value
                // points at, so the editor must start it from there.
                string tool = InstallTester(s.InstallDir);
                string file = Htaccess(s, "RewriteEngine On\nRewriteRule ^a$ /b [R,L]\n");
                s.Start(new[] { file });
                s.Editor.Editor_KeyDown(((EditorTab)s.Editor.Tabs.SelectedTab).TextBox, new KeyEventArgs(Keys.F4));
                string started = null;
                // Polls /proc for up to 100 rounds of 100 ms, about ten seconds, since the tester
                // starts as a separate process.
                for (int i = 0; i < 100 && started == null; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    foreach (string proc in Directory.GetDirectories("/proc"))
                    {
                        string cmd;
                        // cmdline separates arguments with NUL bytes, so replacing each with a
                        // space leaves a trailing space after the last argument, which the
                        // EndsWith below expects. A process that exits mid-scan throws and is
                        // skipped.
                        try { cmd = File.ReadAllText(Path.Combine(proc, "cmdline")).Replace('\0', ' '); } catch (Exception) { continue; }
                        if (!cmd.Contains(tool)) continue;
                        started = cmd;
                        // Every matching process is killed so the tester does not outlive the
                        // test; failure to kill is ignored.
                        try { System.Diagnostics.Process.GetProcessById(int.Parse(Path.GetFileName(proc))).Kill(); } catch (Exception) { }
                    }
                }
                Assert.NotNull(started);
                // The command line must end with the tool path followed by the open file as its
                // only argument.
                Assert.EndsWith(tool + " " + file + " ", started);
            }
        }

        /// <summary>
        /// The tester's results for the rules it is given: a redirect with its location, an internal rewrite with
        /// its path and merged query, a refused URL, a multi-segment URL no rule matches, a condition on a multi-segment
        /// REQUEST_URI; and URLs read from the console.
        /// </summary>
        [Fact]
        public void RuleTesterPrintsEachUrlsResult()
        {
            // A unique temp folder with its own empty home, removed in the finally block.
            string dir = Path.Combine(Path.GetTempPath(), "talvotra-tester-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "home"));
            string tool = InstallTester(dir);
            // Four rules: a 301 redirect from old/ to new/, a QSA rewrite of p/<digits> to
            // page.aspx, a forbidden prefix, and a catch-all rewrite guarded by a REQUEST_URI
            // condition.
            File.WriteAllText(Path.Combine(dir, "rules"), "RewriteEngine On\nRewriteRule ^old/(.*)$ /new/$1 [R=301,L]\n"
                + "RewriteRule ^p/([0-9]+)$ page.aspx?id=$1 [QSA,L]\nRewriteRule ^secret - [F]\n"
                + "RewriteCond %{REQUEST_URI} ^/deep/path/here$\nRewriteRule ^ /found.html [L]\n");
            Func<string, string, string> run = (args, input) =>
            {
                // The rules file is passed first and the URLs after it; the quotes keep paths with
                // spaces whole.
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo("mono", "\"" + tool + "\" \"" + Path.Combine(dir, "rules") + "\" " + args)
                    { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true };
                // HOME and the config variable point into the temp folder, so the tool reads the
                // config written here and not the user's.
                psi.EnvironmentVariables["HOME"] = Path.Combine(dir, "home");
                psi.EnvironmentVariables["TALVOTRA_APPHOST_CONFIG"] = Path.Combine(dir, "applicationHost.config");
                using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi))
                {
                    // Input is written and closed before reading, so the tool sees end of input.
                    // With empty input it has only its arguments to work on.
                    p.StandardInput.Write(input);
                    p.StandardInput.Close();
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit(60000);
                    return output;
                }
            };
            try
            {
                Assert.Equal("/old/x -> 301 http://localhost/new/x\n/p/7?a=1 -> 200 /page.aspx?id=7&a=1\n/secret -> 403 \n/docs/guide/intro.html -> 200 /docs/guide/intro.html\n"
                    + "/deep/path/here -> 200 /found.html\n", run("/old/x /p/7?a=1 /secret /docs/guide/intro.html /deep/path/here", ""));
                // With no URL arguments the tool reads URLs from standard input. The trailing
                // blank line prints nothing, and /p/8 without a query gets no appended ampersand.
                Assert.Equal("/p/8 -> 200 /page.aspx?id=8\n", run("", "/p/8\n\n"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Binding port 0 on loopback makes the system pick a free port. The port is read back and
        /// the listener stopped so the HttpListener can take it.
        /// </summary>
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
