/*
 * Runs the database modules against a real MariaDB server. xUnit builds a new instance for each
 * test, so each test gets a fresh server, the seeded users table and its own host, and Dispose
 * tears them down afterwards. The tests cover the connection pool settings, statements run through
 * dbd_execute, a dbd RewriteMap lookup, and Basic and Digest logins that read the table. Each test
 * adds its own directives through WriteConf and checks results both over HTTP and by querying the
 * database directly.
 */
using System;
using System.Net;
using Xunit;

namespace Talvotra.Tests.WebModule.Dbd
{
    /// <summary>
    /// mod_dbd (MySql.Data against a MariaDB started by the test), authn_dbd through the host.
    /// Each test has its own database, with the table of users, and its own host.
    /// </summary>
    public class DbdTests : IDisposable
    {
        /// <summary>
        /// Loads the dbd, authentication and authorization modules and selects the mysql driver.
        /// WriteConf puts this text in front of every config.
        /// </summary>
        const string Modules = "LoadModule dbd_module modules/mod_dbd.so\nLoadModule authn_dbd_module modules/mod_authn_dbd.so\n"
            + "LoadModule auth_basic_module modules/mod_auth_basic.so\nLoadModule auth_digest_module modules/mod_auth_digest.so\n"
            + "LoadModule authz_user_module modules/mod_authz_user.so\nDBDriver mysql\n";
        /// <summary>
        /// Folder config that requires a Basic login, with the stored password looked up by user
        /// name.
        /// </summary>
        const string Basic = "AuthType Basic\nAuthName x\nAuthBasicProvider dbd\nAuthDBDUserPWQuery \"SELECT pw FROM users WHERE name = %s\"\nRequire valid-user\n";

        readonly MariaDb db = new MariaDb();
        readonly WebHost host = new WebHost();

        public DbdTests()
        {
            // Seeds three users in realm priv. The third user's pw is the MD5 of
            // "user:realm:password", as Digest authentication expects.
            db.Sql("CREATE TABLE users (name VARCHAR(20), realm VARCHAR(20), pw VARCHAR(80));"
                + "INSERT INTO users VALUES ('bob', 'priv', 'XbkGg/rfiHiW.'), ('sue', 'priv', 'q9v6p6b02wAxE'),"
                + "('dan', 'priv', '" + WebHost.Md5("dan:priv:pw") + "');");
            host.WriteAuthenticationModeNone();
            // Writes the base config at once. Tests that need more call WriteConf again, and every
            // call repeats the modules and connection parameters.
            WriteConf("");
        }

        public void Dispose()
        {
            // The host is disposed before the database server is stopped.
            host.Dispose();
            db.Dispose();
        }

        /// <summary>httpd.conf with the modules, the database's parameters and the text.</summary>
        void WriteConf(string conf)
        {
            // db.Parameters points the host at this test's own server on its own port.
            host.WriteConf(Modules + "DBDParams \"" + db.Parameters + "\"\n" + conf);
        }

        [Fact]
        public void DbdOpensAndPoolsConnectionsAsConfigured()
        {
            // Server-wide pool settings: at least 2 connections, at most 3, with 2 kept alive.
            WriteConf("DBDMin 2\nDBDMax 3\nDBDKeep 2\nDBDExptime 60\nDBDPersist On\n");
            host.WriteFolder("pooled", Basic);
            host.WriteFolder("single", Basic + "DBDPersist Off\n");
            // This folder points at port 1, where the connection is expected to fail.
            host.WriteFolder("bad", Basic + "DBDParams \"Server=127.0.0.1;Port=1;Database=ape;Uid=ape;Pwd=pw\"\n");
            host.Start();
            // Counts the server sessions opened under the ape account.
            const string count = "SELECT COUNT(*) FROM information_schema.PROCESSLIST WHERE USER = 'ape'";

            Assert.Equal(HttpStatusCode.OK, host.Status("/single/index.html", "bob"));
            // With DBDPersist Off, no connection remains open after the request.
            Assert.Equal("0", db.Sql(count));
            Assert.Equal(HttpStatusCode.OK, host.Status("/pooled/index.html", "bob"));
            // The first pooled request opens the DBDMin of 2 connections.
            Assert.Equal("2", db.Sql(count));
            for (int i = 0; i < 5; i++) Assert.Equal(HttpStatusCode.OK, host.Status("/pooled/index.html", "bob"));
            // Repeated requests keep the pool between DBDMin and DBDMax.
            Assert.InRange(int.Parse(db.Sql(count)), 2, 3);

            // A failed connection turns the login into a 401 and writes a log line.
            Assert.Equal(HttpStatusCode.Unauthorized, host.Status("/bad/index.html", "bob"));
            Assert.Contains("Database exception when validate credentials", host.ErrorLog("Database exception"));
        }

