using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Generic;
using System;
using Talvotra.Ape;
using ApeModules;
using Core;
using Http;

namespace Ape.Web
{
	internal partial class ConfigBlock: LoggerBase, IUrlContext
	{
		protected readonly RequestContext2 provider;
		private string displayName;
		private string lowerName;
		private readonly string basePath;
		private readonly FileAccessFlags accessFlags;
		private readonly EAllowOverride allowOverride;
		private readonly string pattern;
		private readonly Regex patternRegex;
		private readonly RequestPhase kind;
		private bool enabled;
		private Dictionary<string, IRuleSet> ruleSets =
			new Dictionary<string, IRuleSet>();
		private readonly SortedList<string, IPolicy> entries =
			new SortedList<string, IPolicy>(new ModuleOrderComparer());
		private readonly List<IUrlContext> children = new List<IUrlContext>();

		private ELimit limit = ELimit.All;

		private readonly List<string> names = new List<string>();

		public ConfigBlock(RequestContext2 context, string name, string path, string directory, FileAccessFlags flags, EAllowOverride overrides, string regexPattern, RequestPhase phase)
		{
			enabled = false;
			provider = context;
			displayName = name;
			basePath = directory;
			accessFlags = flags;
			allowOverride = overrides;
			pattern = regexPattern;
			// The path is stored lower-cased so later lookups compare without regard to case.
			lowerName = path.ToLowerInvariant();
			// Compiled once per block; an invalid pattern throws here and the block is never
			// built.
			patternRegex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled
				| RegexOptions.CultureInvariant);
			kind = phase;
			// The core, module-loading and logging handlers are created eagerly so they always
			// exist in every block; Find needs provider already set, hence this order.
			Find(CoreModuleNames.DefaultName);
			Find(LoadModuleHandler.ModuleFolderName);
			Find(EmbeddedModule.EmbeddedModuleName);
			LoadEntries();
		}
		private ConfigBlock(ConfigBlock source)
		{
			enabled = source.enabled;
			lowerName = source.lowerName;
			basePath = source.basePath;
			// The copy shares the names list and rule-set map with its source, so registering a
			// name in one shows in both.
			names = source.names;
			ruleSets = source.ruleSets;
			limit = source.limit;
			provider = source.provider;
			kind = source.kind;
			patternRegex = source.patternRegex;
			pattern = source.pattern;
			accessFlags = source.accessFlags;
			allowOverride = source.allowOverride;
			// The copy starts with a fresh entries list holding only these three handlers;
			// CloneWithChildren merges the rest. The display name is not copied and stays null.
			Find(CoreModuleNames.DefaultName);
			Find(LoadModuleHandler.ModuleFolderName);
			Find(EmbeddedModule.EmbeddedModuleName);
		}

		/// <summary>
		/// Gets absolute file path of the configuration file in which this mapper object is defined.
		/// </summary>
		public string LowerName
		{
			get { return lowerName; }
		}
		/// <summary>
		/// Gets absolute directory path of the directory, which contains the configuration file in which this 
		/// mapper object is defined.
		/// </summary>
		public string BasePath
		{
			get { return basePath; }
		}
		/// <summary>
		/// Pattern to be used for constructing this object's regular expression object.
		/// </summary>
		public string Pattern
		{
			get { return pattern; }
		}
		/// <summary>
		/// In case this object is construced as configuration file mapper, this is how these files are treated.
		/// </summary>
		public RequestPhase Kind
		{
			get { return kind; }
		}
		/// <summary>
		/// Returns the core module entry defined in this context.
		/// </summary>
		public DirectoryConfig LoadedModule
		{
			get
			{
				return (DirectoryConfig)GetNode(CoreModuleNames.DefaultName);
			}
		}
		/// <summary>
		/// Controls which directives are prohibited from appearing in this mapper object and also other ranks and contexts.
		/// </summary>
		public EAllowOverride AllowOverride { get; private set; }
		/// <summary>
		/// Gets part of absolute file path: the config file name.
		/// </summary>
		public string DisplayName
		{
			get { return displayName; }
		}
		/// <summary>
		/// Gets or sets a value which informs whether this context was already initialized or not.
		/// </summary>
		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public override string ToString()
		{
			return ".htaccess";
		}

