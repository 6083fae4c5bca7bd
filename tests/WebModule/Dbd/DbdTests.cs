using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Talvotra.Tests.WebModule.Dbd
{
    /// <summary>
    /// mod_dbd (MySql.Data against a MariaDB started by the test), authn_dbd through the host.
    /// </summary>
    public class DbdTests
    {
        const string Modules = "LoadModule dbd_module modules/mod_dbd.so\nLoadModule authn_dbd_module modules/mod_authn_dbd.so\n"
            + "LoadModule auth_basic_module modules/mod_auth_basic.so\nLoadModule auth_digest_module modules/mod_auth_digest.so\n"
            + "LoadModule authz_user_module modules/mod_authz_user.so\nDBDriver mysql\n";
        const string Basic = "AuthType Basic\nAuthName x\nAuthBasicProvider dbd\nAuthDBDUserPWQuery \"SELECT pw FROM users WHERE name = %s\"\nRequire valid-user\n";

        static WebHost Site(MariaDb db, string conf)
        {
            db.Sql("CREATE TABLE users (name VARCHAR(20), realm VARCHAR(20), pw VARCHAR(80));"
                + "INSERT INTO users VALUES ('bob', 'priv', '{SHA}GpHWL3ymc5liWkNopqtdSjuqYHM='), ('sue', 'priv', '$apr1$Xb3kq9Zs$/FWoxI9/PpoqzyOGWzKp21'),"
                + "('dan', 'priv', '" + Md5("dan:priv:pw") + "');");
            WebHost host = new WebHost();
            // Mono's default authentication mode (Forms) would turn each 401 into a redirect to its login page.
            host.Write("web.config", File.ReadAllText(Path.Combine(host.Site, "web.config")).Replace("<system.web>", "<system.web><authentication mode=\"None\" />"));
            host.WriteConf(Modules + "DBDParams \"" + db.Parameters + "\"\n" + conf);
            return host;
        }

        static HttpStatusCode Status(WebHost host, string path, string user, string password = "pw")
        {
            using (HttpWebResponse response = host.Get(path, r =>
            {
                if (user != null) r.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            }))
                return response.StatusCode;
        }

        static string Md5(string text)
        {
            return BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
        }

        [Fact]
        public void DbdOpensAndPoolsConnectionsAsConfigured()
        {
            using (MariaDb db = new MariaDb())
            using (WebHost host = Site(db, "DBDMin 2\nDBDMax 3\nDBDKeep 2\nDBDExptime 60\nDBDPersist On\n"))
            {
                host.Write("pooled/index.html", "secret");
                host.Write("pooled/.htaccess", Basic);
                host.Write("single/index.html", "secret");
                host.Write("single/.htaccess", Basic + "DBDPersist Off\n");
                host.Write("bad/index.html", "secret");
                host.Write("bad/.htaccess", Basic + "DBDParams \"Server=127.0.0.1;Port=1;Database=ape;Uid=ape;Pwd=pw\"\n");
                host.Start();
                const string count = "SELECT COUNT(*) FROM information_schema.PROCESSLIST WHERE USER = 'ape'";

                Assert.Equal(HttpStatusCode.OK, Status(host, "/single/index.html", "bob"));
                Assert.Equal("0", db.Sql(count));
                Assert.Equal(HttpStatusCode.OK, Status(host, "/pooled/index.html", "bob"));
                Assert.Equal("2", db.Sql(count));
                for (int i = 0; i < 5; i++) Assert.Equal(HttpStatusCode.OK, Status(host, "/pooled/index.html", "bob"));
                Assert.InRange(int.Parse(db.Sql(count)), 2, 3);

                Assert.Equal(HttpStatusCode.Unauthorized, Status(host, "/bad/index.html", "bob"));
                Assert.Contains("Database exception when validate credentials", host.ErrorLog("Database exception"));
            }
        }

        [Fact]
        public void DbdExecuteRunsTheStatementTheEnvironmentNames()
        {
            using (MariaDb db = new MariaDb())
            using (WebHost host = Site(db, "LoadModule env_module modules/mod_env.so\nLoadModule dbd_exec_module modules/mod_dbd_exec.so\n"
                + "DBDPrepareSQL \"INSERT INTO users (name) VALUES ('hit')\" count_hit\n"))
            {
                host.Write("counted/index.html", "page");
                host.Write("counted/.htaccess", "SetEnv dbd_execute count_hit\n");
                host.Write("direct/index.html", "page");
                host.Write("direct/.htaccess", "SetEnv dbd_execute \"DELETE FROM users WHERE name = 'bob'\"\n");
                host.Write("broken/index.html", "page");
                host.Write("broken/.htaccess", "SetEnv dbd_execute \"INSERT INTO nothere VALUES (1)\"\n");
                host.Start();

                Assert.Equal("page", host.Body("/counted/index.html"));
                Assert.Equal("page", host.Body("/counted/index.html"));
                Assert.Equal("2", db.Sql("SELECT COUNT(*) FROM users WHERE name = 'hit'"));
                Assert.Equal("page", host.Body("/direct/index.html"));
                Assert.Equal("0", db.Sql("SELECT COUNT(*) FROM users WHERE name = 'bob'"));
                Assert.Equal("page", host.Body("/broken/index.html"));
                Assert.Contains("dbd_execute failed", host.ErrorLog("dbd_execute failed"));
            }
        }

        [Fact]
        public void RewriteMapDbdLooksKeysUpInTheTable()
        {
            using (MariaDb db = new MariaDb())
            using (WebHost host = Site(db, "LoadModule rewrite_module modules/mod_rewrite.so\n"
                + "RewriteMap realm \"dbd:SELECT realm FROM users WHERE name = %s\"\n"))
            {
                host.Write(".htaccess", "RewriteEngine On\nRewriteRule ^user/(.*)$ /page.aspx?m=${realm:$1|none} [L]\n");
                host.Write("page.aspx", "<%@ Page Language=\"C#\" %><%= Request.QueryString[\"m\"] %>");
                db.Sql("UPDATE users SET realm = 'admin' WHERE name = 'sue'");
                host.Start();

                Assert.Equal("priv", host.Body("/user/bob"));
                Assert.Equal("admin", host.Body("/user/sue"));
                Assert.Equal("none", host.Body("/user/eve"));
                Assert.Equal("none", host.Body("/user/x'%20OR%20'1'='1"));
            }
        }

        [Fact]
        public void AuthDbdLogsInUsersOfTheTable()
        {
            using (MariaDb db = new MariaDb())
            using (WebHost host = Site(db, ""))
            {
                host.Write("basic/index.html", "secret");
                host.Write("basic/.htaccess", Basic);
                host.Write("digest/index.html", "secret");
                host.Write("digest/.htaccess", "AuthType Digest\nAuthName priv\nAuthDigestProvider dbd\n"
                    + "AuthDBDUserRealmQuery \"SELECT pw FROM users WHERE name = %s AND realm = %s\"\nRequire valid-user\n");
                host.Start();

                Assert.Equal(HttpStatusCode.Unauthorized, Status(host, "/basic/index.html", null));
                Assert.Equal(HttpStatusCode.OK, Status(host, "/basic/index.html", "bob"));
                Assert.Equal(HttpStatusCode.OK, Status(host, "/basic/index.html", "sue"));
                Assert.Equal(HttpStatusCode.Unauthorized, Status(host, "/basic/index.html", "bob", "bad"));
                Assert.Equal(HttpStatusCode.Unauthorized, Status(host, "/basic/index.html", "eve"));

                string nonce;
                using (HttpWebResponse response = host.Get("/digest/index.html"))
                    nonce = Regex.Match(response.Headers["WWW-Authenticate"], "nonce=\"([^\"]*)\"").Groups[1].Value;
                const string uri = "/digest/index.html";
                foreach (string[] c in new[] { new[] { "dan", "pw", "200" }, new[] { "dan", "bad", "401" }, new[] { "eve", "pw", "401" } })
                {
                    string answer = Md5(Md5(c[0] + ":priv:" + c[1]) + ":" + nonce + ":" + Md5("GET:" + uri));
                    using (HttpWebResponse r = host.Get(uri, q => q.Headers["Authorization"] = "Digest username=\"" + c[0] + "\", realm=\"priv\", nonce=\""
                        + nonce + "\", uri=\"" + uri + "\", response=\"" + answer + "\""))
                        Assert.Equal(c[2], ((int)r.StatusCode).ToString());
                }
            }
        }
    }
}
