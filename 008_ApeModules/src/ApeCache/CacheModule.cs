/*
 * Registers the cache directives, parses each one into a CacheConfig policy and keeps shared
 * lookup tables for cache stores. The host gets a fresh config from Build and then passes it each
 * parsed directive through HandleDirective. HandleDirective casts the policy back to CacheConfig
 * and writes list entries, numbers or on/off flags into it. Store names in CacheEnable are
 * resolved through tables that the static constructor fills, and ValidateStore checks that the
 * matching store module exists in the context before an entry is added. The static Backend, the
 * store tables and the status-code list are shared by all instances.
 */
using System.Collections;
using System.Collections.Generic;
using System.Web;
using Core;
using Talvotra.Ape;

namespace ApeCache
{
    internal partial class CacheModule: IRuleSet
    {
        /// <summary>
        /// Dispatches on the exact lowercase directive name. Each entry of the directives table,
        /// once lowercased, has a branch here, and any other name returns false.
        /// </summary>
        public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit)
        {
            // The policy must be the CacheConfig produced by Build, otherwise this cast throws
            // InvalidCastException.
            CacheConfig config = (CacheConfig)policy;
            switch(directive)
            {
            // CacheEnable takes two arguments: a store name (none, mem or disk, in any letter
            // case) and a second value that is paired with the store type in Enabled. With fewer
            // than two arguments the indexing throws ArgumentOutOfRangeException.
            case "cacheenable":
                AccessDecision storeType;
                // An unknown store name returns false before anything is validated or added.
                if(!TryGetStoreType(arguments[0], out storeType)) return false;
                // Throws when the chosen store module is missing from the context, so no entry is
                // recorded for it. The none type passes without a check.
                ValidateStore(storeType, context);
                // Entries accumulate, so repeated CacheEnable lines add further pairs rather than
                // replacing earlier ones.
                config.Enabled.Add(new KeyValuePair<string, AccessDecision>(arguments[1], storeType));
                return true;
            case "cachedisable": config.Disabled.Add(arguments[0]); return true;
            // int.Parse throws FormatException or OverflowException on non-numeric or out-of-range
            // text instead of returning false.
            case "cachedefaultexpire": config.DefaultExpire.Value = int.Parse(arguments[0]); return true;
            case "cachemaxexpire": config.MaxExpire.Value = int.Parse(arguments[0]); return true;
            // Parsed with the invariant culture, so a value such as 0.1 reads as one tenth
            // whatever the server locale is.
            case "cachelastmodifiedfactor": config.LastModifiedFactor.Value = double.Parse(arguments[0], System.Globalization.CultureInfo.InvariantCulture); return true;
            // Each flag case returns SetFlag's result, so a value other than on or off makes the
            // whole directive fail.
            case "cacheignorecachecontrol": return SetFlag(config.IgnoreCacheControl, arguments[0]);
            case "cacheignorenolastmod": return SetFlag(config.IgnoreNoLastMod, arguments[0]);
            case "cachestorenostore": return SetFlag(config.StoreNoStore, arguments[0]);
            case "cachestoreprivate": return SetFlag(config.StorePrivate, arguments[0]);
            case "cacheignorequerystring": return SetFlag(config.IgnoreQueryString, arguments[0]);
            case "cachedebugheader": return SetFlag(config.DebugHeader, arguments[0]);
            // Every argument is appended, and repeated directives keep appending, so the key takes
            // in the values of all such lines together.
            case "cachevarybyparams": config.VaryByParams.AddRange(arguments); return true;
            case "cachevarybyheaders": config.VaryByHeaders.AddRange(arguments); return true;
            }
            // Directives not handled here are reported back as unhandled.
            return false;
        }

        /// <summary>
        /// Accepts on or off in any letter case, such as On or OFF. Any other text returns false
        /// and leaves the box unchanged.
        /// </summary>
        static bool SetFlag(Http.BoolBox box, string value)
        {
            switch(value.ToLowerInvariant())
            {
            case "on": box.Value = true; return true;
            case "off": box.Value = false; return true;
            }
            return false;
        }
        #region Defines

