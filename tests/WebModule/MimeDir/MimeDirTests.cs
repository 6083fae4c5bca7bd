/*
 * Checks content metadata, index files, send-as-is, X-Sendfile, spelling correction and cookie
 * tracking. Each test writes files and per-folder .htaccess into a WebHost, starts it, and reads
 * statuses, Location and headers. Subfolder .htaccess files inherit the root's settings and then
 * add or remove their own, so most tests compare a root path against a subfolder path.
 */
using System.Net;
using Xunit;

namespace Talvotra.Tests.WebModule.MimeDir
{
    /// <summary>
    /// mime, dir, send-as-is, X-Sendfile, speling and usertrack through the host.
    /// </summary>
    public class MimeDirTests
    {
        /// <summary>
        /// A minimal page with the body p, whose type comes from the folder's settings.
        /// </summary>
        const string Plain = "<%@ Page Language=\"C#\" %>p";

        /// <summary>
        /// Every extension of a name contributes: page.fr.aspx takes its type from .aspx and its
        /// language from .fr, while a.log takes its charset and encoding from .log. sub removes the
        /// .aspx type, the .log charset and the .fr language, but keeps the encoding.
        /// </summary>
        [Fact]
        public void ExtensionsGiveTypeCharsetEncodingAndLanguageAndRemoveTakesThemBack()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule mime_module modules/mod_mime.so\nLoadModule deflate_module modules/mod_deflate.so\n");
                host.Write(".htaccess", "AddType text/plain .aspx\nAddCharset utf-8 .log\nAddEncoding x-gzip .gz .log\nAddLanguage fr .fr\nDefaultLanguage en\n");
                host.Write("sub/.htaccess", "RemoveType .aspx\nRemoveCharset .log\nRemoveLanguage .fr\nAddOutputFilter DEFLATE .aspx\n");
                host.Write("a.log", "log");
                host.Write("page.fr.aspx", Plain);
                host.Write("sub/a.log", "log");
                host.Write("sub/page.fr.aspx", Plain);
                host.Start();

