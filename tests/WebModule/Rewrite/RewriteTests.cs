/*
 * Checks the rewrite module's rules, conditions, flags, maps and extra directives end to end: each
 * test writes rules into httpd.conf, a folder's .htaccess or both, adds small pages, starts a
 * fresh WebHost and asserts on redirect locations, status codes, bodies, cookies and the error and
 * rewrite logs. Most rules rewrite to a page.aspx that echoes query parameters, so a body like m=5
 * shows which rule fired and what it captured. Rules in a folder's .htaccess usually match the
 * path relative to that folder, with no leading slash; server-level rules see the full path.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Talvotra.Tests.WebModule.Rewrite
{
    /// <summary>
    /// mod_rewrite (rewrite_module) through the host: rules in httpd.conf and in .htaccess.
    /// </summary>
    public class RewriteTests
    {
        const string Load = "LoadModule rewrite_module modules/mod_rewrite.so\n";
        /// <summary>
        /// Mode prints m=value of the m parameter; Query prints id and a, with an empty value where
        /// one is missing, as in id=9&amp;a=.
        /// </summary>
        const string Mode = "<%@ Page Language=\"C#\" %>m=<%= Request.QueryString[\"m\"] %>";
        const string Query = "<%@ Page Language=\"C#\" %>id=<%= Request.QueryString[\"id\"] %>&a=<%= Request.QueryString[\"a\"] %>";

        [Fact]
        public void RulesRedirectRewriteAndRefuseInHtaccessAndHttpdConf()
        {
            using (WebHost host = new WebHost())
            {
                // Server-level rule on the full path with its leading slash; [R] without a code
                // gives 302.
                host.WriteConf(Load + "RewriteEngine On\nRewriteRule ^/conf/(.*)$ /new/$1 [R,L]\n");
                // QSA appends the request's own query, so /dir/p/7?a=1 becomes page.aspx?id=7&a=1.
                // F gives 403 and G 410, NC lets Home match HOME, an absolute URL target becomes a
                // redirect, and the escape in the hex rule must be unescaped for the target to
                // reach index.html.
                host.Write("dir/.htaccess", "RewriteEngine On\nRewriteRule ^old/(.*)$ /new/$1 [R=301,L]\n"
                    + "RewriteRule ^p/([0-9]+)$ page.aspx?id=$1 [QSA,L]\nRewriteRule ^secret - [F]\nRewriteRule ^gone - [G]\n"
                    + "RewriteRule ^Home$ /index.html [NC]\nRewriteRule ^far$ http://app.example/x [L]\nRewriteRule ^hex$ /\\x{69}ndex.html [L]\n");
                host.Write("dir/page.aspx", Query);
                // With RewriteBase /dir/ the relative target page.aspx resolves to the page in
                // dir/; no a parameter is passed, hence a= empty.
                host.Write("base/.htaccess", "RewriteEngine On\nRewriteBase /dir/\nRewriteRule ^/base/(.*)$ page.aspx?id=$1 [L]\n");
                host.Write("index.html", "home");
                host.Start();

                // Accepts the Location with or without a port.
                Assert.Matches("^http://127\\.0\\.0\\.1(:\\d+)?/new/x$", host.Location("/dir/old/x", HttpStatusCode.MovedPermanently));
                Assert.Matches("^http://127\\.0\\.0\\.1(:\\d+)?/new/y$", host.Location("/conf/y", HttpStatusCode.Found));
                Assert.Equal("id=7&a=1", host.Body("/dir/p/7?a=1"));
                Assert.Equal(HttpStatusCode.Forbidden, host.Status("/dir/secret"));
                Assert.Equal(HttpStatusCode.Gone, host.Status("/dir/gone"));
                Assert.Equal("home", host.Body("/dir/HOME"));
                Assert.Equal("http://app.example/x", host.Header("/dir/far", "Location", r => r.Host = "app"));
                Assert.Equal("home", host.Body("/dir/hex"));
                Assert.Equal("id=9&a=", host.Body("/base/9"));
            }
        }

        [Fact]
        public void ChainSkipNextEnvCookieFlagsAndARefusedRule()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf(Load);
                // The unclosed group on the second directive and RewriteProxy with a flag on the
                // thirteenth, counting RewriteEngine as the first, are the two the error log
                // cites; the other rules still run. [C] ties the chain rule to the one before it,
                // S=1 skips the G rule, [N] reruns the set, E sets an environment variable read by
                // the ENV condition, and CO sets a cookie as name:value:domain:minutes:path, 43200
                // minutes being thirty days.
                host.Write(".htaccess", "RewriteEngine On\nRewriteRule ^(unclosed /x\nRewriteRule ^chain/(.*)$ - [C]\nRewriteRule ^chain/a$ /index.html [L]\n"
                    + "RewriteRule ^skip$ - [S=1]\nRewriteRule ^skip$ - [G]\nRewriteRule ^skip$ /index.html [L]\n"
                    + "RewriteRule ^next/(.*)$ /$1 [N]\n"
                    + "RewriteRule ^env$ - [E=SEEN:yes]\nRewriteCond %{ENV:SEEN} =yes\nRewriteRule ^env$ /index.html [L]\n"
                    + "RewriteRule ^cookie$ /index.html [CO=seen:yes:127.0.0.1:10:/,L]\n"
                    + "RewriteProxy ^bad http://127.0.0.1:1/ [R]\nRewriteRule ^month$ /index.html [CO=kept:yes:127.0.0.1:43200:/,L]\n");
                host.Write("index.html", "home");
                host.Start();

                Assert.Equal("home", host.Body("/chain/a"));
                // The first chain rule matches but chain/a does not, and the no-op rule alone
                // leads to no file, so 404.
                Assert.Equal(HttpStatusCode.NotFound, host.Status("/chain/b"));
                Assert.Equal("home", host.Body("/skip"));
                // [N] removes one next/ prefix per pass, so two passes are needed to reach
                // /index.html.
                Assert.Equal("home", host.Body("/next/next/index.html"));
                Assert.Equal("home", host.Body("/env"));
                Assert.StartsWith("seen=yes", host.Header("/cookie", "Set-Cookie"));
                Assert.StartsWith("kept=yes", host.Header("/month", "Set-Cookie"));
                Assert.Contains(".htaccess(13): rewriteproxy: invalid arguments", host.ErrorLog("rewriteproxy"));
                Assert.Contains(".htaccess(2): rewriterule: Unable to compile regular expression '^(unclosed'", host.ErrorLog("rewriterule"));
            }
        }

        [Fact]
        public void ConditionsTestVariablesHeadersCookiesQueryFilesAndBackReferences()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf(Load);
                // %1 and %2 refer to groups of the last matching condition; in the cookie pattern
                // group 2 holds the value after k=. !-f and !-d hold only when the mapped path is
                // neither a file nor a folder. The year checks are comparisons with > and <, and
                // [OR] lets either address condition pass.
                host.Write(".htaccess", "RewriteEngine On\n"
                    + "RewriteCond %{HTTP_USER_AGENT} CURL [NC]\nRewriteRule ^ua$ /page.aspx?m=ua [L]\n"
                    + "RewriteCond %{HTTP:X-Mode} ^(on|yes)$\nRewriteRule ^hdr$ /page.aspx?m=%1 [L]\n"
                    + "RewriteCond %{HTTP_COOKIE} (^|;\\s*)k=([^;]+)\nRewriteRule ^cookie$ /page.aspx?m=%2 [L]\n"
                    + "RewriteCond %{QUERY_STRING} ^q=(\\d+)$\nRewriteRule ^query$ /page.aspx?m=%1 [L]\n"
                    + "RewriteCond %{REQUEST_FILENAME} !-f\nRewriteCond %{REQUEST_FILENAME} !-d\nRewriteRule ^missing/(.*)$ /page.aspx?m=$1 [L]\n"
                    + "RewriteCond %{REQUEST_FILENAME} -d\nRewriteRule ^folder/$ /page.aspx?m=dir [L]\n"
                    + "RewriteCond %{TIME_YEAR} >2000\nRewriteCond %{TIME_YEAR} <3000\nRewriteRule ^time$ /page.aspx?m=now [L]\n"
                    + "RewriteCond %{REMOTE_ADDR} =10.0.0.1 [OR]\nRewriteCond %{REMOTE_ADDR} =127.0.0.1\nRewriteRule ^or$ /page.aspx?m=or [L]\n");
                host.Write("page.aspx", Mode);
                host.Write("folder/a.txt", "a");
                host.Start();

                Assert.Equal("m=ua", WebHost.Body(host.Get("/ua", r => r.UserAgent = "curl/8")));
                // Without a curl agent the condition fails, and no /ua file exists, so 404.
                Assert.Equal(HttpStatusCode.NotFound, host.Status("/ua"));
                Assert.Equal("m=yes", WebHost.Body(host.Get("/hdr", r => r.Headers["X-Mode"] = "yes")));
                Assert.Equal("m=v1", WebHost.Body(host.Get("/cookie", r => r.Headers["Cookie"] = "a=0; k=v1")));
                Assert.Equal("m=5", host.Body("/query?q=5"));
                Assert.Equal("m=abc", host.Body("/missing/abc"));
                Assert.Equal("m=dir", host.Body("/folder/"));
                Assert.Equal("m=now", host.Body("/time"));
                Assert.Equal("m=or", host.Body("/or"));
            }
        }

        [Fact]
        public void TimeVariablesInApacheFormatAndHttpsOffOverHttp()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf(Load);
                host.Write(".htaccess", "RewriteEngine On\nRewriteCond %{HTTPS} off\n"
                    + "RewriteRule ^t$ /page.aspx?m=%{TIME}-%{TIME_MON}-%{TIME_DAY}-%{TIME_HOUR}-%{TIME_MIN}-%{TIME_SEC}-%{TIME_WDAY} [L]\n");
                host.Write("page.aspx", Mode);
                host.Start();

                // One second of slack, since the reported time is truncated to whole seconds.
                DateTime before = DateTime.Now.AddSeconds(-1);
                string m = host.Body("/t");
                // TIME is 14 digits, yyyyMMddHHmmss, then five two-digit parts and a single
                // weekday digit.
                Match t = Regex.Match(m, "^m=(\\d{14})(-\\d\\d){5}-(\\d)$");
                Assert.True(t.Success, m);
                DateTime time = DateTime.ParseExact(t.Groups[1].Value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                Assert.InRange(time, before, DateTime.Now);
                // TIME_WDAY must agree with DayOfWeek numbering, where Sunday is 0.
                Assert.Equal(((int)time.DayOfWeek).ToString(), t.Groups[3].Value);
            }
        }

        [Fact]
        public void SizeConditionHoldsOnlyForANonEmptyFile()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf(Load);
                // -s holds only for an existing file larger than zero bytes.
                host.Write(".htaccess", "RewriteEngine On\nRewriteCond %{REQUEST_FILENAME} -s\nRewriteRule ^(empty|full)\\.txt$ /page.aspx?m=$1 [L]\n");
                host.Write("page.aspx", Mode);
                host.Write("empty.txt", "");
                host.Write("full.txt", "x");
                host.Start();

                // The empty file fails -s, so it is served unchanged with an empty body.
                Assert.Equal("", host.Body("/empty.txt"));
                Assert.Equal("m=full", host.Body("/full.txt"));
            }
        }

        [Fact]
        public void RedirectToANonAsciiPathEscapesItsUtf8Bytes()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf(Load);
                host.Write(".htaccess", "RewriteEngine On\nRewriteRule ^c/(.*)$ /new/$1 [R]\n");
                host.Write("new/\u00c4\u00e9", "n");
                host.Start();

                // The request carries Ä and é as their escaped UTF-8 bytes (C3 84 and C3 A9); the
                // redirect target must keep that escaping, and following it must find the file
                // written under that name.
                string location = host.Location("/c/%C3%84%C3%A9", HttpStatusCode.Found);
                Assert.EndsWith("/new/%C3%84%C3%A9", location);
                Assert.Equal("n", host.Body(new Uri(location).PathAndQuery));
            }
        }

        [Fact]
        public void MapsOfTextRandomAndInternalKinds()
        {
            using (WebHost host = new WebHost())
            {
                // The txt map has key and value per line, skips # comments and accepts several
                // spaces between fields; the rnd value a|b offers two alternatives, one picked per
                // lookup.
                File.WriteAllText(host.Install + "map.txt", "# fruits\napple fruit\nkale  veg\n");
                File.WriteAllText(host.Install + "rnd.txt", "k a|b\n");
                host.WriteConf(Load + "RewriteMap lc int:tolower\nRewriteMap esc int:escape\nRewriteMap slug int:slug\n"
                    + "RewriteMap fruit txt:" + host.Install + "map.txt\nRewriteMap pick rnd:" + host.Install + "rnd.txt\n");
                // ${fruit:$1|none} falls back to none when the key is missing.
                host.Write(".htaccess", "RewriteEngine On\nRewriteRule ^low/(.*)$ /page.aspx?m=${lc:$1} [L]\n"
                    + "RewriteRule ^txt/(.*)$ /page.aspx?m=${fruit:$1|none} [L]\nRewriteRule ^rnd/(.*)$ /page.aspx?m=${pick:$1} [L]\n"
                    + "RewriteRule ^esc/(.*)$ /page.aspx?m=${esc:$1} [L]\nRewriteRule ^slug/(.*)$ /page.aspx?m=${slug:$1} [L]\n");
                host.Write("page.aspx", Mode);
                host.Start();

                Assert.Equal("m=abc", host.Body("/low/ABC"));
                Assert.Equal("m=fruit", host.Body("/txt/apple"));
                Assert.Equal("m=veg", host.Body("/txt/kale"));
                Assert.Equal("m=none", host.Body("/txt/stone"));
                Assert.Contains(host.Body("/rnd/k"), new[] { "m=a", "m=b" });
                // The page prints query values decoded, so the escaped space reads back as a
                // space.
                Assert.Equal("m=a b", host.Body("/esc/a%20b"));
                // Hello World! becomes hello-world: lower case, space to dash, punctuation
                // dropped.
                Assert.Equal("m=hello-world", host.Body("/slug/Hello%20World!"));
            }
        }

        [Fact]
        public void HeaderServerVariableProxyInheritAndLogExtensions()
        {
            using (Proxy.Backend backend = new Proxy.Backend("b"))
            using (WebHost host = new WebHost())
            {
                host.WriteConf(Load + "RewriteLog rewrite.log\nRewriteLogLevel 2\n");
                // RewriteHeader rewrites X-Test with the pattern, so t becomes v-t;
                // RewriteServerVariable sets APE_SV to sv when it is empty, which the condition
                // then tests; RewriteProxy forwards api/ paths to the backend.
                host.Write(".htaccess", "RewriteEngine On\nRewriteHeader X-Test ^(.*)$ v-$1\nRewriteServerVariable APE_SV ^$ sv\n"
                    + "RewriteCond %{APE_SV} =sv\nRewriteRule ^hdr$ /page.aspx [L]\n"
                    + "RewriteProxy ^api/(.*)$ " + backend.Url + "/$1\nRewriteRule ^parent$ /index.html [L]\n");
                // RewriteOptions inherit adds the parent folder's rules to this folder's own, so
                // /sub/parent matches the root rule.
                host.Write("sub/.htaccess", "RewriteEngine On\nRewriteOptions inherit\nRewriteRule ^own$ /index.html [L]\n");
                host.Write("page.aspx", "<%@ Page Language=\"C#\" %><%= Request.Headers[\"X-Test\"] %>");
                host.Write("index.html", "home");
                host.Start();

                Assert.Equal("v-t", WebHost.Body(host.Get("/hdr", r => r.Headers["X-Test"] = "t")));
                Assert.StartsWith("b /x", host.Body("/api/x"));
                Assert.Equal("home", host.Body("/sub/own"));
                Assert.Equal("home", host.Body("/sub/parent"));
                string log = File.ReadAllText(host.Install + "rewrite.log");
                Assert.Contains("(1) go-ahead with proxy request " + backend.Url + "/x [OK]", log);
                Assert.Contains("(1) Rewrite URL to >> /index.html [REWRITE]", log);
                // RewriteLogLevel 2 records level 1 and 2 entries but keeps level 3 out.
                Assert.DoesNotContain("(3) applying pattern", log);
            }
        }
    }
}