        [Fact]
        public void DbdExecuteRunsTheStatementTheEnvironmentNames()
        {
            // DBDPrepareSQL stores an insert under the label count_hit.
            WriteConf("LoadModule env_module modules/mod_env.so\nLoadModule dbd_exec_module modules/mod_dbd_exec.so\n"
                + "DBDPrepareSQL \"INSERT INTO users (name) VALUES ('hit')\" count_hit\n");
            // dbd_execute may name a prepared label or hold the statement text itself.
            host.WriteFolder("counted", "SetEnv dbd_execute count_hit\n", "page");
            host.WriteFolder("direct", "SetEnv dbd_execute \"DELETE FROM users WHERE name = 'bob'\"\n", "page");
            host.WriteFolder("broken", "SetEnv dbd_execute \"INSERT INTO nothere VALUES (1)\"\n", "page");
            host.Start();

            Assert.Equal("page", host.Body("/counted/index.html"));
            Assert.Equal("page", host.Body("/counted/index.html"));
            // Two requests to the counted folder ran the insert twice.
            Assert.Equal("2", db.Sql("SELECT COUNT(*) FROM users WHERE name = 'hit'"));
            Assert.Equal("page", host.Body("/direct/index.html"));
            Assert.Equal("0", db.Sql("SELECT COUNT(*) FROM users WHERE name = 'bob'"));
            // A failing statement still serves the page and is only reported in the error log.
            Assert.Equal("page", host.Body("/broken/index.html"));
            Assert.Contains("dbd_execute failed", host.ErrorLog("dbd_execute failed"));
        }

        [Fact]
        public void RewriteMapDbdLooksKeysUpInTheTable()
        {
            // The dbd map runs the query with the lookup key in place of %s.
            WriteConf("LoadModule rewrite_module modules/mod_rewrite.so\n"
                + "RewriteMap realm \"dbd:SELECT realm FROM users WHERE name = %s\"\n");
            // The captured user name is the map key, and none is the default when the map returns
            // nothing.
            host.Write(".htaccess", "RewriteEngine On\nRewriteRule ^user/(.*)$ /page.aspx?m=${realm:$1|none} [L]\n");
            host.Write("page.aspx", "<%@ Page Language=\"C#\" %><%= Request.QueryString[\"m\"] %>");
            // Changes the realm before the host starts, so the lookup must read the table and not
            // the seed values.
            db.Sql("UPDATE users SET realm = 'admin' WHERE name = 'sue'");
            host.Start();

            Assert.Equal("priv", host.Body("/user/bob"));
            Assert.Equal("admin", host.Body("/user/sue"));
            Assert.Equal("none", host.Body("/user/eve"));
            // A key containing quotes and OR is expected to match no row and fall back to none.
            Assert.Equal("none", host.Body("/user/x'%20OR%20'1'='1"));
        }

        [Fact]
        public void AuthDbdLogsInUsersOfTheTable()
        {
            host.WriteFolder("basic", Basic);
            host.WriteFolder("digest", "AuthType Digest\nAuthName priv\nAuthDigestProvider dbd\n"
                + "AuthDBDUserRealmQuery \"SELECT pw FROM users WHERE name = %s AND realm = %s\"\nRequire valid-user\n");
            host.Start();

            // A request without credentials is refused.
            Assert.Equal(HttpStatusCode.Unauthorized, host.Status("/basic/index.html"));
            Assert.Equal(HttpStatusCode.OK, host.Status("/basic/index.html", "bob"));
            Assert.Equal(HttpStatusCode.OK, host.Status("/basic/index.html", "sue"));
            // The right user name with a wrong password is refused.
            Assert.Equal(HttpStatusCode.Unauthorized, host.Status("/basic/index.html", "bob", "bad"));
            Assert.Equal(HttpStatusCode.Unauthorized, host.Status("/basic/index.html", "eve"));

            // Takes the nonce from the server's Digest challenge so that the answers below can be
            // computed against it.
            string nonce = host.DigestNonce("/digest/index.html");
            const string uri = "/digest/index.html";
            // Each case is user name, password and expected status.
            foreach (string[] c in new[] { new[] { "dan", "pw", "200" }, new[] { "dan", "bad", "401" }, new[] { "eve", "pw", "401" } })
            {
                // Digest response without qop: MD5 of HA1, nonce and HA2, where HA1 is MD5 of
                // user:realm:password and HA2 is MD5 of GET:uri.
                string answer = WebHost.Md5(WebHost.Md5(c[0] + ":priv:" + c[1]) + ":" + nonce + ":" + WebHost.Md5("GET:" + uri));
                using (HttpWebResponse r = host.Get(uri, q => q.Headers["Authorization"] = "Digest username=\"" + c[0] + "\", realm=\"priv\", nonce=\""
                    + nonce + "\", uri=\"" + uri + "\", response=\"" + answer + "\""))
                    Assert.Equal(c[2], ((int)r.StatusCode).ToString());
            }
        }
    }
}
