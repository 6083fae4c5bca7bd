/*
 * Turns SetEnv, PassEnv and UnsetEnv directives into per-variable settings and applies them to
 * each request's variable store. EnvModule.HandleDirective fills the DirectiveMap returned by
 * Build with DirectiveSetting objects keyed by normalized name, so a later directive for the same
 * variable replaces an earlier one. At request time DirectiveMap.Evaluate removes disabled
 * variables and sets the rest. When a set variable's name is a key of the static replacement map,
 * Evaluate calls Find on the request's primary context with the mapped module name. The EnvModule
 * constructor fills that map, and every instance shares it.
 */
using System.Collections.Generic;
using Core;
using Talvotra.Ape;

namespace ApeModules
{
    internal sealed class EnvModule: LoggerBase, Core.IRuleSet
    {
        /// <summary>
        /// SetEnv name [value]; PassEnv names (values from the server's environment); UnsetEnv names.
        /// </summary>
        public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit)
        {
            // The policy must be the DirectiveMap from Build, or the cast throws.
            DirectiveMap map = (DirectiveMap)policy;
            // Empty argument lists are rejected, and SetEnv allows at most a name and a value.
            if (arguments.Count == 0 || (directive == SetEnvDirective && arguments.Count > 2)) return false;
            // Each argument becomes its own setting, except under SetEnv. For example, SetEnv FOO
            // bar yields one setting FOO with value bar, while PassEnv HOME PATH yields two
            // settings.
            for (int i = 0; i < arguments.Count; i++)
            {
                DirectiveSetting setting = new DirectiveSetting();
                // The setter normalizes the name and throws ArgumentNullException for an empty
                // argument.
                setting.Value2 = arguments[i];
                setting.Enabled = directive != UnsetEnvDirective;
                if (directive == SetEnvDirective)
                {
                    // A SetEnv with only a name gets an empty value. Setting i to the count ends
                    // the loop, so the value is never read as a second name.
                    setting.Limit = arguments.Count > 1 ? arguments[1] : "";
                    i = arguments.Count;
                }
                else if (directive == PassEnvDirective)
                {
                    // The environment lookup uses the raw argument while the key uses the
                    // normalized name. A variable missing from the process environment gets -1.
                    setting.Limit = System.Environment.GetEnvironmentVariable(arguments[i]) ?? DefaultValue;
                }
                // Indexed assignment keeps one setting per normalized name, so the last directive
                // for a variable wins.
                map.Settings[setting.Value2] = setting;
            }
            return true;
        }
        #region Defines

        internal const string SetEnvDirective = "setenv";
        internal const string PassEnvDirective = "passenv";
        internal const string UnsetEnvDirective = "unsetenv";

        #endregion

        #region ApeOption members

        /// <summary>
        /// SetEnv takes a pair, while PassEnv and UnsetEnv take lists of names, matching how
        /// HandleDirective reads its arguments.
        /// </summary>
        readonly Core.ApeOption[] directives = new Core.ApeOption[]
        {
            new Core.ApeOption(
                PassEnvDirective, ContentCategory.List, FileAccessFlags.All, EAllowOverride.directory,
                "Passes environment variables from the shell"),

            new Core.ApeOption(
                SetEnvDirective, ContentCategory.Pair, FileAccessFlags.All, EAllowOverride.directory,
                "Passes Sets environment variables"),

            new Core.ApeOption(
                UnsetEnvDirective, ContentCategory.List, FileAccessFlags.All, EAllowOverride.directory,
                "Removes variables from the environment")
        };

        #endregion

        /// <summary>
        /// Writes the shared static map on every construction. Indexed assignment overwrites
        /// instead of throwing, so repeated construction leaves the same entries. Each key is a
        /// variable name that, once set, makes Evaluate look up the mapped module.
        /// </summary>
        public EnvModule()
        {
            replacementMap[ApeCache.CacheModule.EnableDirective] = ApeCache.CacheModule.CacheModuleName;
            replacementMap[ApeCache.CacheModule.DebugHeaderDirective] = ApeCache.CacheModule.CacheModuleName;
            replacementMap[ApeCache.CacheModule.ClearDirective] = ApeCache.MemCacheModule.DefaultName;

            replacementMap[Modules.GzipModule.gzipName] = Modules.GzipModule.moduleName;

            replacementMap[Modules.LinkFreezeModule.ModuleFileName] = Modules.LinkFreezeModule.ModuleKey;

            replacementMap[Modules.HotlinkModule.SimpleModTag] = Modules.HotlinkModule.ModuleTag;
            replacementMap[Modules.HotlinkModule.ModTag] = Modules.HotlinkModule.ModuleTag;

            replacementMap["proxy-pass"] = Balancer.ProxyModule.ModuleName;

            replacementMap[Modules.ExpiresModule.ExpiryDeltaKey] = Modules.ExpiresModule.moduleName;

            replacementMap[Capture.DeveloperModule.LibraryName] = Capture.DeveloperModule.ModuleIdentifier;

            replacementMap[DbdExecModule.ExecuteName] = DbdExecModule.ModuleName;
        }

