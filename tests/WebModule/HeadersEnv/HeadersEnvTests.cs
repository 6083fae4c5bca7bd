/*
 * Checks the header, env and setenvif directives by loading the three modules, writing directives
 * into .htaccess or a Directory block, and reading the headers of responses. Variables are made
 * visible through Header values built from %{NAME}e, where an unset variable prints as nothing
 * between the pipes. Request-header changes are made visible through Page, which prints the two
 * request headers it receives.
 */
using System.Net;
using Xunit;

namespace Talvotra.Tests.WebModule.HeadersEnv
{
    /// <summary>
    /// mod_headers, mod_env and mod_setenvif through the host.
    /// </summary>
    public class HeadersEnvTests
    {
        /// <summary>
        /// Reads the X-Vars header for a request sent with the given User-Agent, which is the input
        /// the BrowserMatch and SetEnvIf rules test.
        /// </summary>
        static string Vars(WebHost host, string path, string agent)
        {
            return host.Header(path, "X-Vars", r => r.UserAgent = agent);
        }

        const string Modules = "LoadModule headers_module modules/mod_headers.so\nLoadModule env_module modules/mod_env.so\nLoadModule setenvif_module modules/mod_setenvif.so\n";
        const string Plain = "<%@ Page Language=\"C#\" %>p";
        /// <summary>
        /// A 404 page lets a test tell Header always apart from headers sent only on success.
        /// </summary>
        const string Gone = "<%@ Page Language=\"C#\" %><% Response.StatusCode = 404; %>gone";
        const string Page = "<%@ Page Language=\"C#\" %><% Response.AppendHeader(\"X-Page\", \"abc\"); Response.AppendHeader(\"X-Gone\", \"1\"); %>from=<%= Request.Headers[\"X-From\"] %>;drop=<%= Request.Headers[\"X-Drop\"] %>";

        /// <summary>
        /// Each .htaccess line is one header action. The seventeenth, Header set X-Broken, lacks a
        /// value and is logged with that line number, while the other lines still apply.
        /// </summary>
        [Fact]
        public void HeaderActionsChangeResponseAndRequestHeaders()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf(Modules);
                host.Write("page.aspx", Page);
                host.Write("gone.aspx", Gone);
                host.Write(".htaccess", string.Join("\n",
                    "SetEnv MODE test",
                    "Header set X-Foo bar",
                    "Header append X-Foo baz",
                    "Header merge X-Foo bar",
                    "Header add X-Multi one",
                    "Header add X-Multi two",
                    "Header unset X-Gone",
                    "Header edit X-Page ^a z",
                    "Header echo ^X-Echo",
                    "Header set X-Mode \"mode %{MODE}e\" env=MODE",
                    "Header set X-NoMode yes env=!MODE",
                    "Header set X-Time \"%D %t\"",
                    "Header always set X-Always yes",
                    "Header set X-Success yes",
                    "RequestHeader set X-From ape",
                    "RequestHeader unset X-Drop",
                    "Header set X-Broken", ""));
                host.Start();

                HttpWebResponse response = host.Get("/page.aspx", r => { r.Headers["X-Echo-Me"] = "echoed"; r.Headers["X-Drop"] = "x"; });
                Assert.Equal("from=ape;drop=", WebHost.Body(response));
                // set gives bar, append adds baz, and merge skips bar because the header already
                // holds it.
                Assert.Equal("bar, baz", response.Headers["X-Foo"]);
                // The two add actions send two X-Multi headers, which the response collection
                // reads back joined by a comma.
                Assert.Equal("one,two", response.Headers["X-Multi"]);
                Assert.Null(response.Headers["X-Gone"]);
                // edit replaces the leading a of abc, giving zbc.
                Assert.Equal("zbc", response.Headers["X-Page"]);
                Assert.Equal("echoed", response.Headers["X-Echo-Me"]);
                // SetEnv sets MODE, so the env=MODE header is sent with its value expanded, and
                // the env=!MODE header is not sent.
                Assert.Equal("mode test", response.Headers["X-Mode"]);
                Assert.Null(response.Headers["X-NoMode"]);
                Assert.Matches("^D=[0-9]+ t=[0-9]+$", response.Headers["X-Time"]);
                Assert.Contains(host.Site + "/.htaccess(17): header: Not enough arguments", host.ErrorLog("Not enough arguments"));

