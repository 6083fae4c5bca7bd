/*
 * Registers the SEO link filter and parses its SeoRule and SeoCond directives into a RuleSet built
 * for each config block. Each directive's raw argument is split by DirectivePatterns.Re into a
 * pattern, a replacement and optional flags. SeoCond compiles a condition and queues it on the
 * RuleSet as pending, while SeoRule adds a rule.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Web;
using Talvotra.Ape;
using Core;
using Http;

namespace ApeModules
{
	/// <summary>
	/// mod_seo Apache module
	/// </summary>
	sealed class SeoModule : LoggerBase, IRuleSet
	{
		/// <summary>
		/// Registers the link filter (mod_seo) with the module registry.
		/// </summary>
		public SeoModule(Ape.Web.RequestContext2 owner)
		{
			// Rules2 is static, so every SeoModule registers the same factory under "mod_seo".
			owner.SetEntry(DefaultModuleName, Rules2);
		}

		public Core.IPolicy Build(Core.IUrlContext context)
		{
			Ape.Web.ConfigBlock block = (Ape.Web.ConfigBlock)context;
			// The context must be a ConfigBlock; the RuleSet is built from its base path and
			// lowercase name.
			return new RuleSet(block.BasePath, block.LowerName);
		}
		/// <summary>
		/// 2097152 bytes is 2 * 1024 * 1024.
		/// </summary>
		public const long MaxBodySize = 2097152L;
		
		#region IRuleSet Members
		
		private readonly ApeOption[] commands = new ApeOption[]		
		{
			new ApeOption("SeoRule", ContentCategory.RawArgs, FileAccessFlags.All, EAllowOverride.Indexes, "Defines the SEO rule for replasing links on the pages"),
			new ApeOption("SeoCond", ContentCategory.RawArgs, FileAccessFlags.All, EAllowOverride.Indexes, "Defines a condition for the following SeoRule")
		};

		public ApeOption[] Directives { get { return commands; } }

		internal static readonly string ModuleTag = "seo_module";
		public bool HandleDirective(IUrlContext context, IPolicy threadData, string name, List<string> args, ELimit limit)
		{
			RuleSet threadConfig = (RuleSet)(object)threadData;
			string key = name;
			switch (key)
			{
				case "seorule":
					// Escaped spaces are rewritten to \x20 so that a space inside a part does not
					// split it, turning "a\ b" into "a\x20b".
					string name2 = args[0].Replace("\\ ", "\\x20");
					if (!DirectivePatterns.Re.IsMatch(name2))
						throw new App.Errors.ParseException("SeoRule directive is incorrect. Please check syntax");
					Match match = DirectivePatterns.Re.Match(name2);
					string reg = match.Groups[1].Value;
					string replacewith = match.Groups[2].Value;
					// When the flags group is missing, the rule gets an empty string rather than
					// null.
					string args3 = match.Groups[3].Success ? match.Groups[3].Value : "";                        
					RewriteRule2 rule = new RewriteRule2(reg, replacewith, args3);
					threadConfig.AddRule(rule);
					return true;
				case "seocond":
					// As the rewrite engine's RewriteCond: test string, condition pattern, [flags] (the fuller copy, Modules/SeoModule.cs).
					Match cond = DirectivePatterns.Re.Match(args[0].Replace("\\ ", "\\x20"));
					// Unlike SeoRule, a malformed condition, or one that fails to compile, returns
					// false instead of throwing.
					if (!cond.Success)
						return false;
					var condition = new Talvotra.Ape.Mod.RewriteCond(cond.Groups[1].Value, cond.Groups[2].Value, cond.Groups[3].Success ? cond.Groups[3].Value : "");
					if (!condition.Compile())
						return false;
					threadConfig.AddPendingCondition(condition);
					return true;
				
			}
			// Any directive other than these two throws.
			throw new NotSupportedException();
		}

		public string ModuleName { get { return ModuleTag; } }

		public string SourceFile { get { return "modules/mod_seo.c"; } }

		public CachePolicyFlags Kind { get { return CachePolicyFlags.CmdTableInModules; } }

		public static string DefaultModuleName = "mod_seo";

		public override string ToString()
		{
			return ModuleTag;
		}
		public static readonly HandlerFactory Rules2 = new HandlerFactory();		
		#endregion
	}
}
