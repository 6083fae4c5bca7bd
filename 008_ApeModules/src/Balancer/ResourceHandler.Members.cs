/*
 * Serves the balancer-manager page. Execute takes the proxy configuration and request context from
 * context.Items and applies any member edit in the query string through Update before rendering,
 * so the tables already show the new values. It then writes one status table per balancer and,
 * when a member was selected, a GET form that submits that member's settings back to the same
 * path. Any exception is logged and answered as a server error, and SignalRequestComplete runs in
 * every case.
 */
using System;
using System.Text;
using System.Web;
using Core;
using Http;
using Talvotra.Ape;

namespace Balancer
{
    partial class ResourceHandler
    {
        /// <summary>
        /// The balancer-manager page: each balancer with its settings and members; a member's
        /// form (b, w, lf, wr, rr, dw=Enable|Disable) changes the member.
        /// </summary>
        public override void Execute()
        {
            try
            {
                _log = _context.Items[EnvironmentKeys.RequestContextKey] as IRequestContext;
                _proxyConfig = _context.Items[EnvironmentKeys.ModProxyConfigKey] as ProxyConfig;
                // Without a proxy configuration, a new BalancerRegistry is used, so the page still
                // renders instead of failing.
                _balancers = _proxyConfig != null ? _proxyConfig.ProxyOptions : new BalancerRegistry();
                string raw = _context.Request.RawUrl;
                // The query string is cut off so that links and the form point at the bare path:
                // /balancer-manager?b=x gives /balancer-manager.
                _url = raw.IndexOf('?') < 0 ? raw : raw.Substring(0, raw.IndexOf('?'));
                var query = _context.Request.QueryString;
                BalancerPool pool = null;
                BalancerMember member = null;
                // The b value is lower-cased before the lookup, so it finds a pool only if Entries
                // holds that key in lower case. An unknown b leaves pool null, and nothing is
                // edited.
                if (query["b"] != null) _balancers.Entries.TryGetValue(query["b"].ToLowerInvariant(), out pool);
                // A member is matched by comparing its ToString text exactly; if several match,
                // the last one wins.
                if (pool != null && query["w"] != null)
                    foreach (BalancerMember m in pool.Members)
                        if (m.ToString() == query["w"]) member = m;
                if (member != null) Update(member, query);
                StringBuilder page = new StringBuilder("<html><head><title>Balancer Manager</title></head><body><h1>Load Balancer Manager</h1>");
                foreach (BalancerPool p in _balancers.Entries.Values)
                {
                    // Every value taken from configuration or the query is HTML-encoded before it
                    // enters the page.
                    page.AppendFormat("<hr/><h3>LoadBalancer Status for balancer://{0}</h3><table border=\"0\"><tr><th>StickySession</th><th>Nofailover</th><th>Maxattempts</th><th>LbMethod</th></tr><tr><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td></tr></table>",
                        Encode(p.Key), Encode(p.stickySessionId ?? "-"), p.failover ? "On" : "Off", p.maxAttempts, p.method);
                    page.Append("<table border=\"0\"><tr><th>Worker URL</th><th>Route</th><th>RouteRedir</th><th>Factor</th><th>Status</th><th>Busy</th><th>Errors</th><th>To</th><th>From</th><th>Time</th></tr>");
                    foreach (BalancerMember m in p.Members)
                        page.AppendFormat("<tr><td><a href=\"{0}?b={1}&amp;w={2}\">{3}</a></td><td>{4}</td><td>{5}</td><td>{6}</td><td>{7}</td><td>{8}</td><td>{9}</td><td>{10}</td><td>{11}</td><td>{12}</td></tr>",
                            Encode(_url), HttpUtility.UrlEncode(p.Key), HttpUtility.UrlEncode(m.ToString()), Encode(m.ToString()), Encode(m.Route), Encode(m.Redirect), m.LoadFactor,
                            StatusText(m), m.ActiveRequests, m.FailCount, m.GetSent(), m.GetReceived(), m.HasWorkerStats ? m.WorkerStatus.ToString() : "-");
                    page.Append("</table>");
                }
                if (member != null)
                {
                    page.AppendFormat("<hr/><h3>Edit worker settings for {0}</h3><form method=\"GET\" action=\"{1}\"><table>", Encode(member.ToString()), Encode(_url));
                    page.AppendFormat("<tr><td>Load factor:</td><td><input name=\"lf\" type=\"text\" value=\"{0}\"/></td></tr>", member.LoadFactor);
                    page.AppendFormat("<tr><td>Route:</td><td><input name=\"wr\" type=\"text\" value=\"{0}\"/></td></tr>", Encode(member.Route));
                    page.AppendFormat("<tr><td>Route Redirect:</td><td><input name=\"rr\" type=\"text\" value=\"{0}\"/></td></tr>", Encode(member.Redirect));
                    // The radio buttons are preset from the Disabled flag alone; InError has no
                    // effect on them.
                    bool disabled = (member.State & MatchFlags.Disabled) != 0;
                    page.AppendFormat("<tr><td>Status:</td><td>Disabled: <input name=\"dw\" value=\"Disable\" type=\"radio\"{0}/> Enabled: <input name=\"dw\" value=\"Enable\" type=\"radio\"{1}/></td></tr>",
                        disabled ? " checked" : "", disabled ? "" : " checked");
                    // The hidden w and b fields carry the selection, so submitting the form
                    // reaches Update for the same member.
                    page.AppendFormat("<tr><td colspan=\"2\"><input type=\"submit\" value=\"Submit\"/></td></tr></table><input type=\"hidden\" name=\"w\" value=\"{0}\"/><input type=\"hidden\" name=\"b\" value=\"{1}\"/></form>",
                        Encode(member.ToString()), Encode(pool.Key));
                }
                page.Append("</body></html>");
                _context.Response.ContentType = "text/html";
                _context.Response.Write(page.ToString());
            }
            catch (Exception e)
            {
                logMessage(ELogLevel.error, "balancer-manager: " + e.Message);
                logInternalServerError();
            }
            SignalRequestComplete();
        }

