using System.Net;
using Xunit;

namespace Talvotra.Tests.WebModule.Auth
{
    /// <summary>
    /// Basic and digest authentication, user and group requirements, host rules and Satisfy through the host.
    /// </summary>
    public class AuthTests
    {
        /// <summary>
        /// LoadModule lines for basic and digest authentication, the file provider, host, user and
        /// group authorisation, and their defaults. Tests that need SetEnv write the conf again
        /// with the env module appended to these lines.
        /// </summary>
        const string Modules = "LoadModule auth_basic_module modules/mod_auth_basic.so\nLoadModule auth_digest_module modules/mod_auth_digest.so\n"
            + "LoadModule authn_file_module modules/mod_authn_file.so\nLoadModule authn_default_module modules/mod_authn_default.so\n"
            + "LoadModule authz_host_module modules/mod_authz_host.so\nLoadModule authz_user_module modules/mod_authz_user.so\n"
            + "LoadModule authz_groupfile_module modules/mod_authz_groupfile.so\nLoadModule authz_default_module modules/mod_authz_default.so\n";
        // htpasswd -d (crypt) lines and a -p (plain) one; the password of each is "pw".
        const string Passwords = "bob:XbkGg/rfiHiW.\nsue:q9v6p6b02wAxE\ntom:abzlUXK5ed5rs\nalice:Zs6Zzw6kn7U6w\ncarol:k3irs2GuSSSPs\nann:pw\n";

        static WebHost Site(string folder, string htaccess)
        {
            WebHost host = new WebHost();
            host.WriteAuthenticationModeNone();
            host.WriteConf(Modules);
            host.Write("users", Passwords);
            // admins holds bob, and staff holds carol and alice; these lines drive the group
            // checks.
            host.Write("groups", "admins: bob\nstaff: carol alice\n");
            host.WriteFolder(folder, htaccess);
            return host;
        }

        [Fact]
        public void BasicAuthChallengesThenAcceptsHtpasswdUsers()
        {
            using (WebHost host = Site("priv", "AuthType Basic\nAuthName \"Priv\"\nAuthUserFile $SITE/users\nRequire valid-user\n"))
            {
                // A user file that does not exist must refuse every login and log an authuserfile
                // error.
                host.WriteFolder("nofile", "AuthType Basic\nAuthName x\nAuthUserFile $SITE/nothere\nRequire valid-user\n");
                // The plain-text line for ann only matches when enable_plaintext_passwords is set,
                // which needs the env module loaded just below.
                host.WriteFolder("plain", "SetEnv enable_plaintext_passwords 1\nAuthType Basic\nAuthName x\nAuthUserFile $SITE/users\nRequire valid-user\n");
                host.WriteConf(Modules + "LoadModule env_module modules/mod_env.so\n");
                host.Start();
                using (HttpWebResponse response = host.Get("/priv/index.html"))
                {
                    // Without credentials the answer is 401, with a Basic challenge naming the
                    // realm from AuthName.
                    Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                    Assert.Equal("Basic realm=\"Priv\"", response.Headers["WWW-Authenticate"]);
                }
                using (HttpWebResponse response = host.Get("/priv/index.html", WebHost.Basic("bob", "pw")))
                {
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    Assert.Equal("secret", WebHost.Body(response));
                }
                Assert.Equal(HttpStatusCode.OK, host.Status("/priv/index.html", "sue"));
                Assert.Equal(HttpStatusCode.OK, host.Status("/priv/index.html", "tom"));
                // A wrong password or a user missing from the file gives 401, the same as no
                // credentials.
                Assert.Equal(HttpStatusCode.Unauthorized, host.Status("/priv/index.html", "tom", "pv"));
                Assert.Equal(HttpStatusCode.Unauthorized, host.Status("/priv/index.html", "bob", "bad"));
                Assert.Equal(HttpStatusCode.Unauthorized, host.Status("/priv/index.html", "nobody"));
                Assert.Equal(HttpStatusCode.OK, host.Status("/plain/index.html", "ann"));
                Assert.Equal(HttpStatusCode.Unauthorized, host.Status("/plain/index.html", "ann", "pv"));
                // ErrorLog is given the text to look for, and the returned log text must contain
                // it.
                Assert.Contains("Password Mismatch", host.ErrorLog("Password Mismatch"));
                Assert.Equal(HttpStatusCode.Unauthorized, host.Status("/nofile/index.html", "bob"));
                Assert.Contains("authuserfile: ", host.ErrorLog("authuserfile: "));
            }
        }

