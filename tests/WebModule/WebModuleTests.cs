/*
 * Drives a WebHost fixture that writes site files, .htaccess and httpd.conf, starts the server,
 * sends HTTP requests and then checks status codes, bodies, headers and the error log. Each test
 * keeps the same order: it writes the files, calls Start and only then sends requests. Files
 * written after Start test reloading. Where the change may take effect only after a delay,
 * WebHost.Poll repeats the request until its predicate holds. Disposing the host at the end of the
 * using block gives each test its own server.
 */
using System;
using System.IO;
using System.Net;
using Xunit;

namespace Talvotra.Tests.WebModule
{
    /// <summary>
    /// The web module (008) in fastcgi-mono-server4 behind nginx: httpd.conf in the install root,
    /// .htaccess in the site's folders.
    /// </summary>
    public class WebModuleTests
    {
        /// <summary>
        /// Files are written with this text and responses are compared to it exactly, so any change
        /// the module makes to a body would fail the assertions.
        /// </summary>
        const string Page = "<html><body>hello</body></html>";

        /// <summary>
        /// The baseline has neither .htaccess nor httpd.conf directives, so a file must be served
        /// as is and a missing file must keep the plain 404.
        /// </summary>
        [Fact]
        public void RequestPassesUnchangedWithoutConfiguration()
        {
            using (WebHost host = new WebHost())
            {
                host.Write("index.html", Page);
                host.Start();

                HttpWebResponse response = host.Get("/index.html");
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal(Page, WebHost.Body(response));
                Assert.Equal(HttpStatusCode.NotFound, host.Status("/nothere.html"));
            }
        }

        [Fact]
        public void ErrorDocumentInHtaccessServesThePageForAMissingFile()
        {
            using (WebHost host = new WebHost())
            {
                // ErrorDocument with a local path serves that file's content, but the response
                // still carries 404, as the status assertion below checks.
                host.Write(".htaccess", "ErrorDocument 404 /missing.html\n");
                host.Write("missing.html", "sorry, missing");
                host.Start();

                HttpWebResponse response = host.Get("/nothere.html");
                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
                Assert.Equal("sorry, missing", WebHost.Body(response));
                // A missing page, a path without extension and a path in a missing folder get it too.
                Assert.Equal("sorry, missing", host.Body("/nothere.aspx"));
                Assert.Equal("sorry, missing", host.Body("/nothere"));
                Assert.Equal("sorry, missing", host.Body("/nodir/x.txt"));
            }
        }

        [Fact]
        public void OptionsMinusIndexesForbidsAFolderWithoutIndexAndAddDefaultCharsetSetsTheCharset()
        {
            using (WebHost host = new WebHost())
            {
                // Options -Indexes in list/.htaccess covers list and its subfolders. list holds
                // only a.txt, so asking for the folder is forbidden. list/sub has an index.html,
                // which is still served because only listings are refused.
                host.Write("list/a.txt", "a");
                host.Write("list/.htaccess", "Options -Indexes\n");
                host.Write("list/sub/index.html", Page);
                host.Write("page.aspx", "<%@ Page Language=\"C#\" %>page");
                // The charset set in the root .htaccess must reach the generated .aspx page, where
                // it is appended to text/html in exactly the form checked below.
                host.Write(".htaccess", "AddDefaultCharset ISO-8859-2\n");
                host.Start();

                Assert.Equal(HttpStatusCode.Forbidden, host.Status("/list/"));
                Assert.Equal(Page, host.Body("/list/sub/"));
                Assert.Equal("text/html; charset=ISO-8859-2", host.Get("/page.aspx").ContentType);
            }
        }

        [Fact]
        public void ForbiddenAndUnknownDirectivesAreLoggedAndTheRequestCompletes()
        {
            using (WebHost host = new WebHost())
            {
                // The Directory section sets AllowOverride None for locked, so the ErrorDocument
                // in locked/.htaccess is rejected, and a missing file there falls back to the root
                // .htaccess value "gone".
                host.WriteConf("<Directory " + host.Site + "/locked>\nAllowOverride None\n</Directory>\n");
                // Each line covers a separate case. An unknown directive is an invalid command,
                // LogLevel is not allowed in .htaccess, and a quoted ErrorDocument becomes the
                // body text itself. The log names the file, the 1-based line number in parentheses
                // and the directive in lower case.
                host.Write(".htaccess", "BogusDirective on\nLogLevel debug\nErrorDocument 404 \"gone\"\n");
                host.Write("locked/.htaccess", "ErrorDocument 404 \"locked\"\n");
                host.Write("index.html", Page);
                host.Start();

                // The rejected directives only produce log entries, so the request still completes
                // with the page.
                Assert.Equal(Page, host.Body("/index.html"));
                Assert.Equal("gone", host.Body("/locked/nothere"));
                string log = host.ErrorLog("errordocument not allowed here");
                Assert.Contains(host.Site + "/.htaccess(1): Invalid command 'bogusdirective'", log);
                Assert.Contains(host.Site + "/.htaccess(2): loglevel not allowed here", log);
                Assert.Contains(host.Site + "/locked/.htaccess(1): errordocument not allowed here", log);
            }
        }