        private static void Update(BalancerMember member, System.Collections.Specialized.NameValueCollection query)
        {
            int factor;
            // lf is accepted only as an integer from 1 to 100, so 0, 150 or abc leave the load
            // factor unchanged.
            if (query["lf"] != null && int.TryParse(query["lf"], out factor) && factor >= 1 && factor <= 100) member.LoadFactor = factor;
            // wr and rr are applied whenever present, so an empty field sets an empty route or
            // redirect.
            if (query["wr"] != null) member.Route = query["wr"];
            if (query["rr"] != null) member.Redirect = query["rr"];
            // Disable adds the Disabled flag. Enable removes both Disabled and InError, so
            // enabling a member also clears its error state. Any other dw value changes nothing.
            if (query["dw"] == "Disable") member.Status = member.State | MatchFlags.Disabled;
            else if (query["dw"] == "Enable") member.Status = member.State & ~(MatchFlags.Disabled | MatchFlags.InError);
        }

        private static string StatusText(BalancerMember member)
        {
            // The flags are checked in the order Disabled, Stopped, InError, HotStandby, so a
            // member that is both disabled and in error shows Dis.
            MatchFlags state = member.State;
            if ((state & MatchFlags.Disabled) != 0) return "Dis";
            if ((state & MatchFlags.Stopped) != 0) return "Stop";
            if ((state & MatchFlags.InError) != 0) return "Err";
            return (state & MatchFlags.HotStandby) != 0 ? "Stby" : "Ok";
        }

        private static string Encode(string text)
        {
            // A null becomes an empty string, so a missing route or redirect renders as an empty
            // cell.
            return HttpUtility.HtmlEncode(text ?? "");
        }

        /// <summary>
        /// Logs the status and answers with its standard page.
        /// </summary>
        private void logMessage( HttpStatus status )
        {
            // Builds the standard page for the status with an empty detail and logs its status
            // line at error level. It then replaces any buffered output with that page.
            string statusLine, body;
            HttpResponses.BuildErrorResponse(status, _context.Request.Url.ToString(), _context.Request.HttpMethod, "", out statusLine, out body);
            logMessage(ELogLevel.error, statusLine);
            _context.Response.Clear();
            _context.Response.StatusCode = (int)status;
            _context.Response.Write(body);
        }
    }
}
