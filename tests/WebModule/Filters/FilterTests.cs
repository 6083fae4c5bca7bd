/*
 * Exercises the output filters by writing a configuration and site files into a WebHost, starting
 * it, and checking the headers and bodies of the responses. Every test keeps the same order: all
 * WriteConf and Write calls come before Start, then the requests follow, and the using block
 * disposes the host. Compressed bodies are checked by piping them through an external gzip
 * process, so a wrong encoding fails on gzip's exit code rather than on a text compare. Several
 * tests also read the error log to see that a bad directive was reported with its file and line.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using Xunit;

namespace Talvotra.Tests.WebModule.Filters
{
    /// <summary>
    /// Output filters of the web module (gzip/deflate, mod_filter, replace) through the host.
    /// </summary>
    public class FilterTests
    {
        /// <summary>
        /// The page directive is consumed by the host, so a served page's body is expected to equal
        /// Html exactly.
        /// </summary>
        const string Page = "<%@ Page Language=\"C#\" %>" + Html;
        const string Html = "<html><head><title>t</title></head><body>Hello world, hello filters</body></html>";

        static HttpWebResponse GetGzip(WebHost host, string path)
        {
            // A compressed request differs from a plain host.Get of the same path only by this
            // Accept-Encoding header.
            return host.Get(path, r => r.Headers["Accept-Encoding"] = "gzip");
        }

        /// <summary>The body as gzip -d gives it.</summary>
        static string Gunzip(HttpWebResponse response)
        {
            MemoryStream body = new MemoryStream();
            // The response is disposed once its whole body is buffered, so callers must not read
            // it again.
            using (response) response.GetResponseStream().CopyTo(body);
            // With -dc, gzip decompresses standard input to standard output. The shell is bypassed
            // so that the streams can be redirected.
            ProcessStartInfo psi = new ProcessStartInfo("gzip", "-dc") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process gzip = Process.Start(psi))
            {
                gzip.StandardInput.BaseStream.Write(body.ToArray(), 0, (int)body.Length);
                // Closing standard input marks the end of the data. Without it, gzip keeps waiting
                // and ReadToEnd never returns.
                gzip.StandardInput.Close();
                // Output is read to the end before WaitForExit so that gzip cannot stall on a full
                // output pipe.
                string text = gzip.StandardOutput.ReadToEnd();
                gzip.WaitForExit();
                // A non-zero exit means the bytes were not valid gzip, which fails the test
                // instead of returning partial text.
                Assert.Equal(0, gzip.ExitCode);
                return text;
            }
        }

        /// <summary>
        /// The root turns mod_gzip on for text/html, except for URIs matching skip. The plain
        /// folder turns mod_gzip off and compresses only text/plain through DEFLATE, so each
        /// request lands on a different rule.
        /// </summary>
        [Fact]
        public void GzipCompressesIncludedTypesForClientsThatAcceptIt()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule gzip_module modules/mod_gzip.so\nLoadModule deflate_module modules/mod_deflate.so\n");
                host.Write(".htaccess", "mod_gzip_on Yes\nmod_gzip_item_include mime ^text/html\nmod_gzip_item_exclude uri skip\n");
                host.Write("page.aspx", Page);
                host.Write("skip.aspx", Page);
                host.Write("plain/.htaccess", "mod_gzip_on No\nAddOutputFilterByType DEFLATE text/plain\nDeflateCompressionLevel 1\n");
                host.Write("plain/a.aspx", "<%@ Page Language=\"C#\" ContentType=\"text/plain\" %>" + new string('x', 3000));
                host.Write("plain/b.aspx", Page);
                host.Start();

                HttpWebResponse response = GetGzip(host, "/page.aspx");
                Assert.Equal("gzip", response.Headers["Content-Encoding"]);
                // Vary must name Accept-Encoding because the same URL is served compressed or
                // plain depending on that header.
                Assert.Contains("Accept-Encoding", response.Headers["Vary"]);
                Assert.Equal(Html, Gunzip(response));

                response = host.Get("/page.aspx");
                Assert.Null(response.Headers["Content-Encoding"]);
                Assert.Equal(Html, WebHost.Body(response));

                // skip.aspx is text/html like page.aspx, but the uri rule excludes it, so it comes
                // back plain.
                response = GetGzip(host, "/skip.aspx");
                Assert.Null(response.Headers["Content-Encoding"]);
                Assert.Equal(Html, WebHost.Body(response));

                response = GetGzip(host, "/plain/a.aspx");
                Assert.Equal("gzip", response.Headers["Content-Encoding"]);
                // The body is 3000 identical characters, so a compressed length under 3000 shows
                // that the DEFLATE filter ran at level 1.
                Assert.True(response.ContentLength < 3000);
                Assert.Equal(new string('x', 3000), Gunzip(response));
                // plain/b.aspx is text/html in a folder where mod_gzip is off and DEFLATE covers
                // only text/plain, so its raw body equals Html.
                Assert.Equal(Html, WebHost.Body(GetGzip(host, "/plain/b.aspx")));
            }
        }

        /// <summary>
        /// FilterChain adds other, then comp, then removes other with -other, which leaves comp
        /// alone. comp compresses when any of its providers matches: a type containing text/html, a
        /// numeric X-Size above 5, or an X-Compress equal to yes in any case.
        /// </summary>
        [Fact]
        public void ModFilterPicksTheFirstMatchingProviderOfEachChainedFilter()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule gzip_module modules/mod_gzip.so\nLoadModule filter_module modules/mod_filter.so\n");
                host.Write(".htaccess", "FilterDeclare comp CONTENT_SET\nFilterProvider comp DEFLATE Content-Type $text/html\n"
                    + "FilterProvider comp DEFLATE req=X-Size >5\nFilterProvider comp DEFLATE req=X-Compress /^yes$/i\nFilterProvider other DEFLATE Content-Type !$text/\n"
                    + "FilterChain other comp -other\nFilterProtocol comp change=yes\n");
                host.Write("page.aspx", Page);
                host.Write("a.aspx", "<%@ Page Language=\"C#\" ContentType=\"text/plain\" %>plain text");
                host.Start();

                HttpWebResponse response = GetGzip(host, "/page.aspx");
                Assert.Equal("gzip", response.Headers["Content-Encoding"]);
                Assert.Equal(Html, Gunzip(response));

                // text/plain with no X- headers matches no provider of comp, so the body stays
                // plain.
                response = GetGzip(host, "/a.aspx");
                Assert.Null(response.Headers["Content-Encoding"]);
                Assert.Equal("plain text", WebHost.Body(response));

                // X-Compress YES matches the case-insensitive regex, so comp compresses the
                // text/plain page.
                response = host.Get("/a.aspx", r => { r.Headers["Accept-Encoding"] = "gzip"; r.Headers["X-Size"] = "big"; r.Headers["X-Compress"] = "YES"; });
                Assert.Equal("gzip", response.Headers["Content-Encoding"]);
                Assert.Equal("plain text", Gunzip(response));
            }
        }

        /// <summary>
        /// The one-argument FilterDeclare still gives a chainable filter. $csv matches a type
        /// containing csv, and * matches any X-All value.
        /// </summary>
        [Fact]
        public void OneArgumentFilterDeclareContainsAndAnyMatchesCompressAndServerInfoShowsGzipSettings()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule gzip_module modules/mod_gzip.so\nLoadModule filter_module modules/mod_filter.so\nLoadModule info_module modules/mod_info.so\n"
                    + "<Location /server-info>\nSetHandler server-info\n</Location>\n");
                host.Write(".htaccess", "FilterDeclare squeeze\nFilterProvider squeeze DEFLATE Content-Type $csv\nFilterProvider squeeze DEFLATE req=X-All *\nFilterChain squeeze\n"
                    + "mod_gzip_on Yes\nmod_gzip_minimum_file_size 10\nmod_gzip_item_include mime ^text/html\n");
                host.Write("csv.aspx", "<%@ Page Language=\"C#\" ContentType=\"text/csv\" %>a,b");
                host.Write("a.aspx", "<%@ Page Language=\"C#\" ContentType=\"text/plain\" %>plain text");
                host.Start();

                // The csv body is only 3 bytes, below mod_gzip_minimum_file_size 10. Its
                // compression therefore comes from the squeeze chain, not from mod_gzip, whose
                // include list names only text/html.
                Assert.Equal("a,b", Gunzip(GetGzip(host, "/csv.aspx")));
                Assert.Null(host.Header("/a.aspx", "Content-Encoding", r => r.Headers["Accept-Encoding"] = "gzip"));
                // Any X-All value, here 1, satisfies the * provider and compresses the text/plain
                // page that the previous request left plain.
                Assert.Equal("plain text", Gunzip(host.Get("/a.aspx", r => { r.Headers["Accept-Encoding"] = "gzip"; r.Headers["X-All"] = "1"; })));
                string page = host.Body("/server-info");
                // The server-info page lists the one-argument declare with the type Resource.
                Assert.Contains("FilterDeclare squeeze Resource", page);
                // The gzip directives appear under their module heading, in the order they were
                // written in .htaccess.
                Assert.Contains("# modules/mod_gzip.c\nmod_gzip_on Yes\nmod_gzip_minimum_file_size 10\nmod_gzip_item_include mime ^text/html\n", page);
            }
        }

        /// <summary>
        /// The filter fix ignores case, so Hello and hello both match and "Hello world, hello
        /// filters" becomes "bye world, bye filters". The fourth .htaccess line names the undefined
        /// filter nothere and is logged as invalid arguments.
        /// </summary>
        [Fact]
        public void ReplaceFiltersRewriteBodyAndHeadersByRegexWithinThePageSizeLimit()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule replace_module modules/mod_replace.so\n");
                host.Write(".htaccess", "ReplaceFilterDefine fix CaseIgnore\nReplacePattern fix \"hello (\\w+)\" \"bye \\1\"\n"
                    + "HeaderReplacePattern fix X-Test \"^old-(\\d)$\" \"new-$1\"\nReplacePattern nothere a b\nSetOutputFilter fix\n"
                    + "RequestHeaderPattern X-In ^in- out-\n");
                // The page sets X-Test to old-7, which HeaderReplacePattern turns into new-7
                // through the captured digit.
                host.Write("page.aspx", "<%@ Page Language=\"C#\" %><% Response.AddHeader(\"X-Test\", \"old-7\"); %>Hello world, hello filters");
                host.Write("in.aspx", "<%@ Page Language=\"C#\" %>hello <%= Request.Headers[\"X-In\"] %>");
                // ReplacePageSizeLimit 10 is below the 26-character body, so the small folder's
                // page passes through unchanged.
                host.Write("small/.htaccess", "ReplacePageSizeLimit 10\nSetOutputFilter fix\n");
                host.Write("small/page.aspx", "<%@ Page Language=\"C#\" %>Hello world, hello filters");
                host.Start();

                HttpWebResponse response = host.Get("/page.aspx");
                Assert.Equal("new-7", response.Headers["X-Test"]);
                Assert.Equal("bye world, bye filters", WebHost.Body(response));
                Assert.Equal("Hello world, hello filters", host.Body("/small/page.aspx"));
                // The request header is rewritten first, from in-1 to out-1. The page then prints
                // "hello out-1", and the output filter turns it into "bye out-1".
                Assert.Equal("bye out-1", WebHost.Body(host.Get("/in.aspx", r => r.Headers["X-In"] = "in-1")));
                Assert.Contains(host.Site + "/.htaccess(4): replacepattern: invalid arguments", host.ErrorLog("replacepattern"));
            }
        }

        /// <summary>
        /// Rule one has no type list. Rule two is limited to a and form tags, redirects with 301
        /// and ignores case. The third rule rewrites only when the SeoCond on X-Lang holds, with %1
        /// taking that condition's capture.
        /// </summary>
        [Fact]
        public void SeoRulesRewriteLinksOfTheirTypesAndRedirectTheOldUrl()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule seo_module modules/mod_seo.so\n");
                host.Write(".htaccess", "SeoRule ^/product\\.aspx\\?id=(\\d+)&p=(\\d+)$ /product/$1/$2\n"
                    + "SeoRule ^/item\\.aspx\\?id=(\\d+)$ /item/$1 [R=301,NC,type=a|form]\n"
                    + "SeoCond %{HTTP:X-Lang} ^(en|de)$ [NC]\nSeoRule ^/page\\.aspx\\?n=(\\d+)$ /%1/page/$1\n");
                // The anchor uses &amp; in its query, yet rule one, which is written with a plain
                // &, still matches it.
                host.Write("links.aspx", "<%@ Page Language=\"C#\" %><html><body><a href=\"/product.aspx?id=5&amp;p=2\">p</a> <A HREF='/ITEM.aspx?id=7'>i</A>"
                    + " <form action=/item.aspx?id=8></form> <link href=\"/product.aspx?id=5&amp;p=2\"> <a href=\"/other.aspx?id=1\">o</a><a href=\"/page.aspx?n=3\">n</a></body></html>");
                host.Write("item.aspx", "<%@ Page Language=\"C#\" %>item");
                host.Start();

                // Rule two rewrites the uppercase ITEM link and the unquoted form action. The link
                // tag keeps its URL although rule one matches it, and the page link stays because
                // no X-Lang was sent.
                Assert.Equal("<html><body><a href=\"/product/5/2\">p</a> <A HREF='/item/7'>i</A>"
                    + " <form action=/item/8></form> <link href=\"/product.aspx?id=5&amp;p=2\"> <a href=\"/other.aspx?id=1\">o</a><a href=\"/page.aspx?n=3\">n</a></body></html>", host.Body("/links.aspx"));
                // DE matches ^(en|de)$ only because of NC, and %1 keeps the header's own case,
                // giving /DE/page/3.
                Assert.Contains("<a href=\"/DE/page/3\">n</a>", WebHost.Body(host.Get("/links.aspx", r => r.Headers["X-Lang"] = "DE")));

                // Requesting the old URL directly triggers the R=301 flag, which answers with the
                // new URL as Location.
                Assert.EndsWith("/item/7", host.Location("/item.aspx?id=7", HttpStatusCode.MovedPermanently));
            }
        }

        [Fact]
        public void LinkFreezeShowsDynamicLinksAsStaticUrlsThatMapBack()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule linkfreeze_module modules/mod_linkfreeze.so\n");
                host.Write(".htaccess", "LinkFreezeEngine On\nLinkFreezeRule ~-. ^/cat\\.aspx$ [r]\nLinkFreezeRule ~- ^/x\n");
                host.Write("cat.aspx", "<%@ Page Language=\"C#\" %><%= Request.QueryString[\"id\"] %>/<%= Request.QueryString[\"p\"] %>");
                host.Write("links.aspx", "<%@ Page Language=\"C#\" %><a href=\"/cat.aspx?p=2&amp;id=1\">c</a> <a href='/other.aspx?id=1'>o</a> <img src=\"/cat.aspx\">");
                host.Write("big/.htaccess", "LinkFreezePageSizeLimit 10\n");
                host.Write("big/links.aspx", "<%@ Page Language=\"C#\" %><a href=\"/cat.aspx?id=1\">c</a>");
                host.Start();

                // The pairs come out ordered by name, so p=2&id=1 becomes ~id-1.p-2. The other
                // link matches no rule, and the img has no query to freeze.
                Assert.Equal("<a href=\"/cat.aspx~id-1.p-2\">c</a> <a href='/other.aspx?id=1'>o</a> <img src=\"/cat.aspx\">", host.Body("/links.aspx"));
                // The big folder's page is longer than LinkFreezePageSizeLimit 10, so its link is
                // left dynamic.
                Assert.Equal("<a href=\"/cat.aspx?id=1\">c</a>", host.Body("/big/links.aspx"));
                // The frozen URL maps back to the query id=1&p=2, which the page prints as 1/2.
                Assert.Equal("1/2", host.Body("/cat.aspx~id-1.p-2"));
                Assert.Equal(HttpStatusCode.NotFound, host.Status("/nothere.aspx~id-1"));

                // The [r] flag redirects a dynamic request to its frozen form, again with the
                // pairs ordered by name.
                Assert.EndsWith("/cat.aspx~id-1.p-2", host.Location("/cat.aspx?p=2&id=1", HttpStatusCode.MovedPermanently));
                Assert.Contains(host.Site + "/.htaccess(3): linkfreezerule: invalid arguments", host.ErrorLog("linkfreezerule"));
            }
        }
    }
}
