using System.Net;
using Xunit;

namespace Talvotra.Tests.WebModule.Proxy
{
    /// <summary>
    /// mod_proxy, balancers and balancer-manager through the host, with backends on loopback ports.
    /// </summary>
    public class ProxyTests
    {
        /// <summary>
        /// Put at the head of each configuration so mod_proxy is loaded before the proxy directives
        /// that follow it.
        /// </summary>
        const string Load = "LoadModule proxy_module modules/mod_proxy.so\n";

        [Fact]
        public void ProxyPassForwardsAndMapsLocationAndCookiesBack()
        {
            // Besides echoing the target, this backend answers /moved with a 302 to its own
            // address and /cookie with a cookie for backend.local, giving the reverse-mapping
            // directives something to rewrite.
            using (Backend backend = new Backend("b1", head =>
            {
                string target = Backend.Target(head);
                if (target == "/moved") return Backend.Ok("", "Location: http://127.0.0.1:" + Backend.Header(head, "Host").Split(':')[1] + "/there\r\n", "302 Found");
                if (target == "/cookie") return Backend.Ok("c", "Set-Cookie: a=1; domain=backend.local; path=/\r\n");
                return Backend.Ok("b1 " + target);
            }))
            using (WebHost host = new WebHost())
            {
                host.WriteConf(Load + "ProxyPass /app/ " + backend.Url + "/\nProxyPassReverse /app/ " + backend.Url + "/\n"
                    + "ProxyPassReverseCookieDomain backend.local 127.0.0.1\nProxyPassReverseCookiePath / /app/\nProxyPreserveHost Off\n");
                host.Start();

                // The /app/ prefix is replaced by the backend's "/" and the query is kept, so the
                // backend sees "/hello?x=1".
                HttpWebResponse response = host.Get("/app/hello?x=1");
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("b1 /hello?x=1", WebHost.Body(response));
                Assert.Equal("127.0.0.1:" + backend.Port, Backend.Header(backend.Heads[0], "Host"));
                Assert.Equal("127.0.0.1", Backend.Header(backend.Heads[0], "X-Forwarded-For"));

                // ProxyPassReverse maps the backend's Location back under /app/ on the host.
                response = host.Get("/app/moved");
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                // Mono's host gives the Host header without its port.
                Assert.Equal("http://127.0.0.1/app/there", response.Headers["Location"]);

                response = host.Get("/app/cookie");
                // Both cookie attributes have been rewritten; the value a=1 is passed on
                // unchanged.
                Assert.Equal("a=1; domain=127.0.0.1; path=/app/", response.Headers["Set-Cookie"]);
            }
        }

        [Fact]
        public void ProxyPassAndTheBalancerAnswerWithAnErrorDocumentFor404Set()
        {
            using (Backend backend = new Backend("b1"))
            using (WebHost host = new WebHost())
            {
                // The balancer member is declared outside a Proxy section, naming the balancer as
                // its first argument.
                host.WriteConf(Load + "ProxyPass /api/ " + backend.Url + "/\nProxyPass /lb/ balancer://c/\nBalancerMember balancer://c " + backend.Url + "\n");
                // The proxied paths must still give the backend's answer while a request no
                // ProxyPass covers gets the error document.
                host.Write(".htaccess", "ErrorDocument 404 /missing.html\n");
                host.Write("missing.html", "missing");
                host.Start();

                Assert.Equal("b1 /x host=127.0.0.1", host.Body("/api/x"));
                Assert.Equal("b1 /y host=127.0.0.1", host.Body("/lb/y"));
                using (HttpWebResponse response = host.Get("/none.html"))
                {
                    Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
                    Assert.Equal("missing", WebHost.Body(response));
                }
            }
        }

