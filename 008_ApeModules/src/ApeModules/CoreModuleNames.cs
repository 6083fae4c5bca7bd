/*
 * Implements the core rule set: it declares the general directives for logging, the access file
 * name, overrides, filters, error documents, options, handlers, the authentication realm and
 * Require/Satisfy, and writes their values into the DirectoryConfig that Build creates for each
 * scope. HandleDirective receives the directive name in lowercase, as its case labels expect, and
 * an argument list shaped by that directive's ContentCategory. The registration directives and
 * FreeSites instead write static fields that every instance shares, so their values outlive any
 * one config until ResetRegistration runs. Unknown names, and Satisfy values other than any or
 * all, return false.
 */
using System;
using System.Collections.Generic;

using App.Errors;
using Core;
using Talvotra.Ape;

namespace ApeModules
{
    class CoreModuleNames : IRuleSet
    {
        /// <summary>
        /// The registration and free sites of the server configuration, read by the licence gate.
        /// </summary>
        internal static string RegistrationName = "", RegistrationCode = "";
        /// <summary>
        /// Static, so every instance and every parsed configuration add to the same list.
        /// </summary>
        internal static List<string> FreeSites = new List<string>();

        /// <summary>
        /// Assigns a new list instead of clearing the old one, so code holding the earlier list
        /// still sees its entries; calling this before the configuration is read again frees the
        /// FreeSites slots.
        /// </summary>
        internal static void ResetRegistration()
        {
            RegistrationName = RegistrationCode = "";
            FreeSites = new List<string>();
        }

