using System.Net;
using Xunit;

namespace Talvotra.Tests.WebModule.Rewrite
{
    /// <summary>
    /// mod_rewrite (rewrite_module) through the host: rules in httpd.conf and in .htaccess.
    /// </summary>
    public class RewriteTests
    {
        const string Query = "<%@ Page Language=\"C#\" %>id=<%= Request.QueryString[\"id\"] %>&a=<%= Request.QueryString[\"a\"] %>";

        [Fact]
        public void RulesRedirectRewriteAndRefuseInHtaccessAndHttpdConf()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule rewrite_module modules/mod_rewrite.so\nRewriteEngine On\nRewriteRule ^/conf/(.*)$ /new/$1 [R,L]\n");
                host.Write("dir/.htaccess", "RewriteEngine On\nRewriteRule ^old/(.*)$ /new/$1 [R=301,L]\n"
                    + "RewriteRule ^p/([0-9]+)$ page.aspx?id=$1 [QSA,L]\nRewriteRule ^secret - [F]\nRewriteRule ^gone - [G]\n"
                    + "RewriteRule ^Home$ /index.html [NC]\n");
                host.Write("dir/page.aspx", Query);
                host.Write("index.html", "home");
                host.Start();

                using (HttpWebResponse response = host.Get("/dir/old/x"))
                {
                    Assert.Equal(HttpStatusCode.MovedPermanently, response.StatusCode);
                    Assert.Matches("^http://127\\.0\\.0\\.1(:\\d+)?/new/x$", response.Headers["Location"]);
                }
                using (HttpWebResponse response = host.Get("/conf/y"))
                {
                    Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                    Assert.Matches("^http://127\\.0\\.0\\.1(:\\d+)?/new/y$", response.Headers["Location"]);
                }
                Assert.Equal("id=7&a=1", host.Body("/dir/p/7?a=1"));
                Assert.Equal(HttpStatusCode.Forbidden, Status(host, "/dir/secret"));
                Assert.Equal(HttpStatusCode.Gone, Status(host, "/dir/gone"));
                Assert.Equal("home", host.Body("/dir/HOME"));
            }
        }

        static HttpStatusCode Status(WebHost host, string path)
        {
            using (HttpWebResponse response = host.Get(path)) return response.StatusCode;
        }
    }
}
