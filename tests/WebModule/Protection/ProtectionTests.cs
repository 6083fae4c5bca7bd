/*
 * Runs three request-protection modules end to end: each test writes httpd.conf and folder
 * .htaccess files into a fresh WebHost, starts it, then sends loopback requests and checks status
 * codes, bodies, headers and log files. The evasive tests count hits per page and per site within
 * an interval and expect 403 once a limit is passed, until the blocking period runs out. The
 * hotlink tests pull the signed links out of a served page and replay them as given, altered,
 * unsigned and expired. The antibot test drives a per-address rate rule and a user-agent rule with
 * an action page. Several checks sleep just past a configured expiry, so their timing matters.
 */
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Talvotra.Tests.WebModule.Protection
{
    /// <summary>
    /// evasive (DoS), antibot and hotlink protection through the host.
    /// </summary>
    public class ProtectionTests
    {
        [Fact]
        public void EvasiveBlocksAClientOverThePageCountForTheBlockingPeriodButNeverAWhitelistedOne()
        {
            using (WebHost host = new WebHost())
            {
                string logs = Path.Combine(host.Root, "dos");
                Directory.CreateDirectory(logs);
                // DOSPageCount 2 with DOSPageInterval 1 lets two hits on one page through within a
                // second and refuses the third; DOSSiteCount 50 is far above what the test sends,
                // so only the page limit trips. DOSBlockingPeriod 2 is what the sleep at the end
                // is measured against.
                host.WriteConf("LoadModule evasive_module modules/mod_evasive.so\nDOSHashTableSize 3097\nDOSPageCount 2\nDOSSiteCount 50\nDOSPageInterval 1\n"
                    + "DOSSiteInterval 1\nDOSBlockingPeriod 2\nDOSLogDir " + logs + "\nDOSEmailNotify root@localhost\nDOSSystemCommand \"touch " + logs + "/cmd-%s\"\n");
                host.Write("index.html", "index");
                host.Write("other.html", "other");
                // The whitelist lives in the folder's .htaccess; the 127.0.0. prefix covers the
                // loopback client, so requests under /free/ are expected to pass even while that
                // client is blocked elsewhere.
                host.Write("free/.htaccess", "DOSWhitelist 10.1.1.1 127.0.0.\n");
                host.Write("free/a.html", "free");
                host.Start();

                Assert.Equal("index", host.Body("/index.html"));
                Assert.Equal("index", host.Body("/index.html"));
                // Third hit on the same page inside one second: over DOSPageCount 2, so the client
                // is blocked.
                Assert.Equal(HttpStatusCode.Forbidden, host.Status("/index.html"));
                // The block belongs to the client, not the page: a page not requested before is
                // refused too while the period runs.
                Assert.Equal(HttpStatusCode.Forbidden, host.Status("/other.html"));
                // Five quick hits from the already blocked client on a whitelisted path all
                // succeed.
                for (int i = 0; i < 5; i++) Assert.Equal("free", host.Body("/free/a.html"));
                Assert.Contains("127.0.0.1 blocked /index.html", File.ReadAllText(Path.Combine(logs, "mod_evasive.log")));
                Assert.True(File.Exists(Path.Combine(logs, "cmd-127.0.0.1")));
                Assert.Contains("client 127.0.0.1 blocked", host.ErrorLog("client 127.0.0.1 blocked"));

                // 2.2 seconds is just past DOSBlockingPeriod 2, so the block has lapsed and the
                // page is served again.
                Thread.Sleep(2200);
                Assert.Equal("index", host.Body("/index.html"));
            }
        }

        [Fact]
        public void EvasiveCountsHitsOnTheSiteAndWorksOnlyWithAllFiveLimits()
        {
            using (WebHost host = new WebHost())
            {
                // Only four of the limits are set at server level; the .htaccess under /on/ adds
                // DOSBlockingPeriod, so the test expects blocking only in that folder.
                host.WriteConf("LoadModule evasive_module modules/mod_evasive.so\nDOSPageCount 10\nDOSSiteCount 3\nDOSPageInterval 10\nDOSSiteInterval 10\n");
                host.Write("a.html", "a");
                host.Write("on/.htaccess", "DOSBlockingPeriod 10\n");
                foreach (string name in new[] { "a", "b", "c", "d" }) host.Write("on/" + name + ".html", name);
                host.Start();

                // Five root hits exceed DOSSiteCount 3 yet are served, because the root lacks a
                // blocking period.
                for (int i = 0; i < 5; i++) Assert.Equal("a", host.Body("/a.html"));
                Assert.Equal("a", host.Body("/on/a.html"));
                Assert.Equal("b", host.Body("/on/b.html"));
                Assert.Equal("c", host.Body("/on/c.html"));
                // Three different pages under /on/ pass and a fourth, also different, is refused:
                // the site count of 3 tripped, not the page count of 10.
                Assert.Equal(HttpStatusCode.Forbidden, host.Status("/on/d.html"));
                // The root still serves after the block under /on/, as blocking is not active
                // there.
                Assert.Equal("a", host.Body("/a.html"));
            }
        }

        [Fact]
        public void HotlinkSignsLinksOfPagesAndRefusesUnsignedExpiredOrForeignRequests()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule hotlink_module modules/mod_hotlink.so\n");
                // HotlinkExpires 3 gives signed links a three-second life, which the closing sleep
                // outlasts. Paths ending in .jpg are protected with the signature in the query
                // string; ^/files/ uses Path mode, where it becomes a path segment. The agent deny
                // rule and referer allow rule are checked further down.
                host.Write(".htaccess", "HotlinkSignature s3cret\nHotlinkExpires 3\nHotlinkInvolveIP On\nHotlinkProtect \\.jpg$\nHotlinkProtect ^/files/ Path\n"
                    + "HotlinkDeny Agent BadBot\nHotlinkAllow Referer ^http://good\\.example/\n");
                // One protected image, one protected file and one unprotected page, so the test
                // sees which links get signed when the page is served.
                host.Write("page.aspx", "<%@ Page Language=\"C#\" %><html><body><img src=\"/img/a.jpg\"><a href=\"/files/doc.txt\">d</a><a href=\"/other.html\">o</a></body></html>");
                host.Write("img/a.jpg", "JPG");
                host.Write("files/doc.txt", "DOC");
                host.Start();

                string page = host.Body("/page.aspx");
                // Query-string form: ?HLB= followed by hex. An empty capture means the link was
                // not signed, which the NotEqual checks below reject.
                string image = Regex.Match(page, "src=\"(/img/a\\.jpg\\?HLB=[0-9a-f]+)\"").Groups[1].Value;
                // Path-mode form: an HLB= segment is inserted before the file name.
                string file = Regex.Match(page, "href=\"(/files/HLB=[0-9a-f]+/doc\\.txt)\"").Groups[1].Value;
                Assert.NotEqual("", image);
                Assert.NotEqual("", file);
                Assert.Contains("href=\"/other.html\"", page);

                Assert.Equal("JPG", host.Body(image));
                Assert.Equal("DOC", host.Body(file));
                Assert.Equal(HttpStatusCode.Forbidden, host.Status("/img/a.jpg"));
                Assert.Equal(HttpStatusCode.Forbidden, host.Status("/files/doc.txt"));
                // Flips the last hex digit of the signature (0 becomes 1, anything else becomes
                // 0), e.g. HLB=3fa2 turns into HLB=3fa0, so a link off by one character must be
                // refused.
                Assert.Equal(HttpStatusCode.Forbidden, host.Status(image.Substring(0, image.Length - 1) + (image.EndsWith("0") ? "1" : "0")));

                // An unsigned request is served when its Referer matches the HotlinkAllow pattern.
                Assert.Equal("JPG", WebHost.Body(host.Get("/img/a.jpg", r => r.Referer = "http://good.example/page")));
                // The agent rule wins over an allowed referer: BadBot/1.0 matches BadBot and is
                // refused.
                Assert.Equal(HttpStatusCode.Forbidden, host.Status("/img/a.jpg", r => { r.Referer = "http://good.example/page"; r.UserAgent = "BadBot/1.0"; }));
                Assert.Equal(HttpStatusCode.Forbidden, host.Status("/img/a.jpg", r => r.Referer = "http://evil.example/"));

                // 4.2 seconds is past HotlinkExpires 3, so the once-valid signed image link is now
                // refused.
                Thread.Sleep(4200);
                Assert.Equal(HttpStatusCode.Forbidden, host.Status(image));
            }
        }

        [Fact]
        public void HotlinkServesThePathLinksOfASubFoldersRule()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule hotlink_module modules/mod_hotlink.so\n");
                // The Path-mode rule sits in a subfolder's .htaccess while the image is one folder
                // deeper, so the signed segment must land in /sub/deep/.
                host.Write("sub/.htaccess", "HotlinkProtect \\.jpg$ Path\n");
                host.Write("sub/page.aspx", "<%@ Page Language=\"C#\" %><html><body><img src=\"/sub/deep/a.jpg\"></body></html>");
                host.Write("sub/deep/a.jpg", "JPG");
                host.Start();

                string image = Regex.Match(host.Body("/sub/page.aspx"), "src=\"(/sub/deep/HLB=[0-9a-f]+/a\\.jpg)\"").Groups[1].Value;
                Assert.NotEqual("", image);
                Assert.Equal("JPG", host.Body(image));
                Assert.Equal(HttpStatusCode.Forbidden, host.Status("/sub/deep/a.jpg"));
                // Putting a 0 in front of the signature changes its value, so the altered link
                // must be refused.
                Assert.Equal(HttpStatusCode.Forbidden, host.Status(image.Replace("HLB=", "HLB=0")));
            }
        }

        [Fact]
        public void AntibotRefusesAClientOverARuleRateForTheTimeoutAndRunsTheRuleAction()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule antibot_module modules/mod_antibot.so\n");
                // The first rule applies when REQUEST_URI contains /api/ and allows 3 hits per
                // address per second, then bans for 2 seconds; the second matches agents
                // containing scraper in any case, allows 1 hit per agent in 10 seconds and then
                // serves /slow.html instead. AntibotDebug On adds the X-Antibot-Debug-Hashes
                // header checked below.
                host.Write(".htaccess", "AntibotEngine On\nAntibotDebug On\nAntibotCond %{REQUEST_URI} /api/\nAntibotRule %{REMOTE_ADDR} 3 \"1 second\" [timeout=2 seconds]\n"
                    + "AntibotCond %{HTTP_USER_AGENT} scraper [NC]\nAntibotRule %{HTTP_USER_AGENT} 1 \"10 seconds\" [action=/slow.html]\n");
                host.Write("index.html", "index");
                host.Write("slow.html", "slow");
                host.Write("api/a.html", "api");
                // This subfolder turns the engine off, so its /api/ path is served even during a
                // ban.
                host.Write("off/.htaccess", "AntibotEngine Off\n");
                host.Write("off/api/a.html", "off");
                host.Start();

                // /index.html does not contain /api/, so it leaves the address counter alone.
                Assert.Equal("index", host.Body("/index.html"));
                // Debug format is key:value=count/limit; this first /api/ hit reads 1/3.
                Assert.Equal("%{REMOTE_ADDR}:127.0.0.1=1/3", host.Header("/api/a.html", "X-Antibot-Debug-Hashes"));
                Assert.Equal("api", host.Body("/api/a.html"));
                Assert.Equal("api", host.Body("/api/a.html"));
                // Fourth /api/ hit within the second: 4/3 is over the limit, so 403, and the
                // header adds the ban's end.
                using (HttpWebResponse response = host.Get("/api/a.html"))
                {
                    Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
                    Assert.StartsWith("%{REMOTE_ADDR}:127.0.0.1=4/3 banned until ", response.Headers["X-Antibot-Debug-Hashes"]);
                }
                // The ban only takes effect where the rule's condition matches, so non-/api/ pages
                // still serve.
                Assert.Equal("index", host.Body("/index.html"));
                Assert.Equal(HttpStatusCode.Forbidden, host.Status("/api/a.html"));
                Assert.Equal("off", host.Body("/off/api/a.html"));
                Assert.Contains("banned by rule %{REMOTE_ADDR}", File.ReadAllText(Path.Combine(host.Install, "mod_antibot.log")));
                // 2.2 seconds outlasts the 2-second timeout, so the ban is over.
                Thread.Sleep(2200);
                Assert.Equal("api", host.Body("/api/a.html"));

                // Scraper/1 matches scraper under [NC]: the first hit is within the limit of 1,
                // the second gets the action page, and Browser/1 is counted under its own key and
                // served normally.
                Assert.Equal("index", WebHost.Body(host.Get("/index.html", r => r.UserAgent = "Scraper/1")));
                Assert.Equal("slow", WebHost.Body(host.Get("/index.html", r => r.UserAgent = "Scraper/1")));
                Assert.Equal("index", WebHost.Body(host.Get("/index.html", r => r.UserAgent = "Browser/1")));
            }
        }
    }
}