                // Header with a null name is compared against the Content-Type value.
                Assert.Equal("text/plain; charset=utf-8", host.Header("/a.log", null));
                Assert.Equal("x-gzip", host.Header("/a.log", "Content-Encoding"));
                // a.log has no language extension, so DefaultLanguage en applies.
                Assert.Equal("en", host.Header("/a.log", "Content-Language"));
                Assert.Equal("text/plain", host.Header("/page.fr.aspx", null));
                Assert.Equal("fr", host.Header("/page.fr.aspx", "Content-Language"));
                Assert.Equal("text/plain", host.Header("/sub/a.log", null));
                Assert.Equal("x-gzip", host.Header("/sub/a.log", "Content-Encoding"));
                // With the .aspx type removed, the page falls back to text/html. With .fr removed,
                // the language is the default, en.
                Assert.Equal("text/html", host.Header("/sub/page.fr.aspx", null));
                Assert.Equal("en", host.Header("/sub/page.fr.aspx", "Content-Language"));
                // Only sub adds DEFLATE for .aspx, so only its page is gzip-encoded for a client
                // that accepts gzip.
                foreach (string path in new[] { "/page.fr.aspx", "/sub/page.fr.aspx" })
                    Assert.Equal(path.StartsWith("/sub") ? "gzip" : null, host.Header(path, "Content-Encoding", r => r.Headers["Accept-Encoding"] = "gzip"));
            }
        }

        /// <summary>
        /// docs inherits the root's list. other lists start.html first, but only main.html exists.
        /// both has both files and serves the first one listed.
        /// </summary>
        [Fact]
        public void DirectoryIndexServesTheFirstIndexFileThatExists()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule dir_module modules/mod_dir.so\n");
                host.Write(".htaccess", "DirectoryIndex home.html\n");
                host.Write("docs/home.html", "home");
                host.Write("other/.htaccess", "DirectoryIndex start.html main.html\n");
                host.Write("other/main.html", "main");
                host.Write("both/.htaccess", "DirectoryIndex start.html first.html\n");
                host.Write("both/start.html", "start");
                host.Write("both/first.html", "first");
                host.Start();

                Assert.Equal("home", host.Body("/docs/"));
                Assert.Equal("main", host.Body("/other/"));
                Assert.Equal("start", host.Body("/both/"));
            }
        }

        /// <summary>
        /// The file's header block ends at the first blank line. The Status line sets the response
        /// code, and the other lines become headers.
        /// </summary>
        [Fact]
        public void SendAsIsSendsTheFilesOwnStatusAndHeaders()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule mime_module modules/mod_mime.so\n");
                host.Write(".htaccess", "AddHandler send-as-is .asis\n");
                host.Write("moved.asis", "Status: 302 Found\nLocation: /new\nX-Asis: yes\n\nbye\nthere\n");
                host.Write("lines.asis", "Status: 200 OK\nContent-Type: text/plain\n\nline1\n\nline3\n");
                host.Start();

                using (HttpWebResponse response = host.Get("/moved.asis"))
                {
                    Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                    Assert.Equal("/new", response.Headers["Location"]);
                    Assert.Equal("yes", response.Headers["X-Asis"]);
                    // Body lines that end in \n are sent ending in \r\n.
                    Assert.Equal("bye\r\nthere\r\n", WebHost.Body(response));
                }
                // A blank line inside the body is kept, because only the first blank line ends the
                // headers.
                Assert.Equal("line1\r\n\r\nline3\r\n", host.Body("/lines.asis"));
            }
        }

        /// <summary>
        /// X-Sendfile names a file relative to the page's folder, so here.txt under in is sent and
        /// the header is removed. Paths above the folder need XSendFileAllowAbove, and XSendFile
        /// Off leaves the page's own body in place.
        /// </summary>
        [Fact]
        public void XSendFileReplacesTheBodyByTheNamedFile()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule xsendfile_module modules/mod_xsendfile.so\n");
                host.Write(".htaccess", "XSendFile On\n");
                host.Write("in/send.aspx", "<%@ Page Language=\"C#\" %><% Response.AppendHeader(\"X-Sendfile\", Request.QueryString[\"f\"]); %>page");
                host.Write("in/here.txt", "here");
                host.Write("above.txt", "above");
                host.Write("up/.htaccess", "XSendFileAllowAbove On\n");
                host.Write("up/send.aspx", "<%@ Page Language=\"C#\" %><% Response.AppendHeader(\"X-Sendfile\", \"../above.txt\"); %>page");
                host.Write("off/.htaccess", "XSendFile Off\n");
                host.Write("off/send.aspx", "<%@ Page Language=\"C#\" %><% Response.AppendHeader(\"X-Sendfile\", \"here.txt\"); %>page");
                host.Start();

                using (HttpWebResponse response = host.Get("/in/send.aspx?f=here.txt"))
                {
                    Assert.Null(response.Headers["X-Sendfile"]);
                    Assert.Equal("here", WebHost.Body(response));
                }
                // ../above.txt leaves the folder without AllowAbove, so it is refused with 403. A
                // missing file gives 404.
                Assert.Equal(HttpStatusCode.Forbidden, host.Status("/in/send.aspx?f=../above.txt"));
                Assert.Equal(HttpStatusCode.NotFound, host.Status("/in/send.aspx?f=none.txt"));
                Assert.Equal("above", host.Body("/up/send.aspx"));
                Assert.Equal("page", host.Body("/off/send.aspx"));
            }
        }

        /// <summary>
        /// Each file holds its own name as content. The pairs cover a case error with the query
        /// kept, a missing letter, a case-only correction, and a different extension under
        /// CheckBaseName.
        /// </summary>
        [Fact]
        public void CheckSpellingRedirectsToTheNearFileOrListsTheChoices()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule speling_module modules/mod_speling.so\n");
                host.Write(".htaccess", "CheckSpelling On\n");
                foreach (string name in new[] { "Index.html", "data.txt", "cat.txt", "car.txt", "case/data.txt", "base/report.pdf" }) host.Write(name, name);
                host.Write("case/.htaccess", "CheckCaseOnly On\n");
                host.Write("base/.htaccess", "CheckBaseName On\n");
                host.Start();

                foreach (string[] pair in new[] { new[] { "/index.HTML?a=1", "/Index.html?a=1" }, new[] { "/dta.txt", "/data.txt" }, new[] { "/case/DATA.txt", "/case/data.txt" }, new[] { "/base/report.doc", "/base/report.pdf" } })
                    Assert.EndsWith(pair[1], host.Location(pair[0], HttpStatusCode.MovedPermanently));
                // cap.txt is one changed letter away from both cat.txt and car.txt, so the answer
                // is a 300 list instead of a redirect.
                using (HttpWebResponse response = host.Get("/cap.txt"))
                {
                    Assert.Equal(HttpStatusCode.MultipleChoices, response.StatusCode);
                    string body = WebHost.Body(response);
                    Assert.Contains("<li><a href=\"/cat.txt\">/cat.txt</a> (mistyped character)", body);
                    Assert.Contains("<li><a href=\"/car.txt\">/car.txt</a> (mistyped character)", body);
                }
                // CheckCaseOnly corrects case alone, so a missing letter is not fixed in that
                // folder.
                Assert.Equal(HttpStatusCode.NotFound, host.Status("/case/dta.txt"));
            }
        }

        /// <summary>
        /// CookieExpires "2 weeks 1 day" is 14 + 1 = 15 days, which matches AddDays(15) in the
        /// expected expires date. v2 switches to the rfc2965 style with max-age 60, and keeps the
        /// root's name and domain.
        /// </summary>
        [Fact]
        public void CookieTrackingSetsTheCookieOnceInTheConfiguredStyle()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule usertrack_module modules/mod_usertrack.so\n");
                host.Write(".htaccess", "CookieTracking On\nCookieName VISIT\nCookieExpires \"2 weeks 1 day\"\nCookieDomain .example.com\n");
                host.Write("page.aspx", Plain);
                host.Write("v2/.htaccess", "CookieStyle rfc2965\nCookieExpires 60\n");
                host.Write("v2/page.aspx", Plain);
                host.Write("bad/.htaccess", "CookieDomain .com\n");
                host.Write("bad/page.aspx", Plain);
                host.Start();

                // Cookie values start with the client address, followed by a number.
                Assert.Matches(@"VISIT=127\.0\.0\.1\.[0-9]+; path=/; expires=" + System.DateTime.UtcNow.AddDays(15).ToString("ddd, dd-MMM-yy", System.Globalization.CultureInfo.InvariantCulture) + " [0-9:]+ GMT; domain=.example.com", host.Header("/page.aspx", "Set-Cookie"));
                // A request that already carries VISIT gets no new cookie. The ?? "" covers the
                // case where no Set-Cookie header comes back.
                Assert.DoesNotContain("VISIT", host.Header("/page.aspx", "Set-Cookie", r => r.Headers["Cookie"] = "a=b; VISIT=127.0.0.1.5") ?? "");
                Assert.Matches(@"^VISIT=127\.0\.0\.1\.[0-9]+; path=/; max-age=60; domain=.example.com; version=1$", host.Header("/v2/page.aspx", "Set-Cookie2"));
                Assert.Contains("VISIT=", host.Header("/bad/page.aspx", "Set-Cookie"));
                Assert.Contains("/bad/.htaccess(1): cookiedomain: CookieDomain values must contain at least one embedded dot", host.ErrorLog("embedded dot"));
            }
        }
    }
}
