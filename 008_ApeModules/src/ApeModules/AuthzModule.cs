/*
 * Turns Order, Allow and Deny directives into an AuthzConfig policy, then uses that policy to
 * accept or refuse each request by client host, network or environment variable. Build creates an
 * empty AuthzConfig. HandleDirective fills it: per-method orders go through SetOrder, and rules go
 * through ParseRules into RuleEntry objects. At request time Evaluate calls Allows, which picks
 * the order for the request's method and checks the allow and deny rule lists against the request.
 * Setting Inherit to false while parsing is what later lets Attach copy a parent's settings into a
 * child config.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Core;
using Http;

#pragma warning disable 1591
namespace ApeModules
{
internal class AuthzModule : IRuleSet
    {
        /// <summary>
        /// Order allow,deny | deny,allow; Allow from and Deny from a list of hosts, networks,
        /// env=NAME or all; each for the methods of the enclosing limit.
        /// </summary>
        public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit)
        {
        // The policy must be the AuthzConfig that Build created, because any other IPolicy makes
        // the cast throw. The logger is refreshed from the host on every call because ParseRules
        // writes its warnings through it.
        AuthzConfig config = (AuthzConfig)policy;
        logger = Ape.Web.ApeModuleHost.Instance;
        // Set before the directive is checked, so even a rejected directive stops this config
        // counting as inheriting; Attach reads this flag on the parent.
        config.Inherit = false;
        // Directive names are matched in lowercase only; any other name returns false and leaves
        // the rules untouched.
        switch (directive)
            {
            case "order":
                // Only the first argument is read, case-insensitively and with no spaces allowed.
                // For example, 'Deny,Allow' selects MergeMode.deny, and anything else returns
                // false.
                switch (arguments[0].ToLowerInvariant())
                    {
                    case "allow,deny":
                        config.SetOrder(MergeMode.allow, limit);
                        return true;
                    case "deny,allow":
                        config.SetOrder(MergeMode.deny, limit);
                        return true;
                    }
                return false;
            case "allow":
                // Allow and Deny share ParseRules and differ only in the list the parsed entries
                // are appended to.
                return ParseRules(arguments, directive, config.AllowRules, limit);
            case "deny":
                return ParseRules(arguments, directive, config.DenyRules, limit);
            }
        return false;
        }
    private const CachePolicyFlags DefaultAccessMode = CachePolicyFlags.Access;

    public ApeOption[] Directives { get { return options; } }

    public CachePolicyFlags Kind { get { return CachePolicyFlags.Access; } }

    string IRuleSet.ModuleName { get { return ModuleName; } }

    public string SourceFile { get { return description; } }

    /// <summary>
    /// Each directive may appear inside a Limit section; Order takes a single argument, while Allow
    /// and Deny take one or more.
    /// </summary>
    private readonly ApeOption[] options = {
        new ApeOption("Order", ContentCategory.Take1, FileAccessFlags.DirectoryAny, Talvotra.Ape.EAllowOverride.Limit, "'allow,deny' or 'deny,allow'"),
        new ApeOption("Allow", ContentCategory.TakeOneOrMore, FileAccessFlags.DirectoryAny, Talvotra.Ape.EAllowOverride.Limit, "'from' followed by hostnames or IP-address wildcards"),
        new ApeOption("Deny", ContentCategory.TakeOneOrMore, FileAccessFlags.DirectoryAny, Talvotra.Ape.EAllowOverride.Limit, "'from' followed by hostnames or IP-address wildcards"),
    };

    private readonly string description = "modules/mod_authz_host.c";

    private ILogger logger;

    protected static readonly char[] WhitespaceChars = new char[] { ' ', '\t' };

    public static readonly string ModuleName = "authz_host_module";

    public override string ToString()
        {
        return ModuleName;
        }

    public IPolicy Build(IUrlContext context)
        {
        return new AuthzConfig();
        }

    /// <summary>
    /// The first word must begin with 'from' in any case, and every word after it becomes one
    /// RuleEntry tagged with the enclosing limit. 'Allow from' with nothing after it adds no rules
    /// and still returns true. On a failed rule the warning is logged and false is returned, but
    /// entries already added stay in the list.
    /// </summary>
    private bool ParseRules(List<string> words, string directive, List<RuleEntry> rules, Talvotra.Ape.ELimit limit)
        {
        string[] strArray = new string[words.Count - 1];
        if (words[0].StartsWith("from", StringComparison.OrdinalIgnoreCase))
            {
            words.CopyTo(1, strArray, 0, strArray.Length);
            }
        else
            {
            logger.Log(Talvotra.Ape.ELogLevel.Warn, this, "deny and allow must be followed by 'from'", new object[0]);
            return false;
            }
        foreach (string str in strArray)
            {
            RuleEntry item = new RuleEntry();
            if (item.ParseRule(str, limit))
                {
                rules.Add(item);
                continue;
                }
            logger.Log(Talvotra.Ape.ELogLevel.Warn, this, "unkown rule for {0} directive: {1}", new object[] { directive, str });
            return false;
            }
        return true;
        }
    }


    internal partial class AuthzConfig : IPolicy
    {
        /// <summary>
        /// A host the rules refuse gets 403, unless Satisfy any leaves it to authentication; with
        /// Satisfy any an allowed host needs no further authorization.
        /// </summary>
        public Core.Verdict Evaluate(Core.IRequestContext context)
        {
        Ape.Web.RequestContext request = (Ape.Web.RequestContext)context;
        // This holds only when Satisfy any is in effect and at least one requirement exists. With
        // an empty Requires list, a refused host still gets 403 even under Satisfy any.
        bool any = AuthConstants.SatisfyAny(request) && AuthConstants.Requires(request).Count > 0;
        if (Allows(request))
            return any ? Verdict.Done : DefaultVerdict();
        if (any)
            return DefaultVerdict();
        // Only a refused host without Satisfy any reaches here: the physical path is logged, the
        // response ends with 403, and Done stops further processing.
        context.Log(Talvotra.Ape.ELogLevel.Error, this, "client denied by server configuration: {0}", context.Request.PhysicalPath);
        context.EndWithError(403, "");
        return Verdict.Done;
        }

        /// <summary>Order deny,allow: allowed unless denied and not allowed; allow,deny: allowed and not denied.</summary>
        public bool Allows(IRequestContext request)
        {
        // Methods missing from HttpMethods are treated as deny,allow. A client matched by both
        // lists is allowed under deny,allow and refused under allow,deny. A client matched by
        // neither list is also allowed under deny,allow and refused under allow,deny.
        int method = HttpResponses.HttpMethods.IndexOf(request.Request.HttpMethod);
        if ((method < 0 ? MergeMode.deny : orders[method]) == MergeMode.deny)
            return !IsDenied(request) || IsAllowed(request);
        return IsAllowed(request) && !IsDenied(request);
        }
        public bool Inherit
        {
            get { return inherit; }
            set { inherit = value; }
        }

        public MergeMode[] Orders
        {
            get { return orders; }
            set { orders = value; }
        }

        public List<RuleEntry> AllowRules;

        public List<RuleEntry> DenyRules;

    /// <summary>
    /// Holds one order per entry of HttpMethods, indexed the same way as the bits of a limit in
    /// SetOrder.
    /// </summary>
    private MergeMode[] orders;
        private bool inherit = true;

        /// <summary>
        /// A new config treats every method as deny,allow and starts with empty lists, so Allows
        /// accepts every request until rules are added.
        /// </summary>
        public AuthzConfig()
        {
        orders = new MergeMode[HttpResponses.HttpMethods.Count];
        for (int i = 0; i < orders.Length; i++)
            {
            orders[i] = MergeMode.deny;
            }
        AllowRules = new List<RuleEntry>();
        DenyRules = new List<RuleEntry>();
        }

    public override string ToString()
        {
        return "mod_authz_host";
        }

    /// <summary>
    /// A parent still marked as inheriting changes nothing. Otherwise this config takes the
    /// parent's order array and rule lists by reference, replacing its own, so a later change
    /// through either config shows in both.
    /// </summary>
    public void Attach(IPolicy parent)
    {
    AuthzConfig config = parent as AuthzConfig;
    if (config == null)
        return;
    if (config.inherit)
        return;
    inherit = false;
    orders = config.orders;
    AllowRules = config.AllowRules;
    DenyRules = config.DenyRules;

    return;
    }

    public string Describe(bool details)
        {
        StringBuilder builder = new StringBuilder();
        this.AppendOrder(builder);
        this.AppendRules(builder, "Allow", AllowRules);
        this.AppendRules(builder, "Deny", DenyRules);
        return builder.ToString();
        }

    /// <summary>
    /// Renders a mode back as its directive text; any other value gives an empty string.
    /// </summary>
    private static string OrderLine(MergeMode mode)
    {
    switch (mode)
        {
            case MergeMode.allow:
                    return "Order allow,deny";

            case MergeMode.deny:
                    return "Order deny,allow";

            default:
                return string.Empty;
        }
    }

    private static Verdict DefaultVerdict()
        {
        return Verdict.allow;
        }

    public bool IsAllowed(IRequestContext request)
        {
        return AnyRuleMatches(request, AllowRules);
        }

    public bool IsDenied(IRequestContext request)
        {
        return AnyRuleMatches(request, DenyRules);
        }

    public void SetOrder(MergeMode mode, Talvotra.Ape.ELimit limit)
    {
    // Bit i of the limit stands for HttpMethods[i], and only methods whose bit is set get the new
    // mode. For example, a limit of 5 (bits 0 and 2) changes orders[0] and orders[2] and leaves
    // the rest as they were.
    for (int i = 0; i < HttpResponses.HttpMethods.Count; i++)
        {
        if (((1 << i) & (int)limit) != 0)
            {
            orders[i] = mode;
            }
        }
    return;
    }
    }


    /// <summary>
    /// Represents one Allow or Deny argument: an env= test, the keyword all, or an address pattern,
    /// stored with the limit it was declared under.
    /// </summary>
    internal class RuleEntry
    {
        public Talvotra.Ape.ELimit Limit { get { return limit; } }

    /// <summary>
    /// Decides which of envName or pattern is meaningful: envName is set only for env rules, and
    /// pattern only for name rules.
    /// </summary>
    protected ScopeKind kind;

    protected string envName;

    protected Talvotra.Ape.ELimit limit;

    protected IPatternMatcher pattern;

    /// <summary>
    /// Gives back the argument form, so 'env=NAME' and 'all' round-trip; name rules use the
    /// pattern's own text.
    /// </summary>
    public override string ToString()
        {
        string text = string.Empty;
        switch (kind)
            {
            case ScopeKind.env:
                text = string.Format("env={0}", envName);
                break;
            case ScopeKind.all:
                text = "all";
                break;
            case ScopeKind.name:
                text = pattern.ToString();
                break;
            }
        return text;
        }

    /// <summary>
    /// 'env=' is matched case-insensitively, and everything after its four characters is kept as
    /// written as the variable name, which may be empty. 'all' matches in any case, and any other
    /// word is handed to HandlerFactory.Create as an address pattern.
    /// </summary>
    public bool ParseRule(string rule, Talvotra.Ape.ELimit ruleLimit)
    {
    limit = ruleLimit;
    if (rule.StartsWith("env=", StringComparison.OrdinalIgnoreCase))
        {
        kind = ScopeKind.env;
        envName = rule.Substring(4);
        return true;
        }
    if (rule.Equals("all", StringComparison.OrdinalIgnoreCase))
        {
        kind = ScopeKind.all;
        return true;
        }
    pattern = Http.HandlerFactory.Create(rule);
        kind = ScopeKind.name;
    return true;
    }

    /// <summary>Whether the request's environment has the variable, or the client address matches.</summary>
    public bool Matches(IRequestContext request)
    {
    switch (kind)
        {
        case ScopeKind.env:
            return ((Ape.Web.RequestContext)request).Store.Has(envName);
        case ScopeKind.all:
            return true;
        }
    // Name rules compare the client address. For a DomainSuffixMatcher the address is first
    // resolved to a host name by a reverse DNS lookup on every call; if that lookup throws a
    // SocketException, the raw address is matched instead.
    string address = request.Request.UserHostAddress;
    if (pattern is DomainSuffixMatcher)
        {
        try { address = System.Net.Dns.GetHostEntry(address).HostName; }
        catch (System.Net.Sockets.SocketException) { }
        }
    return pattern.Matches(address);
    }
    }
  }
