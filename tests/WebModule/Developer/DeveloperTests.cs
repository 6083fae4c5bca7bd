/*
 * Checks the developer features through the running host. The tests cover embedded static
 * resources with their content types and caching header, the server-info page built from the
 * loaded modules and directives, debug sessions that inject a script and report request snapshots
 * as JSON, and the status pages produced for core errors. Each test starts its own host and checks
 * status, content type and body fragments.
 */
using System.Net;
using Xunit;

namespace Talvotra.Tests.WebModule.Developer
{
    /// <summary>
    /// The developer module, the embedded resources and server-info through the host.
    /// </summary>
    public class DeveloperTests
    {
        /// <summary>
        /// Resources under /_ape_embedded_/ are served with their MIME types and one hour of public
        /// caching. Unknown names give 404.
        /// </summary>
        [Fact]
        public void EmbeddedResourcesAreServedWithTheirTypesAndCacheHeaders()
        {
            using (WebHost host = new WebHost())
            {
                host.Start();

                HttpWebResponse response = host.Get("/_ape_embedded_/ape_debugger.min.css");
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.StartsWith("text/css", response.ContentType);
                Assert.Equal("public, max-age=3600", response.Headers["Cache-Control"]);
                Assert.Contains("#ape-debugger", WebHost.Body(response));

                response = host.Get("/_ape_embedded_/ape_debugger_bootstrap.min.js");
                Assert.StartsWith("application/x-javascript", response.ContentType);
                Assert.Contains("ape_debugger_ui.min.js", WebHost.Body(response));
                Assert.StartsWith("text/html", host.Get("/_ape_embedded_/ape_debugger.html").ContentType);

                response = host.Get("/_ape_embedded_/nothing.js");
                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            }
        }

        [Fact]
        public void ServerInfoListsTheLoadedModulesTheirDirectivesAndThePipeline()
        {
            using (WebHost host = new WebHost())
            {
                // AddModuleInfo attaches free text to the gzip module, and the Location maps
                // /server-info to the info handler.
                host.WriteConf("LoadModule gzip_module modules/mod_gzip.so\nLoadModule info_module modules/mod_info.so\nAddModuleInfo mod_gzip.c \"Compresses <text>\"\n"
                    + "<Location /server-info>\nSetHandler server-info\n</Location>\n");
                host.Write(".htaccess", "mod_gzip_on Yes\n");
                host.Start();

                HttpWebResponse response = host.Get("/server-info");
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.StartsWith("text/html", response.ContentType);
                string page = WebHost.Body(response);
                // The module table lists each loaded module together with its source file.
                Assert.Contains("<td class=\"key\" id=\"gzip_module_key\">gzip_module</td><td class=\"value\" id=\"gzip_module_value\">modules/mod_gzip.c</td>", page);
                Assert.Contains("<strong>mod_gzip_on</strong>", page);
                // Directive names are shown in lower case.
                Assert.Contains("<strong>sethandler</strong>", page);
                Assert.Contains("id=\"pipe_", page);
                Assert.Contains("<li>gzip_module</li>", page);
                // SetHandler from the Location block is listed under modules/mod_ape.c.
                Assert.Contains("# modules/mod_ape.c\nSetHandler ", page);
                // The AddModuleInfo text is HTML-escaped in the page.
                Assert.Contains("<h4>gzip_module</h4><pre><code class=\"no-highlight\">Compresses &lt;text&gt;</code></pre>", page);
            }
        }

        /// <summary>
        /// The debug key comes from SetEnv mod_developer. A request with ape_debug set to key plus
        /// "_s1" opens a session, and a wrong key changes nothing.
        /// </summary>
        [Fact]
        public void DebugSessionWithTheConfiguredKeyGetsTheScriptAndItsSnapshotsAsJson()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule env_module modules/mod_env.so\nLoadModule developer_module modules/mod_developer.so\n");
                host.Write(".htaccess", "SetEnv mod_developer secure-key-123\n");
                host.Write("page.aspx", "<%@ Page Language=\"C#\" %><html><HEAD><title>t</title></HEAD><body>b</body></html>");
                host.Start();

                HttpWebResponse response = host.Get("/page.aspx?ape_debug=secure-key-123_s1");
                Assert.Contains("mod_developer=secure-key-123_s1", response.Headers["Set-Cookie"]);
                // In the debug answer, the bootstrap script is inserted before a lower-case
                // </head> that replaces the page's </HEAD>. Removing the opening <HEAD> lets the
                // test compare the rest.
                Assert.Equal("<html><title>t</title>\r\n<script src=\"/_ape_embedded_/ape_debugger_bootstrap.min.js\" type=\"text/javascript\"></script>\r\n</head><body>b</body></html>",
                    WebHost.Body(response).Replace("<HEAD>", ""));
                // With a key that does not match, the page comes back unchanged.
                Assert.Equal("<html><HEAD><title>t</title></HEAD><body>b</body></html>", host.Body("/page.aspx?ape_debug=secure-key-999_s1"));

                // The session cookie alone is enough to fetch the snapshots.
                response = host.Get("/getDeveloperInfo", r => { r.CookieContainer = new CookieContainer(); r.CookieContainer.Add(new Cookie("mod_developer", "secure-key-123_s1", "/", "127.0.0.1")); });
                Assert.StartsWith("application/json", response.ContentType);
                Newtonsoft.Json.Linq.JArray snapshots = Newtonsoft.Json.Linq.JArray.Parse(WebHost.Body(response));
                // One snapshot, recorded for the debugged page request.
                Assert.Single(snapshots);
                Assert.Equal("/page.aspx?ape_debug=secure-key-123_s1", (string)snapshots[0]["General"]["Url"]);
                Assert.Equal("200", (string)snapshots[0]["General"]["Status"]);
                // After the snapshot has been returned, the test expects an empty array when the
                // same session is asked by query parameter.
                Assert.Equal("[]", WebHost.Body(host.Get("/getDeveloperInfo?ape_debug=secure-key-123_s1")).Trim());
                // An unknown key returns 404 for the info endpoint.
                Assert.Equal(HttpStatusCode.NotFound, host.Status("/getDeveloperInfo?ape_debug=secure-key-999_s1"));
            }
        }

        /// <summary>
        /// Errors raised by the core itself are shown through the custom status page.
        /// </summary>
        [Fact]
        public void ErrorsTheCoreProducesUseTheCustomStatusPage()
        {
            using (WebHost host = new WebHost())
            {
                // Turning off directory listings makes a folder request return 403.
                host.Write("list/.htaccess", "Options -Indexes\n");
                host.Write("list/a.txt", "a");
                host.Start();

                HttpWebResponse response = host.Get("/list/");
                Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
                string page = WebHost.Body(response);
                Assert.Contains("<title>403 Forbidden</title>", page);
                // The 403 page names the full requested URL, including the host's port.
                Assert.Contains("<h1>Forbidden</h1><p>You don't have permission to access http://127.0.0.1:" + host.Port + "/list/", page);
                Assert.Contains("h1{color:#a00}", page);

                page = WebHost.Body(host.Get("/_ape_embedded_/nothing.js"));
                // The 404 page for a missing embedded resource shows the name as nothing_js.
                Assert.Contains("<h1>Not Found</h1><p>The requested URL nothing_js was not found on this server.</p>\n<p>Check the address", page);
            }
        }
    }
}