        [Fact]
        public void ExclusionsPatternsRemoteProxiesAndBackendFailures()
        {
            // The tests expect 502 from this port, here as /down/.
            int dead = Backend.DeadPort();
            using (Backend backend = new Backend("b1"))
            using (Backend remote = new Backend("remote"))
            using (Backend slow = new Backend("slow", head => { System.Threading.Thread.Sleep(4000); return Backend.Ok("late"); }))
            using (WebHost host = new WebHost())
            {
                // The "!" exclusion is listed before the broader /app/ mapping because the first
                // matching ProxyPass wins. ProxyPassMatch turns /img/logo.png into /images/logo
                // via $1. ProxyRemote * sends forwards through the remote backend except for
                // NoProxy hosts. ProxyTimeout 1 is far below the slow backend's 4 s sleep.
                host.WriteConf(Load + "ProxyPass /app/skip !\nProxyPass /app/ " + backend.Url + "/\n"
                    + "ProxyPassMatch ^/img/(.*)\\.png$ " + backend.Url + "/images/$1\n"
                    + "<Location /far/>\nProxyPreserveHost Off\nProxyPass /far/ http://far.test/\n</Location>\nProxyPass /near/ http://near.test/\nProxyRemote * " + remote.Url + "\nNoProxy near.test\n"
                    + "<Location /v6/>\nProxyPreserveHost Off\nProxyPass /v6/ http://[2001:db9::1]/\nNoProxy 2001:db8::/32\n</Location>\n"
                    + "ProxyPass /down/ http://127.0.0.1:" + dead + "/\n"
                    + "ProxyTimeout 1\n<Location /slow/>\nProxyPass /slow/ " + slow.Url + "/\n</Location>\n");
                host.Start();

                Assert.Equal("b1 /x host=127.0.0.1", host.Body("/app/x"));
                // The excluded path is served locally, where no such file exists.
                Assert.Equal(HttpStatusCode.NotFound, host.Status("/app/skip/x"));
                Assert.StartsWith("b1 /images/logo ", host.Body("/img/logo.png"));
                // Through ProxyRemote (the host is not resolved); near.test is reached directly and
                // does not resolve.
                Assert.StartsWith("remote http://far.test/y ", host.Body("/far/y"));
                Assert.Equal(HttpStatusCode.BadGateway, host.Status("/near/y"));
                // Only the /far/ request went through the remote backend; /near/ was attempted
                // directly.
                Assert.Single(remote.Heads);
                // 2001:db9::1 lies outside the NoProxy network, so it goes through ProxyRemote.
                Assert.StartsWith("remote http://[2001:db9::1]/y ", host.Body("/v6/y"));
                // Nothing answers on the unreachable port, so the host reports Bad Gateway.
                Assert.Equal(HttpStatusCode.BadGateway, host.Status("/down/"));
                System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
                Assert.Equal(HttpStatusCode.BadGateway, host.Status("/slow/"));
                // The 3.5 s bound shows the host gave up near its one-second timeout instead of
                // waiting the backend's 4 s.
                Assert.True(watch.ElapsedMilliseconds < 3500);
            }
        }
    
        /// <summary>
        /// Counts bodies starting with the name followed by a space, so the whole name must match;
        /// setup can change each request, e.g. add a cookie.
        /// </summary>
        static int Count(WebHost host, string path, string name, int requests, System.Action<HttpWebRequest> setup = null)
        {
            int hits = 0;
            for (int i = 0; i < requests; i++)
                if (WebHost.Body(host.Get(path, setup)).StartsWith(name + " ")) hits++;
            return hits;
        }

        [Fact]
        public void BalancerSpreadsRequestsByLoadFactorKeepsStickySessionsAndSkipsFailedMembers()
        {
            int dead = Backend.DeadPort();
            using (Backend b1 = new Backend("b1"))
            using (Backend b2 = new Backend("b2"))
            using (WebHost host = new WebHost())
            {
                // In rq b1 has twice b2's load factor and routes are matched against the ROUTEID
                // cookie. In fo the unreachable member is listed first; nf sets nofailover=On.
                host.WriteConf(Load + "<Proxy balancer://rq>\nBalancerMember " + b1.Url + " loadfactor=2 route=one\nBalancerMember " + b2.Url + " route=two\n</Proxy>\n"
                    + "ProxyPass /rq/ balancer://rq/ lbmethod=byrequests stickysession=ROUTEID\n"
                    + "<Proxy balancer://fo>\nBalancerMember http://127.0.0.1:" + dead + "\nBalancerMember " + b1.Url + "\n</Proxy>\nProxyPass /fo/ balancer://fo/ lbmethod=byrequests\n"
                    + "BalancerMember balancer://nf http://127.0.0.1:" + dead + "\nBalancerMember balancer://nf " + b2.Url + "\nProxyPass /nf/ balancer://nf/ lbmethod=byrequests nofailover=On\n"
                    + "LoadModule info_module modules/mod_info.so\n<Location /server-info>\nSetHandler server-info\n</Location>\n");
                host.Start();

                Assert.Equal("b1 /x?a=1 host=127.0.0.1", host.Body("/rq/x?a=1"));
                // The first request above went to b1, so with it six requests give b1 four and b2
                // two, the 2:1 load factors.
                Assert.Equal(4, 1 + Count(host, "/rq/x", "b1", 5));
                // The part of ROUTEID after the dot, "two", names b2's route, so every request
                // sticks to b2.
                Assert.Equal(3, Count(host, "/rq/x", "b2", 3, r => r.Headers["Cookie"] = "ROUTEID=abc.two"));

                // The unreachable first member is skipped, so all three reach b1.
                Assert.Equal(3, Count(host, "/fo/x", "b1", 3));

                // With nofailover the failing member's request is not retried elsewhere; the next
                // two both reach b2.
                Assert.Equal(HttpStatusCode.BadGateway, host.Status("/nf/x"));
                Assert.Equal(2, Count(host, "/nf/x", "b2", 2));
                // server-info lists the nf member with its default load factor of 1.
                Assert.Contains("BalancerMember nf http://127.0.0.1:" + dead + "  loadfactor=1<br/>", host.Body("/server-info"));
            }
        }

