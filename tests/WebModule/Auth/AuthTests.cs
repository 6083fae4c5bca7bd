using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Talvotra.Tests.WebModule.Auth
{
    /// <summary>
    /// Basic and digest authentication, user and group requirements, host rules and Satisfy through the host.
    /// </summary>
    public class AuthTests
    {
        const string Modules = "LoadModule auth_basic_module modules/mod_auth_basic.so\nLoadModule auth_digest_module modules/mod_auth_digest.so\n"
            + "LoadModule authn_file_module modules/mod_authn_file.so\nLoadModule authn_default_module modules/mod_authn_default.so\n"
            + "LoadModule authz_host_module modules/mod_authz_host.so\nLoadModule authz_user_module modules/mod_authz_user.so\n"
            + "LoadModule authz_groupfile_module modules/mod_authz_groupfile.so\nLoadModule authz_default_module modules/mod_authz_default.so\n";
        // htpasswd -m (apr1), -s (SHA), -d (crypt) lines; the password of each is "pw".
        const string Passwords = "bob:$apr1$Xb3kq9Zs$/FWoxI9/PpoqzyOGWzKp21\nsue:{SHA}GpHWL3ymc5liWkNopqtdSjuqYHM=\ntom:abzlUXK5ed5rs\nalice:{SHA}GpHWL3ymc5liWkNopqtdSjuqYHM=\ncarol:{SHA}GpHWL3ymc5liWkNopqtdSjuqYHM=\n";

        static HttpStatusCode Status(WebHost host, string path, string user = null, string password = "pw")
        {
            using (HttpWebResponse response = host.Get(path, r =>
            {
                if (user != null) r.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            }))
                return response.StatusCode;
        }

        static WebHost Site(string folder, string htaccess)
        {
            WebHost host = new WebHost();
            // Mono's default authentication mode (Forms) would turn each 401 into a redirect to its login page.
            host.Write("web.config", File.ReadAllText(Path.Combine(host.Site, "web.config")).Replace("<system.web>", "<system.web><authentication mode=\"None\" />"));
            host.WriteConf(Modules);
            host.Write("users", Passwords);
            host.Write("groups", "admins: bob\nstaff: carol alice\n");
            host.Write(folder + "/index.html", "secret");
            host.Write(folder + "/.htaccess", htaccess.Replace("$SITE", host.Site));
            return host;
        }

        [Fact]
        public void BasicAuthChallengesThenAcceptsHtpasswdUsers()
        {
            using (WebHost host = Site("priv", "AuthType Basic\nAuthName \"Priv\"\nAuthUserFile $SITE/users\nRequire valid-user\n"))
            {
                host.Write("nofile/index.html", "secret");
                host.Write("nofile/.htaccess", "AuthType Basic\nAuthName x\nAuthUserFile " + host.Site + "/nothere\nRequire valid-user\n");
                host.Start();
                using (HttpWebResponse response = host.Get("/priv/index.html"))
                {
                    Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                    Assert.Equal("Basic realm=\"Priv\"", response.Headers["WWW-Authenticate"]);
                }
                using (HttpWebResponse response = host.Get("/priv/index.html", r => r.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("bob:pw"))))
                {
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    Assert.Equal("secret", WebHost.Body(response));
                }
                Assert.Equal(HttpStatusCode.OK, Status(host, "/priv/index.html", "sue"));
                Assert.Equal(HttpStatusCode.OK, Status(host, "/priv/index.html", "tom"));
                Assert.Equal(HttpStatusCode.Unauthorized, Status(host, "/priv/index.html", "tom", "pv"));
                Assert.Equal(HttpStatusCode.Unauthorized, Status(host, "/priv/index.html", "bob", "bad"));
                Assert.Equal(HttpStatusCode.Unauthorized, Status(host, "/priv/index.html", "nobody"));
                Assert.Contains("Password Mismatch", host.ErrorLog("Password Mismatch"));
                Assert.Equal(HttpStatusCode.Unauthorized, Status(host, "/nofile/index.html", "bob"));
                Assert.Contains("authuserfile: ", host.ErrorLog("authuserfile: "));
            }
        }

        [Fact]
        public void DigestAuthAnswersTheChallengeWithHtdigestUsers()
        {
            using (WebHost host = Site("priv", "AuthType Digest\nAuthName \"priv\"\nAuthDigestProvider file\nAuthDigestNonceLifetime 300\nAuthUserFile $SITE/digest\nRequire valid-user\n"))
            {
                host.Write("digest", "bob:priv:" + Md5("bob:priv:pw") + "\n");
                host.Write("short/index.html", "secret");
                host.Write("short/.htaccess", "AuthType Digest\nAuthName \"priv\"\nAuthDigestNonceLifetime 3\nAuthUserFile " + host.Site + "/digest\nRequire valid-user\n");
                host.Start();
                string challenge;
                using (HttpWebResponse response = host.Get("/priv/index.html"))
                {
                    Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                    challenge = response.Headers["WWW-Authenticate"];
                }
                Assert.StartsWith("Digest realm=\"priv\", nonce=\"", challenge);
                Assert.Contains("qop=\"auth\"", challenge);
                string nonce = Regex.Match(challenge, "nonce=\"([^\"]*)\"").Groups[1].Value;

                Assert.Equal(HttpStatusCode.OK, Digest(host, nonce, "pw"));
                Assert.Equal(HttpStatusCode.Unauthorized, Digest(host, nonce, "bad"));
                Assert.Equal(HttpStatusCode.Unauthorized, Digest(host, "0" + nonce.Substring(1), "pw"));

                using (HttpWebResponse response = host.Get("/short/index.html"))
                    nonce = Regex.Match(response.Headers["WWW-Authenticate"], "nonce=\"([^\"]*)\"").Groups[1].Value;
                Assert.Equal(HttpStatusCode.OK, Digest(host, nonce, "pw", "/short/index.html"));
                System.Threading.Thread.Sleep(3500);
                using (HttpWebResponse response = Send(host, nonce, "pw", "/short/index.html"))
                {
                    Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                    Assert.EndsWith("stale=true", response.Headers["WWW-Authenticate"]);
                }
            }
        }

        static HttpStatusCode Digest(WebHost host, string nonce, string password, string uri = "/priv/index.html")
        {
            using (HttpWebResponse r = Send(host, nonce, password, uri))
                return r.StatusCode;
        }

        static HttpWebResponse Send(WebHost host, string nonce, string password, string uri)
        {
            string response = Md5(Md5("bob:priv:" + password) + ":" + nonce + ":00000001:c1:auth:" + Md5("GET:" + uri));
            return host.Get(uri, q => q.Headers["Authorization"] = "Digest username=\"bob\", realm=\"priv\", nonce=\"" + nonce
                + "\", uri=\"" + uri + "\", qop=auth, nc=00000001, cnonce=\"c1\", response=\"" + response + "\"");
        }

        static string Md5(string text)
        {
            return BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
        }

        [Fact]
        public void RequireUserAndGroupWithTheirAuthoritativeSettings()
        {
            const string auth = "AuthType Basic\nAuthName x\nAuthUserFile $SITE/users\nAuthGroupFile $SITE/groups\n";
            using (WebHost host = Site("user", auth + "Require user bob sue\n"))
            {
                host.Write("group/index.html", "secret");
                host.Write("group/.htaccess", (auth + "Require group admins\n").Replace("$SITE", host.Site));
                host.Write("either/index.html", "secret");
                host.Write("either/.htaccess", (auth + "AuthzUserAuthoritative Off\nRequire user bob\nRequire group staff\n").Replace("$SITE", host.Site));
                host.Write("strict/index.html", "secret");
                host.Write("strict/.htaccess", (auth + "Require user bob\nRequire group staff\n").Replace("$SITE", host.Site));
                host.Start();

                Assert.Equal(HttpStatusCode.OK, Status(host, "/user/index.html", "bob"));
                Assert.Equal(HttpStatusCode.OK, Status(host, "/user/index.html", "sue"));
                Assert.Equal(HttpStatusCode.Unauthorized, Status(host, "/user/index.html", "alice"));
                Assert.Equal(HttpStatusCode.OK, Status(host, "/group/index.html", "bob"));
                Assert.Equal(HttpStatusCode.Unauthorized, Status(host, "/group/index.html", "alice"));
                Assert.Equal(HttpStatusCode.OK, Status(host, "/either/index.html", "carol"));
                Assert.Equal(HttpStatusCode.OK, Status(host, "/either/index.html", "bob"));
                Assert.Equal(HttpStatusCode.Unauthorized, Status(host, "/either/index.html", "sue"));
                Assert.Equal(HttpStatusCode.Unauthorized, Status(host, "/strict/index.html", "carol"));
            }
        }

        [Fact]
        public void HostRulesAndSatisfyWithAuthentication()
        {
            const string auth = "AuthType Basic\nAuthName x\nAuthUserFile $SITE/users\nRequire valid-user\n";
            using (WebHost host = Site("a", "Order deny,allow\nDeny from all\nAllow from 127.0.0.1\n"))
            {
                host.WriteConf(Modules + "LoadModule env_module modules/mod_env.so\n");
                string[][] folders = {
                    new[] { "b", "Order allow,deny\nAllow from 10.0.0.0/8 192.168.1.1\n" },
                    new[] { "c", "Deny from 127.0.0.0/255.0.0.0\n" },
                    new[] { "d", "Deny from 127.0.0.0/8\n" },
                    new[] { "e", "Order allow,deny\nAllow from 127.0\n" },
                    new[] { "f", "Order allow,deny\nAllow from localhost\n" },
                    new[] { "g", "Order allow,deny\nAllow from all\nDeny from example.com\n" },
                    new[] { "h", "SetEnv LET_IN 1\nOrder allow,deny\nAllow from env=LET_IN\n" },
                    new[] { "i", "Order allow,deny\nAllow from env=LET_IN\n" },
                    new[] { "any", "Order allow,deny\nAllow from 127.0.0.1\nSatisfy any\n" + auth },
                    new[] { "all", "Order allow,deny\nAllow from 127.0.0.1\nSatisfy all\n" + auth },
                    new[] { "anyout", "Order allow,deny\nAllow from 10.1.2.3\nSatisfy any\n" + auth },
                    new[] { "allout", "Order allow,deny\nAllow from 10.1.2.3\n" + auth },
                };
                foreach (string[] folder in folders)
                {
                    host.Write(folder[0] + "/index.html", "secret");
                    host.Write(folder[0] + "/.htaccess", folder[1].Replace("$SITE", host.Site));
                }
                host.Start();

                Assert.Equal(HttpStatusCode.OK, Status(host, "/a/index.html"));
                Assert.Equal(HttpStatusCode.Forbidden, Status(host, "/b/index.html"));
                Assert.Equal(HttpStatusCode.Forbidden, Status(host, "/c/index.html"));
                Assert.Equal(HttpStatusCode.Forbidden, Status(host, "/d/index.html"));
                Assert.Equal(HttpStatusCode.OK, Status(host, "/e/index.html"));
                Assert.Equal(HttpStatusCode.OK, Status(host, "/f/index.html"));
                Assert.Equal(HttpStatusCode.OK, Status(host, "/g/index.html"));
                Assert.Equal(HttpStatusCode.OK, Status(host, "/h/index.html"));
                Assert.Equal(HttpStatusCode.Forbidden, Status(host, "/i/index.html"));
                Assert.Equal(HttpStatusCode.OK, Status(host, "/any/index.html"));
                Assert.Equal(HttpStatusCode.Unauthorized, Status(host, "/all/index.html"));
                Assert.Equal(HttpStatusCode.OK, Status(host, "/all/index.html", "bob"));
                Assert.Equal(HttpStatusCode.Unauthorized, Status(host, "/anyout/index.html"));
                Assert.Equal(HttpStatusCode.OK, Status(host, "/anyout/index.html", "bob"));
                Assert.Equal(HttpStatusCode.Forbidden, Status(host, "/allout/index.html", "bob"));
            }
        }
    }
}