        /// <summary>
        /// Both identifiers hold the same string, which ModuleName and ToString return.
        /// </summary>
        public static readonly string CacheModuleName = "cache_module";
        public static readonly string ModuleIdentifier = "cache_module";

        public static readonly string SourceFileName = "modules/mod_cache.c";
        public static readonly string CacheHeader = "X-Ape-Cache";

        public static readonly string CacheTimeoutHeader = "X-Ape-Cache-Timeout";
        public static readonly string CacheClearedHeader = "X-Ape-Cache-Cleared";

        /// <summary>
        /// These hyphenated names are keys of EnvModule's replacement map. It links the enable and
        /// debug-header names to this module and the clear name to the memory cache module.
        /// </summary>
        public static readonly string EnableDirective = "cache-enable";
        public static readonly string DebugHeaderDirective = "cache-debug-header";
        public static readonly string ClearDirective = "cache-clear";
        public static readonly string ResponseContentKey = "Talvotra.Ape.Mod.mod_cache.RESPONSE_CONTENT";

        /// <summary>
        /// Holds only 200 once the static constructor has run; it is filled once and shared by
        /// every instance.
        /// </summary>
        public static readonly ArrayList AllowedStatusCodes = new ArrayList();

        /// <summary>
        /// Filled by the static constructor: storeTypes maps lowercase names to store types, and
        /// storeNames maps Memory and Disk back to store module names. None has no name entry.
        /// </summary>
        static readonly Dictionary<AccessDecision, string> storeNames = new Dictionary<AccessDecision, string>(2);
        static readonly Dictionary<string, AccessDecision> storeTypes = new Dictionary<string, AccessDecision>(2);
        /// <summary>
        /// A single backend object shared by all CacheModule instances for the lifetime of the
        /// type.
        /// </summary>
        static internal CacheBackend Backend = new CacheBackend();

        #endregion

        #region IRuleSet members

        public ApeOption[] Directives
        {
            get { return directives; }
        }

        public string ModuleName
        {
            get { return CacheModuleName; }
        }

        public string SourceFile
        {
            get { return SourceFileName; }
        }

        /// <summary>
        /// Combines the four policy scopes that this module reports through Kind.
        /// </summary>
        static readonly CachePolicyFlags category =
            CachePolicyFlags.Global | CachePolicyFlags.Request | CachePolicyFlags.Response | CachePolicyFlags.Output;

        public CachePolicyFlags Kind
        {
            get { return category; }
        }

        /// <summary>
        /// Runs Initialize and discards any exception it throws, so setup errors do not interrupt
        /// construction.
        /// </summary>
        void TryInitialize()
        {
            try
            {
                Initialize();
            }
            catch {}
        }