        [Fact]
        public void EditedHtaccessAndHttpdConfTakeEffectWithoutRestart()
        {
            using (WebHost host = new WebHost())
            {
                // A value set in httpd.conf applies wherever no .htaccess overrides it.
                host.WriteConf("ErrorDocument 404 \"from httpd.conf\"\n");
                host.Start();
                Assert.Equal("from httpd.conf", host.Body("/nothere"));

                host.Write(".htaccess", "ErrorDocument 404 \"from .htaccess\"\n");
                // This check has no Poll, so a new .htaccess must already apply on the very next
                // request.
                Assert.Equal("from .htaccess", host.Body("/nothere"));

                // The .htaccess is deleted first so that the value from the edited httpd.conf can
                // show. The edit then needs Poll before it is seen.
                File.Delete(Path.Combine(host.Site, ".htaccess"));
                host.WriteConf("ErrorDocument 404 \"edited\"\n");
                Assert.Equal("edited", WebHost.Poll("", () => host.Body("/nothere"), body => body == "edited"));
            }
        }

        [Fact]
        public void VirtualHostSectionsSelectByApplicationAndSite()
        {
            using (WebHost host = new WebHost())
            {
                // A second application is registered under /second, so that a VirtualHost section
                // can select it by its virtual path.
                host.AddApp("/second", Path.Combine(host.Root, "second"));
                host.WriteConf("ErrorDocument 404 \"server\"\n<VirtualHost /second>\nErrorDocument 404 \"second\"\n</VirtualHost>\n");
                host.Start();

                Assert.Equal("server", host.Body("/nothere"));
                Assert.Equal("second", host.Body("/second/nothere"));

                // The host's site is id 1: its section applies, another site's (by id or name) does not.
                host.WriteConf("ErrorDocument 404 \"server\"\n<VirtualHost id#1>\nErrorDocument 404 \"site 1\"\n</VirtualHost>\n"
                    + "<VirtualHost /second>\nErrorDocument 404 \"second\"\n</VirtualHost>\n<VirtualHost id#2>\nErrorDocument 404 \"site 2\"\n</VirtualHost>\n"
                    + "<VirtualHost othersite>\nErrorDocument 404 \"other\"\n</VirtualHost>\n");
                // Site 1 is the host's own site, so its section wins over the server-wide value.
                // The sections for id#2 and othersite must not apply, and /second keeps its own
                // value.
                Assert.Equal("site 1", WebHost.Poll("server", () => host.Body("/nothere"), body => body != "server"));
                Assert.Equal("second", host.Body("/second/nothere"));
            }
        }

        [Fact]
        public void SectionsMatchTheirPathsAndDeeperHtaccessWins()
        {
            using (WebHost host = new WebHost())
            {
                // Directory paths must match on folder boundaries, so /documents falls outside the
                // docs section. Files matches the file name pattern, and Location matches the URL.
                host.WriteConf("ErrorDocument 404 \"server\"\n<Directory " + host.Site + "/docs>\nErrorDocument 404 \"docs\"\n</Directory>\n"
                    + "<Location /docs/deep>\nErrorDocument 404 \"location\"\n</Location>\n<Files *.pdf>\nErrorDocument 404 \"pdf\"\n</Files>\n");
                host.Write("docs/sub/.htaccess", "ErrorDocument 404 \"sub\"\n");
                host.Write("documents/x.txt", "x");
                host.Start();

                // Expected order: the server value applies outside docs, the Directory value
                // applies in docs, and the .htaccess in docs/sub beats that section. *.pdf gets
                // the Files value, and /docs/deep gets the Location value.
                Assert.Equal("server", host.Body("/nothere"));
                Assert.Equal("server", host.Body("/documents/nothere"));
                Assert.Equal("docs", host.Body("/docs/nothere"));
                Assert.Equal("sub", host.Body("/docs/sub/nothere"));
                Assert.Equal("pdf", host.Body("/docs/a.pdf"));
                Assert.Equal("location", host.Body("/docs/deep/nothere"));
            }
        }

