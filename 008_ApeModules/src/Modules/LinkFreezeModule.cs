/*
 * Describes the linkfreeze rule set: it registers a shared engine with the owner, lists three
 * directives, creates a fresh FreezeConfig per URL context through Build, and applies each parsed
 * directive to that config in HandleDirective. Each rule is compiled when its directive is read,
 * before it is added to the config's rule list.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

using System.IO;
using System.Reflection.Emit;

namespace Modules
{
	internal class LinkFreezeModule : ApeModules.LoggerBase, Core.IRuleSet {
		/// <summary>
		/// Registers the link filter (linkfreeze) with the module registry.
		/// </summary>
		public LinkFreezeModule(Ape.Web.RequestContext2 owner) {
			owner.SetEntry(ConfigPrefix, Engine);
		}

		/// <summary>
		/// LinkFreezeEngine On|Off; LinkFreezePageSizeLimit bytes; LinkFreezeRule chars expression [options].
		/// </summary>
		public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit) {
			// The policy must be the FreezeConfig that Build created; any other type makes this
			// cast throw InvalidCastException.
			FreezeConfig config = (FreezeConfig)policy;
			switch (directive) {
				case "linkfreezeengine":
					// Case-insensitive: "On" or "ON" enable the engine, and any other value, "yes"
					// included, disables it.
					config.Enabled = string.Compare(arguments[0], "on", true) == 0;
					return true;
				case "linkfreezepagesizelimit":
					// Parsed with the invariant culture; a non-numeric value makes long.Parse
					// throw instead of returning false.
					config.MaxSize = long.Parse(arguments[0], System.Globalization.CultureInfo.InvariantCulture);
					return true;
				case "linkfreezerule":
					// Needs two or three arguments and a first argument of exactly three
					// characters; for example "abc" passes but "ab" makes the method return false.
					if (arguments.Count < 2 || arguments.Count > 3 || arguments[0].Length != 3) return false;
					// Note the order: the optional third argument goes in as the second
					// constructor parameter and the expression as the third.
					LinkFreezeRule rule = new LinkFreezeRule(arguments[0], arguments.Count > 2 ? arguments[2] : null, arguments[1]);
					rule.Compile();
					config.Rules.Add(rule);
					return true;
			}
			// Directive names that match none of the three lowercase cases fall through to false.
			return false;
		}
		/// <summary>
		/// 2097152 equals 2 × 1024 × 1024.
		/// </summary>
		public const long MaxPageSize = 2097152L;
		public Core.ApeOption[] Directives {
			get {
				return this.directives;
			}
		}

		public string ModuleName {
			get {
				return ModuleKey;
			}
		}

		public string SourceFile {
			get {
				return "mod_linkfreeze.c";
			}
		}

		public Core.CachePolicyFlags Kind {
			get {
				return Core.CachePolicyFlags.Standard;
			}
		}

		public Core.IPolicy Build(Core.IUrlContext context) {
			return new FreezeConfig();
		}

		/// <summary>
		/// Accepts "*" with parts left null; otherwise splits on "=" dropping empty pieces,
		/// requires exactly two, and turns each piece other than "/" into a lowercased extension,
		/// e.g. "HTML=Htm" gives ".html" and ".htm", while "a=b=c" fails.
		/// </summary>
		private static bool TryParseRule(string rule, out string[] parts) {
			parts = null;
			if (rule != "*") {
				parts = rule.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 2) {
					if (parts[0] != "/") {
						parts[0] = "." + parts[0].ToLowerInvariant();
					}
					if (parts[1] != "/") {
						parts[1] = "." + parts[1].ToLowerInvariant();
					}
				} else {
					return false;
				}
			}
			return true;
		}

		private readonly Core.ApeOption[] directives = new Core.ApeOption[] { new Core.ApeOption("LinkFreezeEngine", Core.ContentCategory.Flag, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Enables mod_linkfreeze functionality"), new Core.ApeOption("LinkFreezePageSizeLimit", Core.ContentCategory.Take1, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Sets maximum page size to be processed by mod_linkfreeze"), new Core.ApeOption("LinkFreezeRule", Core.ContentCategory.Iterate, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Specifies peculiarities of mod_linkfreeze behavior") };

		public static string ModuleKey = "linkfreeze_module";

		public static readonly FreezeRuleAdapter Engine = new FreezeRuleAdapter();

		public static string ConfigPrefix = "linkfreeze";

		public static string ModuleFileName = "mod_linkfreeze";

		public static string ModuleBaseName = "mod_linkfreeze_base";
	}
}
