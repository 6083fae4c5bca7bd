/*
 * Provides the filter directives and the per-scope FilterConfig they fill. HandleDirective sends
 * FilterDeclare, FilterProvider, FilterChain and FilterProtocol to FilterConfig methods and
 * returns their result. Each provider is compiled once by FilterProvider.Parse. Parse turns the
 * dispatch text into an accessor that reads a value from the request, and the match text into a
 * comparer with an optional '!' negation; Matches then applies both. Providers are grouped by
 * lowercase filter name, and Attach makes a config share the collections of its source.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using Core;
using Talvotra.Ape;
using Talvotra.Ape.Mod;

namespace ApeModules
{
    class FilterModule : IRuleSet
    {
        public ApeOption[] Directives
        {
            get { return this.directives; }
        }

        public String ModuleName
        {
            get { return FilterModule.DefaultName; }
        }

        public String SourceFile
        {
            get { return "modules/mod_filter.so"; }
        }

        public CachePolicyFlags Kind
        {
            get { return (CachePolicyFlags)16384; }
        }

        public IPolicy Build(IUrlContext context)
        {
            return new FilterConfig();
        }

        /// <summary>
        /// Directive names come in lowercase. FilterProtocol indexes its arguments with no count
        /// check and relies on the Take23 count declared below.
        /// </summary>
        public bool HandleDirective(IUrlContext context, IPolicy configurationLocal, String directiveName, List<String> arguments, ELimit limit)
        {
            // A direct cast, so a policy of another type throws InvalidCastException.
            FilterConfig loc = (FilterConfig)configurationLocal;

            switch (directiveName)
            {
                case "filterdeclare":
                    // With Take12 the type may be left out; it is then empty, which FilterDeclare
                    // takes as RESOURCE.
                    return loc.FilterDeclare(arguments[0], 1 < arguments.Count ? arguments[1] : String.Empty);
                case "filterprovider":
                    // The count of four is checked here before any indexing.
                    return 4 == arguments.Count && loc.AddProvider(arguments[0], arguments[1], arguments[2], arguments[3]);
                // The whole argument list is handed to SetChain.
                case "filterchain":
                    return loc.SetChain(arguments);
                case "filtertrace":
                    return false;
                case "filterprotocol":
                    // With two arguments the second goes to the third parameter and the middle one
                    // is empty, so ("a", "b") becomes SetProtocol("a", "", "b").
                    if (3 == arguments.Count)
                    {
                        return loc.SetProtocol(arguments[0], arguments[1], arguments[2]);
                    }
                    return loc.SetProtocol(arguments[0], String.Empty, arguments[1]);
            }
            return false;
        }

        /// <summary>
        /// HandleDirective depends on these shapes: the optional second FilterDeclare argument and
        /// the two-or-three FilterProtocol count come from Take12 and Take23, while FilterProvider,
        /// declared Iterate, checks its own count.
        /// </summary>
        private readonly ApeOption[] directives = new ApeOption[]
        {
            new ApeOption("FilterDeclare", ContentCategory.Take12, FileAccessFlags.All, EAllowOverride.Options, "Declares a filter"),
            new ApeOption("FilterProvider", ContentCategory.Iterate, FileAccessFlags.All, EAllowOverride.Options, "Registers a content filter"),
            new ApeOption("FilterChain", ContentCategory.Iterate, FileAccessFlags.All, EAllowOverride.Options, "Configures the filter chain"),
            new ApeOption("FilterTrace", ContentCategory.Take2, FileAccessFlags.All, EAllowOverride.Options, "Gets debug/diagnostic information from mod_filter"),
            new ApeOption("FilterProtocol", ContentCategory.Take23, FileAccessFlags.All, EAllowOverride.Options, "Deals with correct HTTP protocol handling"),
        };

        internal static String DefaultName = "filter_module";
    }

    partial class FilterConfig : IPolicy
    {
        #region Methods

        /// <summary>
        /// Copies references, not contents: afterwards this config and the source share the same
        /// declaration, lists and provider dictionary, so an AddProvider on either is seen by both.
        /// A source of another type throws InvalidCastException.
        /// </summary>
        public void Attach(IPolicy c)
        {
            FilterConfig source = (FilterConfig)c;
            this.declaration = source.declaration;
            this.filterDeclares = source.filterDeclares;
            this.providers = source.providers;
            this.providersByFilter = source.providersByFilter;
        }

        /// <summary>
        /// The type is compared in upper case, so content_set works. An empty type falls to default
        /// and keeps Resource, while other unknown text returns false and leaves the current
        /// declaration alone. On success the one declaration field is replaced, so only the latest
        /// FilterDeclare is kept.
        /// </summary>
        public bool FilterDeclare(String filterName, String handlerName)
        {
            EModFilterType filterType = EModFilterType.Resource;

            switch (handlerName.ToUpperInvariant())
            {
                case "RESOURCE":
                    filterType = EModFilterType.Resource;
                    break;
                case "CONTENT_SET":
                    filterType = EModFilterType.ContentSet;
                    break;
                case "PROTOCOL":
                    filterType = EModFilterType.Protocol;
                    break;
                case "TRANSCODE":
                    filterType = EModFilterType.Transcode;
                    break;
                case "CONNECTION":
                    filterType = EModFilterType.Connection;
                    break;
                case "NETWORK":
                    filterType = EModFilterType.Network;
                    break;
                default:
                    if (0 != handlerName.Length)
                    {
                        return false;
                    }
                    break;
            }

            this.declaration = new FilterDeclaration(filterName, filterType);

            return true;
        }

        /// <summary>
        /// The provider is parsed before anything is stored, so one that fails Parse leaves the
        /// dictionary unchanged. Filter names are lowercased, so Gzip and gzip add to one list, in
        /// the order the directives appear.
        /// </summary>
        public bool AddProvider(String filterName, String providerName, String dispatch, String match)
        {
            FilterProvider filterProvider = new FilterProvider(providerName, dispatch, match);
            if (!filterProvider.Parse())
            {
                return false;
            }
            FilterProviders filterProviders = this.GetOrCreateProviders(filterName.ToLowerInvariant());
            filterProviders.Add(filterProvider);
            return true;
        }

        /// <summary>
        /// Creates and stores an empty list the first time a name is seen; later calls return that
        /// same list.
        /// </summary>
        private FilterProviders GetOrCreateProviders(String filterName)
        {
            FilterProviders filterProviders;
            if (!this.providersByFilter.TryGetValue(filterName.ToLowerInvariant(), out filterProviders))
            {
                filterProviders = new FilterProviders();
                this.providersByFilter.Add(filterName.ToLowerInvariant(), filterProviders);
            }
            return filterProviders;
        }

        /// <summary>
        /// Adds nothing, unlike GetOrCreateProviders, and returns null when no provider was
        /// registered under the name.
        /// </summary>
        private FilterProviders FindProviders(String filterName)
        {
            FilterProviders filterProviders;
            this.providersByFilter.TryGetValue(filterName.ToLowerInvariant(), out filterProviders);
            return filterProviders;
        }

        private FilterDeclaration declaration;

        private List<String> filterDeclares = new List<String>();

        private List<FilterProvider> providers = new List<FilterProvider>();

        /// <summary>
        /// GetOrCreateProviders always stores the keys lowercased.
        /// </summary>
        private Dictionary<String, FilterProviders> providersByFilter = new Dictionary<String, FilterProviders>();
        
        #endregion
    }

    /// <summary>
    /// The name is fixed at construction; Type can be changed afterwards.
    /// </summary>
    class FilterDeclaration
    {
        public FilterDeclaration(String filterName, EModFilterType handlerType)
        {
            this.name = filterName;
            this.Type = handlerType;
        }

        public String Name
        {
            get { return this.name; }
        }

        public EModFilterType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        readonly String name;

        EModFilterType type;
    }

    partial class FilterProviders
    {
        #region Methods

        public void Add(FilterProvider provider)
        {
            this.providers.Add(provider);
        }
        
        #endregion

        /// <summary>
        /// Keeps providers in the order they were added.
        /// </summary>
        private List<FilterProvider> providers = new List<FilterProvider>();
    }

    partial class FilterProvider
    {
        public String Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Accessor and comparer stay null until Parse succeeds, so Matches needs a successful
        /// Parse first.
        /// </summary>
        public FilterProvider(String providerName, String dispatch, String match)
        {
            this.name = providerName;
            this.dispatch = dispatch;
            this.match = match;

            this.negated = false;
            this.number = 0;
        }

        /// <summary>
        /// Returns false for an empty match, for a dispatch with '=' whose prefix is not req=, env=
        /// or resp=, for a dispatch that selects no accessor, or for a regex that cannot be built.
        /// </summary>
        public Boolean Parse()
        {
            if (String.IsNullOrEmpty(this.match))
            {
                return false;
            }

            // Prefixes are matched as written, so req=Accept selects the request-header accessor
            // but REQ=Accept returns false.
            if (this.dispatch.Contains("="))
            {
                if (this.dispatch.StartsWith("req="))
                {
                    this.accessor = this.GetRequestHeader;
                }
                else if (this.dispatch.StartsWith("env="))
                {
                    this.accessor = this.GetEnvironmentVariable;
                }
                else if (this.dispatch.StartsWith("resp="))
                {
                    this.accessor = this.GetResponseHeader;
                }
                else
                {
                    return false;
                }
            }

            // Runs after the prefix test on the lowercased text, so Content-Type and HANDLER work;
            // a dispatch with neither a known prefix nor one of these names leaves accessor null.
            switch (this.dispatch.ToLowerInvariant())
            {
                case "content-type":
                    this.accessor = GetContentType;
                    break;
                case "handler":
                    this.accessor = GetHandler;
                    break;
            }

            if (null == this.accessor)
            {
                return false;
            }

            // The '!' is removed from the stored match and recorded as negated, so "!text/html"
            // compares against text/html and the result is inverted.
            if ('!' == this.match[0])
            {
                this.negated = true;
                this.match = this.match.Substring(1);
            }

            // An operator is honoured only when something follows it, save "*", which alone
            // matches anything. A bare "$" is compared as a literal string instead.
            if (1 < this.match.Length || '*' == this.match[0])
            {
                // "$gzip" tests whether the value contains gzip. "<100", "=100" and ">100" store
                // 100 in number and compare numerically; if the rest is not an integer, as in
                // "<abc", Int32.Parse throws FormatException instead of Parse returning false.
                switch (this.match[0])
                {
                    case '$':
                        this.comparer = this.StartsWithMatch;
                        break;
                    case '<':
                        this.number = Int32.Parse(this.match.Substring(1));
                        this.comparer = this.IsLess;
                        break;
                    case '=':
                        this.number = Int32.Parse(this.match.Substring(1));
                        this.comparer = this.IsEqual;
                        break;
                    case '>':
                        this.number = Int32.Parse(this.match.Substring(1));
                        this.comparer = this.IsGreater;
                        break;
                    case '/':
                        Boolean ignoreCase = false;
                        // For "/^text/i" the last slash is at 6, an 'i' after it turns on
                        // IgnoreCase, and the pattern is Substring(1, 5), which is ^text. With no
                        // closing slash, as in "/abc", lastSlash is 0 and Substring(1, -1) throws
                        // ArgumentOutOfRangeException; the ArgumentException handler catches it,
                        // so Parse returns false.
                        Int32 lastSlash = this.match.LastIndexOf('/');
                        if (-1 != lastSlash)
                        {
                            ignoreCase = this.match.Substring(lastSlash).Contains("i");
                        }
                        try
                        {
                            this.regex = new Regex(this.match.Substring(1, lastSlash - 1), RegexOptions.Compiled | (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.Compiled));
                        }
                        catch (ArgumentException)
                        {
                            return false;
                        }
                        this.comparer = this.IsRegexMatch;
                        break;
                    case '*':
                        this.comparer = Always;
                        break;
                }
            }

            // Any match no operator claimed, including a single character other than '*', uses
            // exact comparison.
            if (null == this.comparer)
            {
                this.comparer = this.IsSame;
            }

            return true;
        }

        public Boolean Matches(IRequestContext context)
        {
            // When the accessor yields null the result is the negation flag itself, so
            // "!text/html" matches a request with no such value and a plain match does not.
            String s = this.accessor(context);
            // XOR with the negation flag, so "!" inverts whatever the comparer returns; a value
            // that is not there matches nothing.
            return s == null ? this.negated : (this.negated ^ this.comparer(s));
        }

        public String Describe()
        {
            StringBuilder sb = new StringBuilder();
            // The '!' that Parse removed is put back, so the match is shown as it was written.
            sb.AppendFormat("FilterProvider {0} {1} {2} {3}", "filterName", this.name, this.dispatch, (this.negated ? "!" : String.Empty) + this.match);
            return sb.ToString();
        }

        /// <summary>
        /// Every request gives the same constant, so a handler dispatch is compared against
        /// Unsupported.
        /// </summary>
        private static String GetHandler(IRequestContext context)
        {
            return "Unsupported";
        }

        private Boolean StartsWithMatch(String lhs)
        {
            // True when the value contains the match without its leading "$" (ordinal).
            return lhs.Contains(this.match.Substring(1));
        }

        private Boolean IsLess(String lhs)
        {
            // A request value that is missing or not an integer does not match.
            Int32 parsed;
            return Int32.TryParse(lhs, out parsed) && parsed < this.number;
        }

        /// <summary>
        /// As in IsLess, a value that is not an integer never matches.
        /// </summary>
        private Boolean IsEqual(String lhs)
        {
            Int32 parsed;
            return Int32.TryParse(lhs, out parsed) && parsed == this.number;
        }

        private Boolean IsGreater(String lhs)
        {
            Int32 parsed;
            return Int32.TryParse(lhs, out parsed) && parsed > this.number;
        }

        /// <summary>
        /// regex is set only on the '/' path of Parse, the one path that selects this comparer.
        /// </summary>
        private Boolean IsRegexMatch(String lhs)
        {
            return this.regex.IsMatch(lhs);
        }

        private static Boolean Always(String lhs)
        {
            return true;
        }

        /// <summary>
        /// Ordinal, case-sensitive equality with the stored match.
        /// </summary>
        private Boolean IsSame(String lhs)
        {
            return this.match == lhs;
        }

        private delegate Boolean Comparer(String lhs);
        private delegate String Accessor(IRequestContext context);

        readonly String name;

        readonly String dispatch;

        /// <summary>
        /// Not readonly, because Parse removes a leading '!'.
        /// </summary>
        String match;

        Boolean negated;

        Comparer comparer;

        Accessor accessor;

        /// <summary>
        /// Set only for the '&lt;', '=' and '&gt;' comparers; it stays 0 otherwise.
        /// </summary>
        Int32 number;

        Regex regex;
    }
}