        [Fact]
        public void DigestAuthAnswersTheChallengeWithHtdigestUsers()
        {
            using (WebHost host = Site("priv", "AuthType Digest\nAuthName \"priv\"\nAuthDigestProvider file\nAuthDigestNonceLifetime 300\nAuthUserFile $SITE/digest\nRequire valid-user\n"))
            {
                // An htdigest line holds the user, the realm and the MD5 of "user:realm:password";
                // the realm must match AuthName.
                host.Write("digest", "bob:priv:" + WebHost.Md5("bob:priv:pw") + "\n");
                // A three-second nonce lifetime, so the test can wait it out.
                host.WriteFolder("short", "AuthType Digest\nAuthName \"priv\"\nAuthDigestNonceLifetime 3\nAuthUserFile $SITE/digest\nRequire valid-user\n");
                host.Start();
                string challenge;
                using (HttpWebResponse response = host.Get("/priv/index.html"))
                {
                    Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                    challenge = response.Headers["WWW-Authenticate"];
                }
                // The challenge must offer qop="auth", which the hand-built answers below rely on.
                Assert.StartsWith("Digest realm=\"priv\", nonce=\"", challenge);
                Assert.Contains("qop=\"auth\"", challenge);
                string nonce = WebHost.Nonce(challenge);

                Assert.Equal(HttpStatusCode.OK, Digest(host, nonce, "pw"));
                Assert.Equal(HttpStatusCode.Unauthorized, Digest(host, nonce, "bad"));
                // Changing the first character gives a nonce the server did not issue, so even the
                // right password is refused.
                Assert.Equal(HttpStatusCode.Unauthorized, Digest(host, "0" + nonce.Substring(1), "pw"));

                nonce = host.DigestNonce("/short/index.html");
                Assert.Equal(HttpStatusCode.OK, Digest(host, nonce, "pw", "/short/index.html"));
                // Waiting 3.5 seconds passes the 3-second lifetime, so the same nonce is refused
                // with stale=true, asking for a fresh nonce rather than treating the password as
                // wrong.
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
            // Disposes the response and keeps only its status.
            using (HttpWebResponse r = Send(host, nonce, password, uri))
                return r.StatusCode;
        }

        static HttpWebResponse Send(WebHost host, string nonce, string password, string uri)
        {
            // HA1 is the MD5 of "bob:priv:password" and HA2 the MD5 of "GET:uri". The answer is
            // the MD5 of HA1, nonce, nonce count 00000001, client nonce c1, qop auth and HA2,
            // joined by ':'. Only the password differs between a right and a wrong answer.
            string response = WebHost.Md5(WebHost.Md5("bob:priv:" + password) + ":" + nonce + ":00000001:c1:auth:" + WebHost.Md5("GET:" + uri));
            return host.Get(uri, q => q.Headers["Authorization"] = "Digest username=\"bob\", realm=\"priv\", nonce=\"" + nonce
                + "\", uri=\"" + uri + "\", qop=auth, nc=00000001, cnonce=\"c1\", response=\"" + response + "\"");
        }

        [Fact]
        public void RequireUserAndGroupWithTheirAuthoritativeSettings()
        {
            const string auth = "AuthType Basic\nAuthName x\nAuthUserFile $SITE/users\nAuthGroupFile $SITE/groups\n";
            using (WebHost host = Site("user", auth + "Require user bob sue\n"))
            {
                host.WriteFolder("group", auth + "Require group admins\n");
                // With AuthzUserAuthoritative Off, a user not named by Require user is passed on
                // to the group check, so staff members get in too.
                host.WriteFolder("either", auth + "AuthzUserAuthoritative Off\nRequire user bob\nRequire group staff\n");
                // The same two Require lines without that setting: a staff member who is not bob
                // is refused.
                host.WriteFolder("strict", auth + "Require user bob\nRequire group staff\n");
                host.Start();

                Assert.Equal(HttpStatusCode.OK, host.Status("/user/index.html", "bob"));
                Assert.Equal(HttpStatusCode.OK, host.Status("/user/index.html", "sue"));
                // alice is a valid user but is not listed, so the answer is 401.
                Assert.Equal(HttpStatusCode.Unauthorized, host.Status("/user/index.html", "alice"));
                Assert.Equal(HttpStatusCode.OK, host.Status("/group/index.html", "bob"));
                Assert.Equal(HttpStatusCode.Unauthorized, host.Status("/group/index.html", "alice"));
                Assert.Equal(HttpStatusCode.OK, host.Status("/either/index.html", "carol"));
                Assert.Equal(HttpStatusCode.OK, host.Status("/either/index.html", "bob"));
                // sue is neither bob nor in staff, so both checks refuse her.
                Assert.Equal(HttpStatusCode.Unauthorized, host.Status("/either/index.html", "sue"));
                Assert.Equal(HttpStatusCode.Unauthorized, host.Status("/strict/index.html", "carol"));
            }
        }

        [Fact]
        public void HostRulesAndSatisfyWithAuthentication()
        {
            const string auth = "AuthType Basic\nAuthName x\nAuthUserFile $SITE/users\nRequire valid-user\n";
            // Folder a denies everyone and then allows the loopback address; with deny,allow the
            // Allow is applied after the Deny.
            using (WebHost host = Site("a", "Order deny,allow\nDeny from all\nAllow from 127.0.0.1\n"))
            {
                host.WriteConf(Modules + "LoadModule env_module modules/mod_env.so\n");
                // All rules are matched against 127.0.0.1. b allows only other networks; c and d
                // deny the loopback network in mask and prefix-length form; d0 denies every
                // address; a0 allows every address after denying all. e allows the partial address
                // 127.0, while e12 allows 12, which does not match 127 as a whole octet. f allows
                // localhost; g allows all but a name the client does not have; h sets the variable
                // it allows on, and i does not.
                string[][] folders = {
                    new[] { "b", "Order allow,deny\nAllow from 10.0.0.0/8 192.168.1.1\n" },
                    new[] { "c", "Deny from 127.0.0.0/255.0.0.0\n" },
                    new[] { "d", "Deny from 127.0.0.0/8\n" },
                    new[] { "d0", "Deny from 0.0.0.0/0\n" },
                    new[] { "a0", "Order deny,allow\nDeny from all\nAllow from 0.0.0.0/0\n" },
                    new[] { "e", "Order allow,deny\nAllow from 127.0\n" },
                    new[] { "e12", "Order deny,allow\nDeny from all\nAllow from 12\n" },
                    new[] { "f", "Order allow,deny\nAllow from localhost\n" },
                    new[] { "g", "Order allow,deny\nAllow from all\nDeny from example.com\n" },
                    new[] { "h", "SetEnv LET_IN 1\nOrder allow,deny\nAllow from env=LET_IN\n" },
                    new[] { "i", "Order allow,deny\nAllow from env=LET_IN\n" },
                    new[] { "any", "Order allow,deny\nAllow from 127.0.0.1\nSatisfy any\n" + auth },
                    new[] { "all", "Order allow,deny\nAllow from 127.0.0.1\nSatisfy all\n" + auth },
                    new[] { "anyout", "Order allow,deny\nAllow from 10.1.2.3\nSatisfy any\n" + auth },
                    new[] { "allout", "Order allow,deny\nAllow from 10.1.2.3\n" + auth },
                };
                foreach (string[] folder in folders) host.WriteFolder(folder[0], folder[1]);
                host.Start();

                Assert.Equal(HttpStatusCode.OK, host.Status("/a/index.html"));
                Assert.Equal(HttpStatusCode.Forbidden, host.Status("/b/index.html"));
                Assert.Equal(HttpStatusCode.Forbidden, host.Status("/c/index.html"));
                Assert.Equal(HttpStatusCode.Forbidden, host.Status("/d/index.html"));
                Assert.Equal(HttpStatusCode.Forbidden, host.Status("/d0/index.html"));
                Assert.Equal(HttpStatusCode.OK, host.Status("/a0/index.html"));
                Assert.Equal(HttpStatusCode.OK, host.Status("/e/index.html"));
                Assert.Equal(HttpStatusCode.Forbidden, host.Status("/e12/index.html"));
                Assert.Equal(HttpStatusCode.OK, host.Status("/f/index.html"));
                Assert.Equal(HttpStatusCode.OK, host.Status("/g/index.html"));
                Assert.Equal(HttpStatusCode.OK, host.Status("/h/index.html"));
                Assert.Equal(HttpStatusCode.Forbidden, host.Status("/i/index.html"));
                // Satisfy any lets the host rule alone admit the request, so no credentials are
                // needed.
                Assert.Equal(HttpStatusCode.OK, host.Status("/any/index.html"));
                // Satisfy all needs both the host rule and a login, so without credentials the
                // answer is 401.
                Assert.Equal(HttpStatusCode.Unauthorized, host.Status("/all/index.html"));
                Assert.Equal(HttpStatusCode.OK, host.Status("/all/index.html", "bob"));
                // When the host rule fails, Satisfy any falls back to the login: 401 until a valid
                // user is sent.
                Assert.Equal(HttpStatusCode.Unauthorized, host.Status("/anyout/index.html"));
                Assert.Equal(HttpStatusCode.OK, host.Status("/anyout/index.html", "bob"));
                // With no Satisfy line, a failed host rule gives 403 even for a valid user.
                Assert.Equal(HttpStatusCode.Forbidden, host.Status("/allout/index.html", "bob"));
            }
        }
    }
}