        /// <summary>
        /// Declares thirteen directives with their argument shapes. CacheEnable takes a pair, and
        /// the two Vary directives take lists. The six Flag entries are exactly the ones
        /// HandleDirective routes through SetFlag.
        /// </summary>
        readonly ApeOption[] directives =
        {
            new ApeOption(
                "CacheDefaultExpire", ContentCategory.Number, FileAccessFlags.All, EAllowOverride.options,
                "Default cache duration when no expiry date is specified"),

            new ApeOption(
                "CacheDisable", ContentCategory.Single, FileAccessFlags.All, EAllowOverride.options,
                "Disables caching of specified URLs"),

            new ApeOption(
                "CacheEnable", ContentCategory.Pair, FileAccessFlags.All, EAllowOverride.options,
                "Enables caching of specified URLs"),

            new ApeOption(
                "CacheIgnoreCacheControl", ContentCategory.Flag, FileAccessFlags.All, EAllowOverride.options,
                "Ignores request to not serve cached content to client"),

            new ApeOption(
                "CacheIgnoreNoLastMod", ContentCategory.Flag, FileAccessFlags.All, EAllowOverride.options,
                "Ignores the fact that a response has no Last Modified header"),

            new ApeOption(
                "CacheLastModifiedFactor", ContentCategory.Number, FileAccessFlags.All, EAllowOverride.options,
                "Sets the factor used to compute an expiry date based on the LastModified date"),

            new ApeOption(
                "CacheMaxExpire", ContentCategory.Number, FileAccessFlags.All, EAllowOverride.options,
                "Sets maximum time in seconds to cache a document"),

            new ApeOption(
                "CacheStoreNoStore", ContentCategory.Flag, FileAccessFlags.All, EAllowOverride.options,
                "Attempts to cache requests or responses that have been marked as no-store"),

            new ApeOption(
                "CacheStorePrivate", ContentCategory.Flag, FileAccessFlags.All, EAllowOverride.options,
                "Attempts to cache responses that the server has marked as private"),

            new ApeOption(
                "CacheIgnoreQueryString", ContentCategory.Flag, FileAccessFlags.All, EAllowOverride.options,
                "CacheIgnoreQueryString On directive cancels addition of request parameters to the cache key"),

            new ApeOption(
                "CacheVaryByParams", ContentCategory.List, FileAccessFlags.All, EAllowOverride.options,
                "Defines request parameters to be included into cache key"),

            new ApeOption(
                "CacheVaryByHeaders", ContentCategory.List, FileAccessFlags.All, EAllowOverride.options,
                "Defines request headers to be included into cache key"),

            new ApeOption(
                "CacheDebugHeader", ContentCategory.Flag, FileAccessFlags.All, EAllowOverride.options,
                "Show mod_cache's debug header in the http response")
        };

        #endregion

        public CacheModule()
        {
            TryInitialize();
        }

        /// <summary>
        /// Fills the store tables before any instance exists. For example, TryGetStoreType with
        /// Disk lowercases it to disk and yields AccessDecision.Disk, whose store name is
        /// mod_disk_cache.
        /// </summary>
        static CacheModule()
        {
            storeTypes["none"] = AccessDecision.None;
            storeTypes["mem"] = AccessDecision.Memory;
            storeTypes["disk"] = AccessDecision.Disk;

            storeNames[AccessDecision.Memory] = "mod_mem_cache";
            storeNames[AccessDecision.Disk] = "mod_disk_cache";

            AllowedStatusCodes.AddRange(new int[] { 200 });
        }

        /// <summary>
        /// Returns false for None and for any type other than Memory and Disk, leaving storeName
        /// null.
        /// </summary>
        internal static bool TryGetStoreName(AccessDecision storeType, out string storeName)
        {
            return storeNames.TryGetValue(storeType, out storeName);
        }

        /// <summary>
        /// Lowercases the name before the lookup, so MEM and mem both resolve to Memory. A null
        /// name throws from ToLowerInvariant.
        /// </summary>
        internal static bool TryGetStoreType(string name, out AccessDecision storeType)
        {
            if(storeTypes.TryGetValue(name.ToLowerInvariant(), out storeType))
                return true;

            return false;
        }

        /// <summary>
        /// Requires the store's module in the context: Memory looks for the memory cache module and
        /// Disk for the disk cache module. A missing module throws an Exception whose message is
        /// that module's name. Other store types, including None, pass unchecked.
        /// </summary>
        internal static void ValidateStore(AccessDecision storeType, IUrlContext context)
        {
            switch(storeType)
            {
            case AccessDecision.Memory:
                if(context.Find(MemCacheModule.DefaultName) == null)
                    throw new System.Exception(MemCacheModule.DefaultName);

                break;

            case AccessDecision.Disk:
                if(context.Find(DiskCacheModule.ModuleId) == null)
                    throw new System.Exception(DiskCacheModule.ModuleId);

                break;
            }
        }

        #region IRuleSet members

        public override string ToString()
        {
            return CacheModuleName;
        }

        #endregion

        /// <summary>
        /// Each call returns a new empty CacheConfig, the type that HandleDirective casts its
        /// policy to.
        /// </summary>
        public IPolicy Build(IUrlContext context)
        {
            return new CacheConfig();
        }
    }
}
