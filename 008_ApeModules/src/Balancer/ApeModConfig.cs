/*
 * Holds one scope's proxy settings and applies them per request. Directive handlers fill the lists
 * of pass, reverse-header, cookie and route rules, the no-proxy hosts, the balancer registry and
 * the boxed scalar settings, and Attach merges a more specific scope into it. Evaluate stores the
 * configuration in HttpContext.Items and, at the cache-resolve stage, sends the first matching
 * ProxyPass target to the forwarder through the EnvironmentKeys items. The header and cookie
 * helpers apply the reverse rules to backend responses, each list tried in the order Attach leaves
 * it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Core;
using Http;
using Talvotra.Ape;

namespace Balancer
{
    internal partial class ProxyConfig : IPolicy
    {
        /// <summary>
        /// Takes the more specific settings: set values override, its rules are tried first and
        /// its balancers replace the settings of same-named ones (the members are shared).
        /// </summary>
        public void Attach(Core.IPolicy parent)
        {
            // The parent must be a ProxyConfig; any other type makes the cast throw
            // InvalidCastException.
            ProxyConfig other = (ProxyConfig)parent;
            bufferSize.CopyFrom(other.bufferSize);
            maxBodySize.CopyFrom(other.maxBodySize);
            strictMode.CopyFrom(other.strictMode);
            timeoutSeconds.CopyFrom(other.timeoutSeconds);
            allowRedirects.CopyFrom(other.allowRedirects);
            logLevel.CopyFrom(other.logLevel);
            maxForwards.CopyFrom(other.maxForwards);
            preserveHost.CopyFrom(other.preserveHost);
            useCredentials.CopyFrom(other.useCredentials);
            // Inserting at index 0 puts the other scope's rules ahead of these, so first-match
            // loops such as Evaluate, MapHeader and GetProxyFor try them first.
            passRules.InsertRange(0, other.passRules);
            forwardRules.InsertRange(0, other.forwardRules);
            redirectRules.InsertRange(0, other.redirectRules);
            cookieRules.InsertRange(0, other.cookieRules);
            hostFilters.InsertRange(0, other.hostFilters);
            routeRules.InsertRange(0, other.routeRules);
            bypassHosts.InsertRange(0, other.bypassHosts);
            foreach (KeyValuePair<string, BalancerPool> pair in other.proxyOptions.Entries)
            {
                // Each balancer is rebuilt from the other scope's pool, and when this scope
                // already names the same balancer its members are put in front of the new pool's
                // list.
                BalancerPool pool = new BalancerPool(pair.Value), mine;
                if (proxyOptions.Entries.TryGetValue(pair.Key, out mine)) pool.Members.InsertRange(0, mine.Members);
                // The rebuilt pool replaces any entry of that name, so its settings come from the
                // other scope.
                proxyOptions.Entries[pair.Key] = pool;
            }
        }

        public string Describe(bool html)
        {
            // Lists pass rules, then the three reverse-rule lists under their directive names,
            // then every balancer member.
            StringBuilder text = new StringBuilder();
            foreach (PassRule rule in passRules) text.AppendLine(rule.ToString());
            foreach (ForwardRule rule in forwardRules) text.AppendLine(rule.FormatCookieHeader("ProxyPassReverse"));
            foreach (ForwardRule rule in redirectRules) text.AppendLine(rule.FormatCookieHeader("ProxyPassReverseCookiePath"));
            foreach (ForwardRule rule in cookieRules) text.AppendLine(rule.FormatCookieHeader("ProxyPassReverseCookieDomain"));
            foreach (BalancerPool pool in proxyOptions.Entries.Values)
                foreach (BalancerMember member in pool.Members) member.AppendTo(text);
            // In HTML mode the text is encoded first and each line feed becomes a <br/> tag.
            return html ? System.Web.HttpUtility.HtmlEncode(text.ToString()).Replace("\n", "<br/>") : text.ToString();
        }

        /// <summary>
        /// Leaves this configuration in the request items (the forwarder and the balancer manager
        /// read it); at the cache lookup, before the core looks for a missing file, a matching ProxyPass hands the
        /// request to the forwarder.
        /// </summary>
        public Core.Verdict Evaluate(Core.IRequestContext context)
        {
            // A request already in error goes to HandleError and the configuration is not stored.
            if (context.HasError()) return HandleError(context);
            System.Web.HttpContext http = System.Web.HttpContext.Current;
            // Stored on every call before the stage check, so later stages and the forwarder find
            // this configuration even when no rule proxies the request.
            http.Items[EnvironmentKeys.ModProxyConfigKey] = this;
            // Pass rules are only tried at the ResolveRequestCache stage; other stages continue
            // untouched.
            if (((Ape.Web.RequestContext)context).State2 != CachePolicyFlags.ResolveRequestCache) return Verdict.Continue;
            string raw = context.Request.RawUrl;
            // The query is split off so rules see the path only and it is appended to the target
            // unchanged: "/app/x?a=1" gives path "/app/x" and query "?a=1".
            int q = raw.IndexOf('?');
            string path = q < 0 ? raw : raw.Substring(0, q), query = q < 0 ? "" : raw.Substring(q);
            foreach (PassRule rule in passRules)
            {
                string url;
                if (rule.Pattern != null)
                {
                    Match match = rule.Pattern.Match(path);
                    if (!match.Success) continue;
                    url = rule.IsNegated ? null : match.Result(rule.Target);
                }
                else
                {
                    if (!path.StartsWith(rule.Name, StringComparison.Ordinal)) continue;
                    url = rule.IsNegated ? null : rule.Target + path.Substring(rule.Name.Length);
                }
                // A matching "!" rule ends the search without proxying, so later rules cannot
                // claim the path.
                if (url == null) return Verdict.Continue;
                // The first matching rule wins: its URL and the rule itself go into the items and
                // the handler type is switched to the forwarder.
                http.Items[EnvironmentKeys.ProxyUrlKey] = url + query;
                http.Items[EnvironmentKeys.ProxyPassRuleKey] = rule;
                context.Log(ELogLevel.debug, this, "proxy {0} to {1}", path, url + query);
                context.SetHandlerType(EHandlerType.AhttpdProcessor);
                return Verdict.Continue;
            }
            return Verdict.Continue;
        }

        /// <summary>
        /// One ProxyPass (match: ProxyPassMatch) line: path or pattern, target URL or "!", then
        /// key=value parameters, which go to the balancer the target names.
        /// </summary>
        public void SetProxyPass(string value, bool match)
        {
            List<string> values = new List<string>();
            ServerTools.ExtractQuotedValues(value, values);
            if (values.Count < 2) throw new ArgumentException("ProxyPass needs a path and a URL");
            PassRule rule = new PassRule(values, match);
            rule.Name = values[0];
            rule.Target = values[1];
            // A target of "!" marks a rule that stops proxying for its path; Target still holds
            // "!".
            rule.IsNegated = values[1] == "!";
            rule.IsCaseSensitive = true;
            // Only ProxyPassMatch compiles the path as a pattern; otherwise Pattern stays null and
            // Evaluate uses a prefix test.
            if (match) rule.Pattern = new Regex(values[0], RegexOptions.Compiled);
            for (int i = 2; i < values.Count; i++)
            {
                int eq = values[i].IndexOf('=');
                // A parameter needs a key before its "=" and a target IsBalancerUrl accepts;
                // "timeout=5" applies key "timeout" and value "5" to that balancer, created if
                // missing, and any returned error string throws.
                string error = eq <= 0 || !BalancerSettings.IsBalancerUrl(rule.Target) ? "bad parameter " + values[i]
                    : proxyOptions.GetOrCreate(rule.Target).ApplyParameter(values[i].Substring(0, eq), values[i].Substring(eq + 1));
                if (error != null) throw new ArgumentException(error);
            }
            // The rule is added only once all parameters applied without error.
            AddPassRule(rule);
        }

        /// <summary>
        /// BalancerMember balancer://name url [key=value ...].
        /// </summary>
        public bool AddBalancerMember(List<string> arguments)
        {
            // Returns false rather than throwing when arguments are too few or the first is not a
            // balancer URL.
            if (arguments.Count < 2 || !BalancerSettings.IsBalancerUrl(arguments[0])) return false;
            BalancerSettings.BalancerMember settings = new BalancerSettings.BalancerMember();
            // Every parameter goes into a separate settings object first, so an error throws
            // before any member is added.
            for (int i = 2; i < arguments.Count; i++)
            {
                int eq = arguments[i].IndexOf('=');
                string error = eq <= 0 ? "Unknown parameter" : settings.ApplyParameter(arguments[i].Substring(0, eq), arguments[i].Substring(eq + 1));
                if (error != null) throw new ArgumentException(error);
            }
            proxyOptions.GetOrCreate(arguments[0]).AddMember(arguments[1].TrimEnd('/')).Apply(settings);
            return true;
        }

        /// <summary>
        /// The ProxyRemote proxy of the first rule matching the URL, or null.
        /// </summary>
        public System.Net.WebProxy GetProxyFor(string url)
        {
            // Rules are tried in list order; the first whose IsBypassed returns true supplies the
            // proxy.
            foreach (RouteRule rule in routeRules)
                if (rule.IsBypassed(url)) return rule.Proxy;
            return null;
        }

        /// <summary>
        /// True for a host NoProxy names.
        /// </summary>
        public bool IsLocalAddress(string host)
        {
            // Null entries stored by AddBypassHost are skipped.
            foreach (IPatternMatcher matcher in bypassHosts)
                if (matcher != null && matcher.Matches(host)) return true;
            return false;
        }

        /// <summary>
        /// ProxyPassReverse on the backend's Location header.
        /// </summary>
        public bool IsLocalAppContext(System.Net.HttpWebResponse response, System.Web.HttpContext context)
        {
            return MapHeader(response, "Location", context);
        }

        /// <summary>
        /// ProxyPassReverse on the backend's Content-Location and URI headers.
        /// </summary>
        public bool IsLocalHostedResource(System.Net.HttpWebResponse response, System.Web.HttpContext context)
        {
            // The non-short-circuit | rewrites both headers even when the first succeeds; the
            // result is true if either changed.
            return MapHeader(response, "Content-Location", context) | MapHeader(response, "URI", context);
        }

        private bool MapHeader(System.Net.HttpWebResponse response, string name, System.Web.HttpContext context)
        {
            string value = response.Headers[name];
            // A missing or empty header is left alone and reports no change.
            if (string.IsNullOrEmpty(value)) return false;
            foreach (ForwardRule rule in forwardRules)
            {
                // The first rule that returns a mapped URL rewrites the header; the rest are not
                // tried.
                string mapped = rule.BuildForwardUrl(value, context);
                if (mapped == null) continue;
                response.Headers.Set(name, mapped);
                return true;
            }
            return false;
        }

        /// <summary>
        /// ProxyPassReverseCookieDomain and ProxyPassReverseCookiePath on one Set-Cookie value.
        /// </summary>
        public string MapCookie(string cookie)
        {
            string[] parts = cookie.Split(';');
            // Index 0 is the cookie's own name=value and is never rewritten; attributes without
            // "=", such as HttpOnly, pass through.
            for (int i = 1; i < parts.Length; i++)
            {
                string part = parts[i].Trim();
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                string name = part.Substring(0, eq).Trim().ToLowerInvariant(), value = part.Substring(eq + 1);
                // Domain values go through cookieRules and Path values through redirectRules;
                // other attributes are left as they are.
                List<ForwardRule> rules = name == "domain" ? cookieRules : name == "path" ? redirectRules : null;
                if (rules == null) continue;
                // Every rule in the list is applied in turn, each to the previous result, unlike
                // the first-match header rules.
                foreach (ForwardRule rule in rules) value = rule.RewriteUrl(value);
                // The attribute keeps its original name case and gets a leading space, e.g.
                // "sid=1;Path=/app" with a path rule "/app" to "/" becomes "sid=1; Path=/".
                parts[i] = " " + part.Substring(0, eq) + "=" + value;
            }
            return string.Join(";", parts);
        }
        RequestPhase ownerModule;
        string moduleName;
        string description;
        readonly BalancerRegistry proxyOptions;
        readonly List<PassRule> passRules;
        readonly List<ForwardRule> forwardRules;
        readonly List<ForwardRule> redirectRules;
        readonly List<ForwardRule> cookieRules;
        readonly List<HostFilter> hostFilters;
        readonly List<RouteRule> routeRules;
        readonly List<IPatternMatcher> bypassHosts;

        /// <summary>
        /// Each scalar setting sits in a box so Attach can merge it with CopyFrom.
        /// </summary>
        readonly IntBox bufferSize = new IntBox(1024);
        readonly IntBox maxBodySize = new IntBox(4096);
        readonly BoolBox strictMode = new BoolBox(false);
        readonly IntBox timeoutSeconds = new IntBox(300);
        readonly BoolBox allowRedirects = new BoolBox(false);
        readonly ObjectBox logLevel = new ObjectBox(Priority.Normal);
        IntBox maxForwards = new IntBox(10);
        BoolBox preserveHost = new BoolBox(true);
        BoolBox useCredentials = new BoolBox(false);

        public RequestPhase OwnerModule
        {
            get
            {
                return ownerModule;
            }
            set
            {
                ownerModule = value;
            }
        }

        public string ModuleName
        {
            get
            {
                return moduleName;
            }
            set
            {
                moduleName = value;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        public int BufferSize
        {
            get
            {
                return bufferSize.Value;
            }
            set
            {
                bufferSize.Value = value;
            }
        }

        public int MaxBodySize
        {
            get
            {
                return maxBodySize.Value;
            }
            set
            {
                maxBodySize.Value = value;
            }
        }

        public bool StrictMode
        {
            get
            {
                return strictMode.Value;
            }
            set
            {
                strictMode.Value = value;
            }
        }

        public int TimeoutSeconds
        {
            get
            {
                return timeoutSeconds.Value;
            }
            set
            {
                timeoutSeconds.Value = value;
            }
        }

        public bool AllowRedirects
        {
            get
            {
                return allowRedirects.Value;
            }
            set
            {
                allowRedirects.Value = value;
            }
        }

        public Priority LogLevel
        {
            get
            {
                // The box holds an object, so the getter casts it back to Priority.
                return (Priority)logLevel.Value;
            }
            set
            {
                logLevel.Value = value;
            }
        }

        public BalancerRegistry ProxyOptions
        {
            get
            {
                return proxyOptions;
            }
        }

        public int MaxForwards
        {
            get
            {
                return maxForwards.Value;
            }
            set
            {
                maxForwards.Value = value;
            }
        }

        public bool PreserveHost
        {
            get
            {
                return preserveHost.Value;
            }
            set
            {
                preserveHost.Value = value;
            }
        }

        public bool UseCredentials
        {
            get
            {
                return useCredentials.Value;
            }
            set
            {
                useCredentials.Value = value;
            }
        }

        /// <summary>
        /// Defaults (in the boxes, unset so that a scope's own values win in the merge): 1024
        /// buffer, 4096 body limit, 300 s timeout, at most 10 forwards, host preserved, redirects
        /// and credentials off.
        /// </summary>
        public ProxyConfig()
        {
            proxyOptions = new BalancerRegistry();
            passRules = new List<PassRule>();
            forwardRules = new List<ForwardRule>();
            redirectRules = new List<ForwardRule>();
            cookieRules = new List<ForwardRule>();
            hostFilters = new List<HostFilter>();
            routeRules = new List<RouteRule>();
            bypassHosts = new List<IPatternMatcher>();
        }

        public override string ToString()
        {
            return ProxyModule.ModuleName;
        }

        /// <summary>
        /// Returns Continue whether or not the context carries an error.
        /// </summary>
        static Verdict HandleError(IRequestContext context)
        {
            if (context.HasError())
            {
                gj.bkn(context);
            }
            return Verdict.Continue;
        }

        public void AddPassRule(PassRule rule)
        {
            // Null rules are ignored here and in the other Add...Rule methods below.
            if (null != rule)
            {
                passRules.Add(rule);
            }
        }

        public void AddForwardRule(ForwardRule rule)
        {
            if (null != rule)
            {
                forwardRules.Add(rule);
            }
        }

        public void AddRedirectRule(ForwardRule rule)
        {
            if (null != rule)
            {
                redirectRules.Add(rule);
            }
        }

        public void AddCookieRule(ForwardRule rule)
        {
            if (null != rule)
            {
                cookieRules.Add(rule);
            }
        }

        public void AddRouteRule(RouteRule rule)
        {
            if (null != rule)
            {
                routeRules.Add(rule);
            }
        }

        public void AddBypassHost(string host)
        {
            // Unlike the rule adders this stores whatever HandlerFactory returns, null included;
            // IsLocalAddress skips null entries.
            bypassHosts.Add(HandlerFactory.Create(host));
        }
    }

    /// <summary>
    /// Names of HttpContext.Items entries; Evaluate uses ModProxyConfigKey, ProxyUrlKey and
    /// ProxyPassRuleKey to pass on the configuration, target URL and matching rule.
    /// </summary>
    class EnvironmentKeys
    {
        public static readonly string RequestContextKey = "APE_REQUEST_CONTEXT";
        public static readonly string ModProxyConfigKey = "APE_MOD_PROXY_CONFIG";
        public static readonly string ProxyUrlKey = "APE_PROXY_URL";
        public static readonly string ProxyPassRuleKey = "APE_PROXY_PASS_RULE";
        public static readonly string ProxyForwardKey = "APE_PROXY_FORWARD";
        public static readonly string ProxyMaxForwardsKey = "APE_PROXY_MAX_FORWARDS";
        public static readonly string ProxyCredentialKey = "APE_PROXY_CREDENTIAL";
        public static readonly string ModProxyConfigExtraKey = "APE_MOD_PROXY_CONFIG_EXTRA";
    }
}