		/// <summary>
		/// Returns a reference to directive handler and properties object.
		/// </summary>
		/// <param name="key">Directive name.</param>
		/// <returns>Directive handler and properties object.</returns>
		public IPolicy Find(string key)
		{
			IPolicy policy;
			// Handlers are created lazily from the provider's rule set and cached; an unknown key
			// returns null and caches nothing.
			if (!entries.TryGetValue(key, out policy)) {
				IRuleSet ruleSet = provider.GetRuleSet(key);
				if (ruleSet != null) {
					policy = ruleSet.Build(this);
					entries[key] = policy;
				}
			}
			return policy;
		}
		/// <summary>
		/// Returns a reference to directive handler and properties already defined in this context.
		/// </summary>
		/// <param name="key">Directive name.</param>
		/// <returns>Directive handler and properties object.</returns>
		public IPolicy GetNode(string key)
		{
			IPolicy policy;
			entries.TryGetValue(key, out policy);
			return policy;
		}
		/// <summary>
		/// Records the name of the given directive in this context.
		/// </summary>
		public void Register(string directive)
		{
			// Stored under its own name and only once, so "Require" and "require" count as one name.
			var resolved = Resolve(directive);
			if (!names.Exists(name => string.Equals(name, resolved, StringComparison.OrdinalIgnoreCase))) names.Add(resolved);
		}

		/// <summary>
		/// Returns absolute path beginning with file system root specified in input string.
		/// </summary>
		/// <param name="path">Path to be translated into absolute file system path.</param>
		/// <returns>Absolute path.</returns>
		public string Normalize(string path)
		{
			// Paths starting with '/' are already rooted; any other, including empty, is resolved
			// against BasePath.
			if (path.Length > 0 && path[0] == '/') return path;
			return UrlParser.ResolvePath(BasePath, path);
		}

		public virtual bool PrintDirectives()
		{
			return false;
		}

		public void LoadEntries()
		{
			ruleSets = provider.GetRuleSets(accessFlags, allowOverride);
		}

		public RequestContext2 GetProvider()
		{
			return provider;
		}

		/// <summary>
		/// Erases unhandled directive.
		/// </summary>
		public void ClearNames()
		{
			names.Clear();
		}

		public void MergeFrom(ConfigBlock other)
		{
			// Merging a block into itself would attach each handler to itself, so it is skipped.
			if (this == other) return;
			displayName = other.displayName;
			lowerName = other.lowerName;
			children.AddRange(other.children);
			foreach (var pair in other.entries) {
				if (!entries.ContainsKey(pair.Key)) {
					// Keys missing here get a fresh handler built for this block and then fed the
					// other block's handler; GetRuleSet returning null for such a key throws.
					var policy = provider.GetRuleSet(pair.Key).Build(this);
					policy.Attach(pair.Value);
					entries.Add(pair.Key, policy);
				} else {
					var existing = entries[pair.Key];
					var incoming = pair.Value;
					// Existing handlers absorb the other block's settings rather than being
					// replaced.
					existing.Attach(incoming);
				}
			}
		}

		/// <summary>
		/// Tests whether or not the given regular expression matches the string.
		/// </summary>
		/// <param name="name">The string to match.</param>
		/// <returns>True if matches, else false.</returns>
		public bool MatchesName(string name)
		{
			if (patternRegex.IsMatch(name)) return true;
			return false;
		}
		/// <summary>
		/// Returns a list of the directive names recorded in this context.
		/// </summary>
		public virtual List<string> GetNames()
		{
			return new List<string>(names);
		}
		/// <summary>
		/// Registers condition variable object with this context.
		/// </summary>
		/// <param name="child">Object to be registered with this context.</param>
		public void AddChild(IUrlContext child)
		{
			children.Add(child);
		}
		public void ClearEntries()
		{
			entries.Clear();
		}

		/// <summary>
		/// Sets the given directive handler in this context.
		/// </summary>
		/// <param name="key">Directive name.</param>
		/// <param name="policy">Directive handler used to create new context object.</param>
		[Obsolete]
		public void SetEntry(String key, IPolicy policy)
		{
			entries[key] = policy;
		}

		/// <summary>
		/// Returns copy of the given mapper object.
		/// </summary>
		/// <param name="source">Mapper object to be copied.</param>
		public static ConfigBlock Clone(ConfigBlock source)
		{
			var copy = new ConfigBlock(source);
			return copy;
		}
		/// <summary>
		/// Creates a copy of given mapper object and copies handlers of the given mapper module also.
		/// </summary>
		/// <param name="source">Mapper object to be copied.</param>
		public static ConfigBlock CloneWithChildren(ConfigBlock source)
		{
			var copy = new ConfigBlock(source);
			// The copy already holds the three default handlers, so those keys are merged via
			// Attach while all others get new handlers.
			copy.MergeFrom(source);
			return copy;
		}
	}
}
