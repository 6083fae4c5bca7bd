/*
 * Registers the four environment-variable directives as one rule set. The option table describes
 * each directive, and Build creates a new empty ReplaceRuleSet on every call. HandleDirective
 * parses each directive occurrence into a rule and appends it to that set. ModuleName, the
 * explicit IRuleSet.ModuleName and ToString all report the same name.
 */
using System.Collections.Generic;
using Core;

namespace ApeModules
{
	class SslModuleNames : LoggerBase, Core.IRuleSet
	{
		/// <summary>
		/// These are lower-case directive names. BrowserMatchRule tests the directive with
		/// StartsWith(Browsermatch), which matches Browsermatchnocase as well.
		/// </summary>
		internal const string Setenvif = "setenvif";
		internal const string Setenvifnocase = "setenvifnocase";
		internal const string Browsermatch = "browsermatch";
		internal const string Browsermatchnocase = "browsermatchnocase";
		/// <summary>
		/// All four entries share the same ContentCategory, access flags and override value; only
		/// the name and help text differ.
		/// </summary>
		readonly ApeOption[] apacheRules = {
				new ApeOption(
					Browsermatch,
					ContentCategory.TAKE23,
					FileAccessFlags.ACCESS_CONF,
					Talvotra.Ape.EAllowOverride.OPTIONS,
					"Sets environment variables conditional on HTTP User-Agent"
				),
				new ApeOption(
					Browsermatchnocase,
					ContentCategory.TAKE23,
					FileAccessFlags.ACCESS_CONF,
					Talvotra.Ape.EAllowOverride.OPTIONS,
					"Sets environment variables conditional on User-Agent regardless of case"
				),
				new ApeOption(
					Setenvif,
					ContentCategory.TAKE23,
					FileAccessFlags.ACCESS_CONF,
					Talvotra.Ape.EAllowOverride.OPTIONS,
					"Sets environment variables based on attributes of the request"
				),
				new ApeOption(
					Setenvifnocase,
					ContentCategory.TAKE23,
					FileAccessFlags.ACCESS_CONF,
					Talvotra.Ape.EAllowOverride.OPTIONS,
					"Sets environment variables based on attributes of the request regardless of case"
				),
			};

		public ApeOption[] Directives
		{
			get { return apacheRules; }
		}

		string Core.IRuleSet.ModuleName
		{
			get { return ModuleName; }
		}

		public string SourceFile
		{
			get { return "modules/mod_setenvif.c"; }
		}

		/// <summary>
		/// Kind combines the limit, filter and output flags, the same values that conditions report
		/// as their Rank.
		/// </summary>
		public CachePolicyFlags Kind
		{
			get
			{
				return CachePolicyFlags.limit | CachePolicyFlags.filter | CachePolicyFlags.output;
			}
		}

		internal static readonly string ModuleName = "setenvif_module";
		// Obfuscated string holder: blank placeholder for a hidden string.
		internal static readonly string alw = "";

		public IPolicy Build(IUrlContext context)
		{
			return new ReplaceRuleSet();
		}

		/// <summary>
		/// The cast assumes policy was produced by Build. The arguments go on as one line, and
		/// every directive reports success.
		/// </summary>
		public bool HandleDirective(IUrlContext context, IPolicy policy, string name, List<string> args, Talvotra.Ape.ELimit limit)
		{
			ReplaceRuleSet state = (ReplaceRuleSet)policy;
			BrowserMatchRule t = new BrowserMatchRule(string.Join(" ", args), name, context);
			state.Rules.Add(t.ParseDirective());
			return true;
		}

		public override string ToString()
		{
			return ModuleName;
		}
	}
}