                HttpWebResponse missing = host.Get("/gone.aspx");
                Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
                // On the 404, only the header set with always is sent.
                Assert.Equal("yes", missing.Headers["X-Always"]);
                Assert.Null(missing.Headers["X-Success"]);
            }
        }

        /// <summary>
        /// edit changes only the first match, so a1,a2,a3 becomes b1,a2,a3. SetEnv with no value
        /// and SetEnv with "" both expand to an empty string, giving [|].
        /// </summary>
        [Fact]
        public void HeaderEditReplacesTheFirstMatchAndSetEnvWithoutValueIsEmpty()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf(Modules);
                host.Write("t.aspx", "<%@ Page Language=\"C#\" %><% Response.AppendHeader(\"X-T\", \"a1,a2,a3\"); %>t");
                host.Write(".htaccess", "Header edit X-T a(\\d) b$1\nSetEnv EMPTYVAR\nSetEnv EMPTY2 \"\"\nHeader set X-Empty \"[%{EMPTYVAR}e|%{EMPTY2}e]\"\n");
                host.Start();

                using (HttpWebResponse response = host.Get("/t.aspx"))
                {
                    Assert.Equal("b1,a2,a3", response.Headers["X-T"]);
                    Assert.Equal("[|]", response.Headers["X-Empty"]);
                }
            }
        }

        /// <summary>
        /// The root's Header set also applies in sub. There, sub unsets APP_MODE and HOME and
        /// replaces OTHER, so the same header reads |sub|.
        /// </summary>
        [Fact]
        public void SetEnvPassEnvAndUnsetEnvGiveTheVariablesOfEachFolder()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf(Modules);
                host.Write("a.aspx", Plain);
                host.Write("sub/a.aspx", Plain);
                host.Write(".htaccess", "SetEnv APP_MODE test\nSetEnv OTHER \"two words\"\nPassEnv HOME\nHeader set X-Vars \"%{APP_MODE}e|%{OTHER}e|%{HOME}e\"\n");
                host.Write("sub/.htaccess", "UnsetEnv APP_MODE HOME\nSetEnv OTHER sub\n");
                host.Start();

                // The quoted value keeps its space, and PassEnv HOME passes through the host's
                // Home value.
                Assert.Equal("test|two words|" + host.Home, Vars(host, "/a.aspx", "x"));
                Assert.Equal("|sub|", Vars(host, "/sub/a.aspx", "x"));
            }
        }

        /// <summary>
        /// The rules sit in a Directory block of the main configuration. .htaccess sets GONE and
        /// emits the variables with always, so the 404 page still carries them.
        /// </summary>
        [Fact]
        public void SetEnvIfAndBrowserMatchSetVariablesFromTheRequest()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf(Modules + "<Directory " + host.Site + ">\n" + string.Join("\n",
                    "BrowserMatchNoCase CURL IS_CURL",
                    "BrowserMatch ^curl CASE=yes !GONE",
                    "SetEnvIf Request_URI \"/(\\w+)\\.aspx$\" PAGE=$1",
                    "SetEnvIfNoCase User-Agent ^TEST NC=%{GONE}e",
                    "SetEnvIf request_uri .- /sub and ( user-agent ~ bot or status_code = 404 ) BOT=1",
                    "SetEnvIf User-Agent",
                    "SetEnvIf Remote_Addr (.+) ADDR=$1", "SetEnvIf Remote_Host (.+) HOST=$1", "SetEnvIf Request_Method (.+) METHOD=$1", "</Directory>", ""));
                host.Write(".htaccess", "SetEnv GONE here\nHeader always set X-Vars \"%{IS_CURL}e|%{CASE}e|%{GONE}e|%{PAGE}e|%{NC}e|%{BOT}e\"\n"
                    + "Header always set X-Request \"%{ADDR}e|%{HOST}e|%{METHOD}e\"\n");
                host.Write("page.aspx", Plain);
                host.Write("sub/page.aspx", Plain);
                host.Write("sub/gone.aspx", Gone);
                host.Start();

                // curl/8 matches both the case-insensitive rule and the case-sensitive ^curl rule.
                // The case-sensitive rule sets CASE, and its !GONE removes the GONE that .htaccess
                // set.
                Assert.Equal("1|yes||page||", Vars(host, "/page.aspx", "curl/8"));
                // Curl matches only the case-insensitive rule, so CASE stays unset and GONE keeps
                // the value here.
                Assert.Equal("1||here|page||", Vars(host, "/page.aspx", "Curl"));
                // test matches ^TEST without regard to case, so NC takes the current value of
                // GONE.
                Assert.Equal("||here|page|here|", Vars(host, "/page.aspx", "test"));
                // The URI contains /sub and the status is 404, so BOT is set. PAGE takes gone from
                // the file name.
                Assert.Equal("||here|gone||1", Vars(host, "/sub/gone.aspx", "x"));
                // Here the user agent contains bot, which satisfies the other branch of the
                // condition.
                Assert.Equal("||here|page||1", Vars(host, "/sub/page.aspx", "a bot"));
                // SetEnvIf User-Agent has no pattern and is reported with this message.
                Assert.Contains("setenvif: Not enough arguments", host.ErrorLog("setenvif: Not enough arguments"));
                Assert.Equal("127.0.0.1|localhost|GET", host.Header("/page.aspx", "X-Request"));
            }
        }
    }
}
