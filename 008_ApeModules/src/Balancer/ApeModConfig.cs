using System.Collections.Generic;
using Core;
using Http;

namespace Balancer
{
    internal partial class ProxyConfig : IPolicy
    {
        // Not in the first commit: written with the module.
        public void Attach(Core.IPolicy parent) { throw new System.NotImplementedException(); }
        public string Describe(bool html) { throw new System.NotImplementedException(); }
        public Core.Verdict Evaluate(Core.IRequestContext context) { throw new System.NotImplementedException(); }
        /// <summary>
        /// Proxy settings for one scope: numeric limits, flags and the ordered rule lists that
        /// shape forwarding.
        /// </summary>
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
        /// Values sit in boxes so each setting is read and written through one shared holder
        /// object.
        /// </summary>
        readonly IntBox bufferSize = new IntBox();
        readonly IntBox maxBodySize = new IntBox();
        readonly BoolBox strictMode = new BoolBox(false);
        readonly IntBox timeoutSeconds = new IntBox();
        readonly BoolBox allowRedirects = new BoolBox();
        readonly ObjectBox logLevel = new ObjectBox(Priority.Normal);
        /// <summary>
        /// These three boxes are not readonly, so the holder objects themselves can be replaced,
        /// unlike the others.
        /// </summary>
        IntBox maxForwards = new IntBox();
        BoolBox preserveHost = new BoolBox();
        BoolBox useCredentials = new BoolBox();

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
                // The box stores an object, so anything other than a Priority set into it would
                // fail at this cast.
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
        /// Defaults: 1024 buffer, 4096 body limit, 300 s timeout, at most 10 forwards, host
        /// preserved, redirects and credentials off.
        /// </summary>
        public ProxyConfig()
        {
            bufferSize.Value = 1024;
            maxBodySize.Value = 4096;
            strictMode.Value = false;
            timeoutSeconds.Value = 300;
            allowRedirects.Value = false;
            proxyOptions = new BalancerRegistry();
            maxForwards.Value = 10;
            preserveHost.Value = true;
            useCredentials.Value = false;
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
        /// Always lets the pipeline continue; an error only triggers the extra handling call first.
        /// </summary>
        static Verdict HandleError(IRequestContext context)
        {
            if (context.HasError())
            {
                gj.bkn(context);
            }
            return Verdict.Continue;
        }

        /// <summary>
        /// Null rules are silently dropped so the lists never hold null entries; rules keep the
        /// order they were added in.
        /// </summary>
        public void AddPassRule(PassRule rule)
        {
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

        /// <summary>
        /// Unlike the other adders there is no null check here; whatever the factory returns for
        /// the host is stored as is.
        /// </summary>
        public void AddBypassHost(string host)
        {
            bypassHosts.Add(HandlerFactory.Create(host));
        }
    }

    /// <summary>
    /// Names of shared request-context entries; the string values are the lookup keys, so changing
    /// one breaks any reader using the old text.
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
