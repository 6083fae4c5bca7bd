/*
 * Declares the proxy and balancer directives and applies each parsed occurrence to a ProxyConfig.
 * Build returns a new ProxyConfig, and HandleDirective casts its policy argument to ProxyConfig,
 * so it expects an object Build created. HandleDirective dispatches on the directive name to a
 * small static or instance helper, or sets a ProxyConfig property directly. A false result means
 * an unknown directive or arguments that could not be applied. The remote-proxy and NoProxy
 * helpers also log the reason through the logger taken in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Talvotra.Ape;
using Core;

namespace Balancer
{
    internal class ProxyModule : IRuleSet
    {
        public ProxyModule()
        {
            // The logger is used only by SetProxyRemote and SetNoProxy to report arguments they
            // could not apply.
            _logger = Ape.Web.ApeModuleHost.Instance;
            const FileAccessFlags all = FileAccessFlags.All;
            const EAllowOverride info = EAllowOverride.FileInfo;
            // Each option pairs a name with the argument shape its ContentCategory names, access
            // flags All and override FileInfo; the last string is help text.
            _init = new ApeOption[] {
                new ApeOption("ProxyPass", ContentCategory.RawArgs, all, info, "Maps a path to a backend URL or balancer: ProxyPass path url|! [key=value]"),
                new ApeOption("ProxyPassMatch", ContentCategory.RawArgs, all, info, "ProxyPass with a regular expression: ProxyPassMatch regex url|!"),
                new ApeOption("ProxyPassReverse", ContentCategory.Take2, all, info, "Maps backend Location, Content-Location and URI headers back: ProxyPassReverse path url"),
                new ApeOption("ProxyPassReverseCookieDomain", ContentCategory.Take2, all, info, "Maps the domain of backend cookies: internal public"),
                new ApeOption("ProxyPassReverseCookiePath", ContentCategory.Take2, all, info, "Maps the path of backend cookies: internal public"),
                new ApeOption("ProxyRemote", ContentCategory.Take2, all, info, "Forward proxy for URLs starting with a prefix (or *)"),
                new ApeOption("ProxyRemoteMatch", ContentCategory.Take2, all, info, "Forward proxy for URLs matching a regular expression"),
                new ApeOption("NoProxy", ContentCategory.Iterate, all, info, "Hosts reached directly, without ProxyRemote"),
                new ApeOption("BalancerMember", ContentCategory.TakeOneOrMore, all, info, "Adds a member to a balancer: BalancerMember balancer://name url [key=value]"),
                new ApeOption("ProxyPreserveHost", ContentCategory.Flag, all, info, "Passes the client's Host header to the backend"),
                new ApeOption("ProxyTimeout", ContentCategory.Take1, all, info, "Backend timeout in seconds"),
                new ApeOption("ProxyIOBufferSize", ContentCategory.Take1, all, info, "Buffer size of the body copy"),
                new ApeOption("ProxyMaxForwards", ContentCategory.Take1, all, info, "Max-Forwards sent to the backend"),
            };
        }

        public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit)
        {
            // Throws InvalidCastException if the policy is not a ProxyConfig.
            ProxyConfig config = (ProxyConfig)policy;
            // The case labels are lowercase while the option names in _init are mixed case, so a
            // directive matches only when its name arrives lowercased.
            switch (directive)
            {
                case "proxypass":
                    return SetProxyPass(config, arguments);
                case "proxypassmatch":
                    // Only the first argument is passed, with a second argument of true; any
                    // further arguments are ignored.
                    config.SetProxyPass(arguments[0], true);
                    return true;
                case "proxypassreverse":
                    // The rule gets the URL (second argument) first and the path (first argument)
                    // second.
                    config.AddForwardRule(new ForwardRule(arguments[1], arguments[0]));
                    return true;
                case "proxypassreversecookiepath":
                    // The cookie path goes through SetDirBestMatch to a redirect rule, and the
                    // cookie domain through SetDirRxMatch to a cookie rule; both return false
                    // unless exactly two arguments were given.
                    return SetDirBestMatch(config, arguments);
                case "proxypassreversecookiedomain":
                    return SetDirRxMatch(config, arguments);
                case "proxyremote":
                    return SetProxyRemote(config, arguments, false);
                case "proxyremotematch":
                    return SetProxyRemote(config, arguments, true);
                case "noproxy":
                    return SetNoProxy(config, arguments);
                case "balancermember":
                    return config.AddBalancerMember(arguments);
                case "proxypreservehost":
                    // The comparison ignores case, so "On" or "ON" enables the setting and any
                    // other value disables it.
                    config.PreserveHost = string.Compare(arguments[0], "on", true) == 0;
                    return true;
                case "proxytimeout":
                    // int.Parse throws FormatException or OverflowException for bad text, and
                    // nothing here catches it; the same holds for the two numeric settings below.
                    config.TimeoutSeconds = int.Parse(arguments[0]);
                    return true;
                case "proxyiobuffersize":
                    config.BufferSize = int.Parse(arguments[0]);
                    return true;
                case "proxymaxforwards":
                    config.MaxForwards = int.Parse(arguments[0]);
                    return true;
            }
            // Reached only for a name with no case label.
            return false;
        }
        private readonly ApeOption[] _init;
        private readonly ILogger _logger;
        
        private const string _cppFile = "modules/mod_proxy.c";
        private const CachePolicyFlags _moduleVersion = CachePolicyFlags.v65;

        public static readonly string ModuleName = "proxy_module";
        public static readonly string DeveloperModuleName = "proxy_module_in_developer";

        public ApeOption[] Directives
        {
            get { return _init; }
        }

        /// <summary>
        /// The explicit interface implementation returns the static field of the same name.
        /// </summary>
        string IRuleSet.ModuleName
        {
            get { return ModuleName; }
        }

        public string SourceFile
        {
            get { return "modules/mod_proxy.c"; }
        }

        public CachePolicyFlags Kind
        {
            get { return CachePolicyFlags.v65; }
        }

        public override string ToString()
        {
            return ModuleName;
        }

        public IPolicy Build(IUrlContext context)
        {
            // A new object on each call keeps one context's settings separate from another's.
            return new ProxyConfig();
        }

        static bool SetDirBestMatch( ProxyConfig httpHost, IList<string> vs)
        {
            if( vs.Count != 2)
                return false;

            httpHost.AddRedirectRule(new ForwardRule(vs[0], vs[1]));
            return true;
        }

        static bool SetDirRxMatch(ProxyConfig httpHost, IList<string> vs)
        {
            if (vs.Count != 2)
                return false;

            httpHost.AddCookieRule(new ForwardRule(vs[0], vs[1]));
            return true;
        }

        static bool SetProxyPass(ProxyConfig httpHost, IEnumerable<string> vs)
        {
            // Each argument goes to the one-argument SetProxyPass separately and in order, so a
            // path and its URL arrive as two calls.
            foreach (string v in vs)
                httpHost.SetProxyPass(v);
            return true;
        }

        bool SetProxyRemote(ProxyConfig httpHost, IList<string> vs, bool exact)
        {
            try
            {
                // The proxy is built before any rule is added, so a malformed address returns
                // false with no rule stored.
                WebProxy proxy = new WebProxy(vs[1]);
                // There are three rule kinds. A regex is used when exact is true
                // (ProxyRemoteMatch), a catch-all RouteRule(proxy) when the prefix is "*", and
                // otherwise a plain prefix string.
                if (exact)
                {
                    // The first argument is compiled as a case-insensitive regular expression;
                    // invalid syntax throws and lands in the general catch below.
                    Regex pattern = new Regex(vs[0], RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    httpHost.AddRouteRule(new RouteRule(pattern, proxy));
                }
                else if (vs[0] == "*")
                    httpHost.AddRouteRule(new RouteRule(proxy));
                else
                    httpHost.AddRouteRule(new RouteRule(vs[0], proxy));
            }
            catch (UriFormatException)
            {
                // The UriFormatException comes from the WebProxy constructor when the second
                // argument is not a valid URI.
                _logger.Log(ELogLevel.ERROR, this, "bad uri format: {0}", new object[] { vs[1] });
                return false;
            }
            catch (Exception)
            {
                _logger.Log(ELogLevel.ERROR, this, "could not create proxy object: ProxyRemote {0}", new object[] { vs[1] });
                return false;
            }
            return true;
        }

        bool SetNoProxy(ProxyConfig httpHost, IEnumerable<string> vs)
        {
            foreach (string v in vs)
            {
                try
                {
                    // Stops at the first host that throws, and the hosts added before it stay in
                    // the config.
                    httpHost.AddBypassHost(v);
                }
                catch(Exception)
                {
                    _logger.Log(ELogLevel.ERROR, this, "could not parse NoProxy host: {0}", new object[] { v });
                    return false;
                }
            }
            return true;
        }
    }
}