        [Fact]
        public void HttpdConfAndItsIncludesAreReadAndWatchedUnderAnInstallRootWithCapitals()
        {
            using (WebHost host = new WebHost())
            {
                // The install root is moved to a path that has capitals and a hyphen by rewriting
                // applicationHost.config before Start. The later reload checks show that files are
                // still watched there.
                string install = Path.Combine(host.Root, "Upper-Root", "install") + "/";
                string config = Path.Combine(host.Root, "applicationHost.config");
                Directory.CreateDirectory(install);
                File.WriteAllText(config, File.ReadAllText(config).Replace(host.Install, install));
                // ErrorDocument sits inside IfModule, so "loaded" proves that LoadModule ran
                // before the section was evaluated.
                File.WriteAllText(install + "httpd.conf", "LoadModule example_module modules/mod_example.so\n"
                    + "<IfModule example_module>\nErrorDocument 404 \"loaded\"\n</IfModule>\n");
                host.Start();
                Assert.Equal("loaded", host.Body("/nothere"));

                File.WriteAllText(install + "httpd.conf", "ErrorDocument 404 \"edited\"\n");
                Assert.Equal("edited", WebHost.Poll("", () => host.Body("/nothere"), body => body == "edited"));

                // A file pulled in by Include is watched under its own name too.
                Directory.CreateDirectory(install + "conf");
                File.WriteAllText(install + "conf/extra.conf", "ErrorDocument 404 \"one\"\n");
                // The Include path is relative to the install root. The next step edits only
                // extra.conf, which shows that the included file is watched as well as httpd.conf.
                File.WriteAllText(install + "httpd.conf", "Include conf/extra.conf\n");
                Assert.Equal("one", WebHost.Poll("", () => host.Body("/nothere"), body => body == "one"));
                File.WriteAllText(install + "conf/extra.conf", "ErrorDocument 404 \"two\"\n");
                Assert.Equal("two", WebHost.Poll("", () => host.Body("/nothere"), body => body == "two"));

                // And each file that a wildcard Include reads.
                File.WriteAllText(install + "conf/a.conf", "<Location /wc>\nErrorDocument 404 \"three\"\n</Location>\n");
                // With a wildcard, each matching file is read and watched, so the edit to a.conf
                // alone has to reload.
                File.WriteAllText(install + "httpd.conf", "Include conf/*.conf\n");
                Assert.Equal("three", WebHost.Poll("", () => host.Body("/wc/x"), body => body == "three"));
                File.WriteAllText(install + "conf/a.conf", "<Location /wc>\nErrorDocument 404 \"four\"\n</Location>\n");
                Assert.Equal("four", WebHost.Poll("", () => host.Body("/wc/x"), body => body == "four"));
            }
        }

        [Fact]
        public void ModulesAreLoadedByNameAndTheHandlerServesEmbeddedResources()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("ExampleDirective before\nLoadModule example_module modules/mod_example.so\nExampleDirective after\n"
                    + "<IfModule example_module>\nErrorDocument 404 \"loaded\"\n</IfModule>\n");
                host.Start();

                Assert.Equal("loaded", host.Body("/nothere"));
                // The module's handler serves embedded resources under /_ape_embedded_/ with a
                // text/css type and one-hour public caching.
                HttpWebResponse response = host.Get("/_ape_embedded_/ape_debugger_min.css");
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("text/css", response.ContentType);
                Assert.Equal("public, max-age=3600", response.Headers["Cache-Control"]);
                string log = host.ErrorLog("exampledirective");
                Assert.Contains("httpd.conf(1): Invalid command 'exampledirective'", log);
                Assert.DoesNotContain("httpd.conf(3)", log);
            }
        }

        [Fact]
        public void AfterTheTrialOnlyFreeSitesRun()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("ErrorDocument 404 \"ape\"\n");
                host.Start();
                Assert.Equal("ape", host.Body("/nothere"));
                // The host is stopped so that the folders below can be renamed while nothing uses
                // them.
                host.Stop();

                // The first run, as the trial counts it, moved 40 days back.
                string first = ((long)19043982304958230L).ToString("x16") + "-";
                foreach (string key in Directory.GetDirectories(Path.Combine(host.Home, ".mono"), "{" + first + "*", SearchOption.AllDirectories))
                    Directory.Move(key, Path.Combine(Path.GetDirectoryName(key), "{" + first + DateTime.Now.AddDays(-40).Ticks.ToString("x16") + "}"));
                host.Start();
                // After the restart, the module must no longer apply the configured ErrorDocument.
                Assert.NotEqual("ape", host.Body("/nothere"));
                host.Stop();

                // FreeSites as the licence manager writes it: id#N, three sites at the most.
                host.WriteConf("ErrorDocument 404 \"ape\"\nFreeSites id#1\n");
                host.Start();
                Assert.Equal("ape", host.Body("/nothere"));
                // Four ids across two FreeSites lines exceed the three allowed. Site 1 is listed
                // last and stops running, which the test waits for with Poll.
                host.WriteConf("ErrorDocument 404 \"ape\"\nFreeSites id#2 id#3 id#4\nFreeSites id#1\n");
                Assert.NotEqual("ape", WebHost.Poll("ape", () => host.Body("/nothere"), body => body != "ape"));
            }
        }
    }
}