        internal static readonly string EnvModuleName = "env_module";
        /// <summary>
        /// Default value for settings that are never given one and for PassEnv variables absent
        /// from the environment.
        /// </summary>
        internal static readonly string DefaultValue = "-1";

        #region IRuleSet members

        public Core.ApeOption[] Directives
        {
            get { return directives; }
        }

        public string ModuleName
        {
            get { return EnvModuleName; }
        }

        public string SourceFile
        {
            get { return "modules/mod_env.c"; }
        }

        static readonly Dictionary<string, string> replacementMap = new Dictionary<string, string>();

        public static Dictionary<string, string> ReplacementMap
        {
            get { return replacementMap; }
        }

        public CachePolicyFlags Kind
        {
            get { return CachePolicyFlags.Global; }
        }

        public IPolicy Build(IUrlContext context)
        {
            return new DirectiveMap();
        }

        #endregion

        public override string ToString()
        {
            return EnvModuleName;
        }
    }

    internal sealed class DirectiveMap: LoggerBase, Core.IPolicy
    {
        /// <summary>
        /// Renders each setting as a line such as SetEnv FOO bar or UnsetEnv FOO. Lines are
        /// separated by an HTML line break when html is true, and by a newline otherwise. The order
        /// follows the dictionary's enumeration.
        /// </summary>
        public string Describe(bool html)
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            foreach (INamedValue setting in settings.Values)
                text.AppendFormat(setting.Enabled ? "SetEnv {0} {1}" : "UnsetEnv {0}", setting.Value2, setting.Limit).Append(html ? "<br/>" : "\n");
            return text.ToString();
        }

        /// <summary>
        /// Sets or removes the request's variables; a variable of the replacement map switches its
        /// module on for the request.
        /// </summary>
        public Core.Verdict Evaluate(Core.IRequestContext context)
        {
            Ape.Web.RequestContext request = (Ape.Web.RequestContext)context;
            foreach (INamedValue setting in settings.Values)
            {
                string module;
                // An enabled setting looks up a module only when TrySet succeeds and the name is
                // in the replacement map, so a failed set never triggers the lookup.
                if (!setting.Enabled) request.Store.Remove(setting.Value2);
                else if (request.Store.TrySet(setting.Value2, setting.Limit) && EnvModule.ReplacementMap.TryGetValue(setting.Value2, out module))
                    request.Primary.Find(module);
            }
            // Always returns Continue, so this policy never stops a request.
            return Core.Verdict.Continue;
        }
        readonly Dictionary<string, INamedValue> settings = new Dictionary<string, INamedValue>();

        public Dictionary<string, INamedValue> Settings
        {
            get { return settings; }
        }

        #region IPolicy members

        /// <summary>
        /// The other policy must also be a DirectiveMap, or the cast throws InvalidCastException.
        /// Both settings dictionaries are handed to ListOverlapping.
        /// </summary>
        public void Attach(Core.IPolicy other)
        {
            Http.ServerTools.ListOverlapping(((DirectiveMap)other).Settings, settings);
        }

        public override string ToString()
        {
            return EnvModule.EnvModuleName;
        }

        #endregion
    }

    internal sealed class DirectiveSetting : INamedValue
    {
        string value2;
        /// <summary>
        /// Starts as -1, so a setting built without a value reports the default.
        /// </summary>
        string limit = EnvModule.DefaultValue;
        bool enabled;

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public string Value2
        {
            get { return value2; }
            set
            {
                // Both null and empty names throw. A name made only of spaces passes this check
                // and normalizes to an empty string.
                if (string.IsNullOrEmpty(value))
                    throw new System.ArgumentNullException();
                value2 = Normalize(value);
            }
        }

        /// <summary>
        /// Removes leading spaces and tabs and turns the remaining ones into underscores. For
        /// example, " my var " becomes my_var_.
        /// </summary>
        public static string Normalize(string text)
        {
            string result = text;
            result = result.TrimStart(' ', '\t');
            result = result.Replace(' ', '_').Replace('\t', '_');
            return result;
        }

        public string Limit
        {
            get { return limit; }
            set { limit = value; }
        }
    }
}