        [Fact]
        public void TrafficRandomAndResponseTimeMethods()
        {
            using (Backend b1 = new Backend("b1"))
            using (Backend b2 = new Backend("b2", head => Backend.Ok("b2 " + new string('x', 2000))))
            using (Backend slow = new Backend("slow", head => { System.Threading.Thread.Sleep(300); return Backend.Ok("slow "); }))
            using (WebHost host = new WebHost())
            {
                host.WriteConf(Load + "ProxyPass /t/ balancer://t/ lbmethod=bytraffic\nBalancerMember balancer://t " + b1.Url + "\nBalancerMember balancer://t " + b2.Url + "\n"
                    + "ProxyPass /r/ balancer://r/ lbmethod=random\nBalancerMember balancer://r " + b1.Url + "\nBalancerMember balancer://r " + b2.Url + "\n"
                    + "BalancerMember balancer://l " + slow.Url + "\nBalancerMember balancer://l " + b1.Url + "\nProxyPass /l/ balancer://l/ lbmethod=byresponsetime\n");
                host.Start();

                // b2 answers 2000 bytes, b1 a few: after one request each, b1 takes the rest.
                Assert.Equal(5, Count(host, "/t/x", "b1", 6));
                // The range only rules out all or none of the twenty requests going to b1.
                int random = Count(host, "/r/x", "b1", 20);
                Assert.InRange(random, 1, 19);
                // Both start at the same time; once slow has answered slowly, b1 takes the rest.
                Assert.Equal(5, Count(host, "/l/x", "b1", 6));
            }
        }

        [Fact]
        public void BalancerManagerListsMembersAndItsFormDisablesOne()
        {
            using (Backend b1 = new Backend("b1"))
            using (Backend b2 = new Backend("b2"))
            using (WebHost host = new WebHost())
            {
                host.WriteConf(Load + "<Proxy balancer://mc>\nBalancerMember " + b1.Url + " route=r1\nBalancerMember " + b2.Url + "\n</Proxy>\nProxyPass /mc/ balancer://mc/ lbmethod=byrequests\n"
                    + "<Location /balancer-manager>\nSetHandler balancer-manager\n</Location>\n");
                host.Start();

                // Equal load factors under byrequests split two requests one each.
                Assert.Equal(1, Count(host, "/mc/x", "b1", 2));
                HttpWebResponse response = host.Get("/balancer-manager");
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                string page = WebHost.Body(response);
                Assert.Contains("balancer://mc", page);
                // b1's row shows its route r1, load factor 1 and status Ok.
                Assert.Contains(">" + b1.Url + "</a></td><td>r1</td><td></td><td>1</td><td>Ok</td>", page);
                Assert.Contains(">" + b2.Url + "</a>", page);
                Assert.Contains("<td>ByRequests</td>", page);

                // The form fields name the balancer (b) and member (w) and set load factor 5,
                // route r9 and the Disable action; the returned page already shows the change.
                page = host.Body("/balancer-manager?b=mc&w=" + WebUtility.UrlEncode(b1.Url) + "&lf=5&wr=r9&dw=Disable");
                Assert.Contains(">" + b1.Url + "</a></td><td>r9</td><td></td><td>5</td><td>Dis</td>", page);
                Assert.Contains("name=\"lf\" type=\"text\" value=\"5\"", page);
                // A disabled member gets none of the requests.
                Assert.Equal(0, Count(host, "/mc/x", "b1", 3));

                host.Body("/balancer-manager?b=mc&w=" + WebUtility.UrlEncode(b1.Url) + "&dw=Enable");
                // Enabled again with load factor 5 against b2's 1, b1 takes five of six.
                Assert.Equal(5, Count(host, "/mc/x", "b1", 6));
            }
        }
    }
}
