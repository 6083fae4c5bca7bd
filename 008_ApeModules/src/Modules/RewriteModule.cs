/*
 * Describes the rewrite module and turns its directives into ModuleConfig state. Build gives each
 * configuration context a fresh ModuleConfig. HandleDirective casts the policy it receives back to
 * ModuleConfig and, by lowercase directive name, stores engine, base, options, log and map
 * settings or queues conditions and rules. Rule-like directives all pass through Add, which checks
 * the pattern and the rule before appending it.
 */
namespace Modules {
	using System;
	using System.Web;
	using System.Web.Caching;

	using Core;
	using System.Collections.Generic;
	using Talvotra.Ape;
	using Talvotra.Ape.Mod;
	using ApeModules;

	internal class RewriteModule : ApeModules.LoggerBase, Core.IRuleSet {
		internal static string ModuleIdentifier = "rewrite_module";
		internal static string ModuleDisplayName = "mod_rewrite";

		internal static string DeveloperHeaderName = "X-mod_rewrite_for_mod_developer";
		internal static string LogHeaderName = "X-ISAPI-REWRITE-LOG";

		#region Casper
		/// <summary>
		/// Returns the same array built in the constructor, so callers share its entries.
		/// </summary>
		public Core.ApeOption[] Directives {
			get { return DIRECTIVES; }
		}

		public string ModuleName {
			get { return ModuleIdentifier; }
		}

		public string SourceFile {
			get { return "mudules/mod_rewrite.c"; }
		}

		public Core.CachePolicyFlags Kind {
			get { return Core.CachePolicyFlags.RUNWAY_MAP_URI_TO_INTERNAL; }
		}
		#endregion

		readonly Core.ApeOption[] DIRECTIVES;
		CASPER_INFO _casper_info;

		public RewriteModule() {
			DIRECTIVES = new Core.ApeOption[] {
				new Core.ApeOption("RewriteEngine", ContentCategory.Flag, FileAccessFlags.All, EAllowOverride.FileInfo, "On or Off to enable or disable (default) the whole rewriting engine"),
				new Core.ApeOption("RewriteBase", ContentCategory.Take1, FileAccessFlags.All, EAllowOverride.FileInfo, "the base URL of the per-directory context"),
				new Core.ApeOption("RewriteCond", ContentCategory.Take23, FileAccessFlags.All, EAllowOverride.FileInfo, "an input string and a to be applied regexp-pattern"),
				new Core.ApeOption("RewriteRule", ContentCategory.Take23, FileAccessFlags.All, EAllowOverride.FileInfo, "an URL-applied regexp-pattern and a substitution URL"),
				new Core.ApeOption("RewriteProxy", ContentCategory.Take23, FileAccessFlags.All, EAllowOverride.FileInfo, "an URL-applied regexp-pattern and a proxied URL"),
				new Core.ApeOption("RewriteHeader", ContentCategory.TakeOneOrMore, FileAccessFlags.All, EAllowOverride.FileInfo, "a header name, a regexp-pattern and a substitution value"),
				new Core.ApeOption("RewriteServerVariable", ContentCategory.TakeOneOrMore, FileAccessFlags.All, EAllowOverride.FileInfo, "a server variable name, a regexp-pattern and a substitution value"),
				new Core.ApeOption("RewriteMap", ContentCategory.Take23, FileAccessFlags.All, EAllowOverride.FileInfo, "a mapname and a filename"),
				new Core.ApeOption("RewriteOptions", ContentCategory.Take1, FileAccessFlags.All, EAllowOverride.FileInfo, "Inherit: the rules of the parent context apply after these"),
				new Core.ApeOption("RewriteLog", ContentCategory.Take1, FileAccessFlags.All, EAllowOverride.FileInfo, "the filename of the rewriting logfile"),
				new Core.ApeOption("RewriteLogLevel", ContentCategory.Take1, FileAccessFlags.All, EAllowOverride.FileInfo, "the level of the rewriting logfile verbosity (0=none, 1=std, .., 9=max)"),
			};
		}

		public Core.IPolicy Build(Core.IUrlContext context) {
			return new ModuleConfig(context);
		}

		/// <summary>
		/// RewriteCond lines wait for the next rule; a rule whose flags do not compile is refused, one whose
		/// pattern does not compile throws RegexCompileException.
		/// </summary>
		public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, List<string> args, ELimit limit) {
			// The switch compares exactly, so directive must arrive in lowercase; an unknown name
			// returns false. Missing required arguments throw from the list indexer.
			ModuleConfig config = (ModuleConfig)policy;
			switch (directive) {
				// Any value other than on, in any case, turns the engine off.
				case "rewriteengine": config.IsEnabled = string.Equals(args[0], "on", StringComparison.OrdinalIgnoreCase); return true;
				case "rewritebase": config.VirtualPath = args[0]; return true;
				case "rewriteoptions": config.IsInherited = string.Equals(args[0], "inherit", StringComparison.OrdinalIgnoreCase); return true;
				// The log file name is resolved through the context and kept in CacheSize. The
				// level must parse as an int, or int.Parse throws FormatException.
				case "rewritelog": config.CacheSize = context.Resolve(args[0]); return true;
				case "rewriteloglevel": config.MaxSize = int.Parse(args[0]); return true;
				case "rewritemap": config.AddRule(new RewriteMap(context, args[0], args[1], Flags(args, 2))); return true;
				case "rewritecond":
					Talvotra.Ape.Mod.RewriteCond cond = new Talvotra.Ape.Mod.RewriteCond(args[0], args[1], Flags(args, 2));
					// A condition that fails to compile is refused and not queued, so the next
					// rule does not receive it.
					if (!cond.Compile()) return false;
					config.AddDirectiveEntry(cond);
					return true;
				case "rewriterule": return Add(config, new Talvotra.Ape.Mod.RewriteRule(args[0], args[1], Flags(args, 2)));
				case "rewriteproxy": return Add(config, new RewriteProxy(args[0], args[1], Flags(args, 2)));
				// Header and server-variable entries take three arguments, so their flags are at
				// index 3 rather than 2.
				case "rewriteheader": return Add(config, new RewriteHeader(args[0], args[1], args[2], Flags(args, 3)));
				case "rewriteservervariable": return Add(config, new RewriteServerVariable(args[0], args[1], args[2], Flags(args, 3)));
			}
			return false;
		}

		/// <summary>
		/// Returns the optional flags argument, or an empty string when fewer arguments were given;
		/// two arguments with index 2 give "".
		/// </summary>
		static string Flags(List<string> args, int index) {
			return args.Count > index ? args[index] : "";
		}

		/// <summary>
		/// Proxy, header and server-variable entries are passed here, so they derive from
		/// RewriteRule and go through the same check.
		/// </summary>
		static bool Add(ModuleConfig config, Talvotra.Ape.Mod.RewriteRule rule) {
			// The Regex is built only to test the pattern. An invalid pattern raises
			// ArgumentException, which becomes RegexCompileException carrying the pattern, before
			// rule.Compile is tried.
			try { new System.Text.RegularExpressions.Regex(rule.Pattern); }
			catch (ArgumentException) { throw new App.Errors.RegexCompileException(rule.Pattern); }
			if (!rule.Compile()) return false;
			config.AppendPipelineEntry(rule);
			return true;
		}
	}

	/// <summary>
	/// The module descriptor's Casper record; nothing reads it.
	/// </summary>
	internal class CASPER_INFO {
	}
}