        /// <summary>
        /// The policy is cast directly, so anything but a DirectoryConfig throws
        /// InvalidCastException; the parse helpers throw on bad values instead of returning false.
        /// </summary>
        public bool HandleDirective(IUrlContext context, IPolicy policy, string directive, List<string> arguments, ELimit limit)
        {
            DirectoryConfig config = (DirectoryConfig)policy;
            switch (directive)
            {
                case "loglevel":
                    // For example, Warn is lowercased, found at position 5 and stored as
                    // (ELogLevel)5.
                    config.LogLevel = ParseLogLevel(arguments[0]);
                    return true;
                case "errorlog":
                    config.PrimaryPath = arguments[0];
                    return true;
                case "accessfilename":
                    config.SecondaryPath = arguments[0];
                    return true;
                case "allowoverride":
                    config.AllowOverride = ParseAllowOverride(arguments);
                    return true;
                case "setinputfilter":
                    // Each call appends, so repeated directives accumulate: "a;b" adds two entries
                    // and "a;;b" adds three, one of them empty, because Split keeps empty pieces.
                    // SetOutputFilter below works the same way on Handlers.
                    config.RewriteRules.AddRange(arguments[0].Split(';'));
                    return true;
                case "setoutputfilter":
                    config.Handlers.AddRange(arguments[0].Split(';'));
                    return true;
                // These two labels keep the trailing '=' that is part of the declared directive
                // names.
                case "registrationname=":
                    RegistrationName = arguments[0];
                    return true;
                case "registrationcode=":
                    RegistrationCode = arguments[0];
                    return true;
                // Only arguments beginning with id# in any case count, and the prefix is cut, so
                // ID#7 is stored as 7. Because the list is static, the limit spans all FreeSites
                // directives until ResetRegistration.
                case "freesites":
                    // As the licence manager (LicensesConf) writes and reads it: id#N, three sites at the most.
                    foreach (string site in arguments)
                        if (site.StartsWith("id#", StringComparison.OrdinalIgnoreCase) && FreeSites.Count < 3) FreeSites.Add(site.Substring(3));
                    return true;
                case "errordocument":
                    // The status code must be an integer: 404 works, while a word makes int.Parse
                    // throw FormatException.
                    config.AddErrorDocument(int.Parse(arguments[0]), arguments[1]);
                    return true;
                case "options":
                    // Options arrives as raw text, so it is split here on spaces and tabs and each
                    // word is applied in order; "A  B" gives two calls.
                    foreach (string option in arguments[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                        config.ApplyOptions(option);
                    return true;
                case "sethandler":
                    config.HandlerKind = ParseHandlerType(arguments[0]);
                    return true;
                case "adddefaultcharset":
                    config.ExtraPath = arguments[0];
                    return true;
                case "authtype":
                    config.SetDocumentRoot(arguments[0], context);
                    context.Find(AuthDefaultModule.ModuleIdentifier);
                    return true;
                case "authname":
                    config.Alias = arguments[0];
                    return true;
                case "require":
                    // Each Require line is stored whole with the method limit in force when it was
                    // read, so lines under different limits stay separate.
                    config.Limits.Add(new Ape.Web.KeyValueBox<string, ELimit>(arguments[0], limit));
                    context.Find(AuthzUserModule.DefaultName);
                    context.Find(AuthzGroupFileModule.DefaultModuleName);
                    context.Find(Modules.AuthzDefaultModule.ModuleNameText);
                    return true;
                case "satisfy":
                    // Any value but any or all, compared case-insensitively, returns false before
                    // the config is touched; Any passes true and all passes false for the current
                    // limit.
                    if (string.Compare(arguments[0], "any", true) != 0 && string.Compare(arguments[0], "all", true) != 0) return false;
                    config.SetLimitFlags(string.Compare(arguments[0], "any", true) == 0, limit);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Each name is parsed into the enum ignoring case and OR-ed in; an empty list gives None,
        /// and an unknown name makes Enum.Parse throw ArgumentException.
        /// </summary>
        private static EAllowOverride ParseAllowOverride(List<string> names)
        {
            EAllowOverride result = EAllowOverride.None;
            foreach (string name in names)
                result |= (EAllowOverride)Enum.Parse(typeof(EAllowOverride), name, true);
            return result;
        }
        public ApeOption[] Directives
        {
            get { return this.directives; }
        }

        public String ModuleName
        { get { return CoreModuleNames.DefaultName; } }

        public String SourceFile
        { get { return this.sourceFile; } }

        public CachePolicyFlags Kind
        {
            get
            {
                return (CachePolicyFlags)278593;
            }
        }

        /// <summary>
        /// Each entry gives the directive name, how its arguments are split, the scopes where it
        /// may appear, its AllowOverride class and help text; the HandleDirective labels are these
        /// names lowercased.
        /// </summary>
        private readonly ApeOption[] directives = new ApeOption[]
        {
            new ApeOption("AuthName", ContentCategory.Take1, FileAccessFlags.Directory | FileAccessFlags.Location | FileAccessFlags.Htaccess, EAllowOverride.AuthConfig, "Sets authorization realm for use in HTTP authentication"),
            new ApeOption("AuthType", ContentCategory.Take1, FileAccessFlags.Directory | FileAccessFlags.Location | FileAccessFlags.Htaccess, EAllowOverride.AuthConfig, "Specifies the type of user authentication"),
            new ApeOption("Require", ContentCategory.RawArgs, FileAccessFlags.Directory | FileAccessFlags.Location | FileAccessFlags.Htaccess, EAllowOverride.AuthConfig, "Selects which authenticated users can access a resource"),
            new ApeOption("Satisfy", ContentCategory.Take1, FileAccessFlags.Directory | FileAccessFlags.Location | FileAccessFlags.Htaccess, EAllowOverride.AuthConfig, "Interaction between host-level access control and user authentication"),

            new ApeOption("LogLevel", ContentCategory.Take1, FileAccessFlags.Main | FileAccessFlags.VirtualHost, EAllowOverride.All, "Controls the verbosity of the ErrorLog"),
            new ApeOption("ErrorLog", ContentCategory.Take1, FileAccessFlags.Main | FileAccessFlags.VirtualHost, EAllowOverride.All, "Sets the location for server log file"),

            new ApeOption("AccessFileName", ContentCategory.Take1, FileAccessFlags.Main | FileAccessFlags.VirtualHost, EAllowOverride.All, "Sets the name for distributed configuration file"),
            new ApeOption("AllowOverride", ContentCategory.Take1, FileAccessFlags.Main | FileAccessFlags.VirtualHost | FileAccessFlags.Directory, EAllowOverride.All, "Explicitly sets the base URL for per-directory rewrites"),

            new ApeOption("SetInputFilter", ContentCategory.Take1, FileAccessFlags.All, EAllowOverride.FileInfo, "\tSets the output filter for specified filter definition"),
            new ApeOption("SetOutputFilter", ContentCategory.Take1, FileAccessFlags.All, EAllowOverride.FileInfo, "\tSets the output filter for specified filter definition"),
            new ApeOption("RegistrationName=", ContentCategory.RawLine, FileAccessFlags.All, EAllowOverride.None, "Contains registration name for Ape"),
            new ApeOption("RegistrationCode=", ContentCategory.Take1, FileAccessFlags.All, EAllowOverride.None, "Contains registration code for Ape"),
            new ApeOption("FreeSites", ContentCategory.Iterate, FileAccessFlags.Main, EAllowOverride.None, "Specifies IDs of the sites to apply free Ape licenses to"),
            new ApeOption("ErrorDocument", ContentCategory.Take2, FileAccessFlags.All, EAllowOverride.FileInfo, "Defines what page will be shown to the client upon specific error"),
            new ApeOption("Options", ContentCategory.RawArgs, FileAccessFlags.All, EAllowOverride.Options, "Configures what features are available in a particular directory"),

            new ApeOption("SetHandler", ContentCategory.Take1, FileAccessFlags.All, EAllowOverride.FileInfo, "Forces all matching files to be processed by a handler"),
            new ApeOption("AddDefaultCharset", ContentCategory.Take1, FileAccessFlags.All, EAllowOverride.FileInfo, "Default charset parameter to be added when a response content-type is text/plain or text/html"),
        };

        public static String DefaultName = "ape_module";
        public static string SetHandlerName = "set-handler";

        readonly String sourceFile = "modules/mod_ape.c";

        /// <summary>
        /// A name's position is the ELogLevel value it yields, so none is 0 and debug is 8, and
        /// reordering the list would shift every parsed level.
        /// </summary>
        private static readonly List<String> LogLevelNames = new List<String>(new String[]
        {
            "none",
            "emerg",
            "alert",
            "crit",
            "error",
            "warn",
            "notice",
            "info",
            "debug",
        });

        public static string ErrorLogFileName = "error.log";

        public CoreModuleNames()
        {
        }

        /// <summary>
        /// Returns a new DirectoryConfig bound to the given context on each call, so two scopes
        /// never share one.
        /// </summary>
        public IPolicy Build(IUrlContext context)
        {
            return new DirectoryConfig(context);
        }

        /// <summary>
        /// Input is lowercased first, so ERROR and error both give index 4; a name not in the list
        /// throws ArgumentFormatException.
        /// </summary>
        private static ELogLevel ParseLogLevel(String logLevelName)
        {
            Int32 logLevelIndex = LogLevelNames.IndexOf(logLevelName.ToLowerInvariant());
            if (-1 == logLevelIndex)
            {
                throw new ArgumentFormatException(logLevelName);
            }
            return (ELogLevel)logLevelIndex;
        }

        /// <summary>
        /// Only three handler names are known, in any case; none maps to Default and every other
        /// name throws ArgumentFormatException.
        /// </summary>
        public static EHandlerType ParseHandlerType(String handlerName)
        {
            switch (handlerName.ToLowerInvariant())
            {
                case "server-info":
                    return EHandlerType.ServerInfo;
                case "balancer-manager":
                    return EHandlerType.BalancerManager;
                case "none":
                    return EHandlerType.Default;
                default:
                    throw new ArgumentFormatException(handlerName);
            }
        }
    }
}
