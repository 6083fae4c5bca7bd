/*
 * Registers the mod_filter directives and routes each one to a FilterRuleSet. CreateHandler gives
 * a URL context its own FilterRuleSet. HandleDirective casts the handler to that type, passes the
 * arguments to its methods, and returns what they return.
 */
using System;
using System.Collections.Generic;
using Talvotra.Ape;

namespace Modules
{
	class FilterModule : Core.IRuleSet
	{
		public Core.ApeOption[] Directives
		{
			get
			{
				return directives;
			}
		}
		public string ModuleName
		{
			get
			{
				return ModuleIdentifierText;
			}
		}
		public string SourceFile
		{
			get
			{
				return "modules/mod_filter.so";
			}
		}
		public Core.CachePolicyFlags Kind
		{
			get
			{
				return Core.CachePolicyFlags.FILTER_MOD;
			}
		}
		public Core.IPolicy CreateHandler(Core.IUrlContext owner)
		{
			return new FilterRuleSet();
		}
		public bool HandleDirective(Core.IUrlContext config, Core.IPolicy cfg, string directive, List<string> pars, ELimit where)
		{
			// cfg must be a FilterRuleSet; any other object makes the cast throw.
			FilterRuleSet config_global = (FilterRuleSet)cfg;
			switch (directive)
			{
				case "filterdeclare":
					return config_global.TrySetFilterType(pars[0], pars[1]);

				case "filterprovider":
					// Exactly four arguments are required; any other count is rejected without
					// calling AddRule.
					if (4 != pars.Count)
					{
						return false;
					}
					return config_global.AddRule(pars[0], pars[1], pars[2], pars[3]);

				case "filterchain":
					// The whole argument list is passed, so the chain takes any number of entries.
					return config_global.AddChain(pars);

				case "filterprotocol":
					// With three arguments all are passed. Otherwise the first two are passed with
					// an empty middle argument, so the last argument of a two-argument line stays
					// last.
					if (3 == pars.Count)
					{
						return config_global.AddRuleUnsupported(pars[0], pars[1], pars[2]);
					}

					return config_global.AddRuleUnsupported(pars[0], string.Empty, pars[1]);
			}

			// Any directive without a case here returns false.
			return false;
		}
		private readonly Core.ApeOption[] directives = new Core.ApeOption[]
		{
			new Core.ApeOption( "FilterDeclare", Core.ContentCategory.Declare_0, Core.FileAccessFlags.Not_for_binding, EAllowOverride.Not_allowed, "Declares a filter" ),
            new Core.ApeOption( "FilterProvider", Core.ContentCategory.AnyNumberOfTokens, Core.FileAccessFlags.Not_for_binding, EAllowOverride.Not_allowed, "Registers a content filter" ),
            new Core.ApeOption( "FilterChain", Core.ContentCategory.AnyNumberOfTokens, Core.FileAccessFlags.Not_for_binding, EAllowOverride.Not_allowed, "Configures the filter chain" ),
            new Core.ApeOption( "FilterTrace", Core.ContentCategory.Trace_0, Core.FileAccessFlags.Not_for_binding, EAllowOverride.Not_allowed, "Gets debug/diagnostic information from mod_filter" ),
            new Core.ApeOption( "FilterProtocol", Core.ContentCategory.Proto_0, Core.FileAccessFlags.Not_for_binding, EAllowOverride.Not_allowed, "Deals with correct HTTP protocol handling" )
		};
		/// <summary>
		/// Returned by ModuleName.
		/// </summary>
		internal static string ModuleIdentifierText = "filter_module";
	}
}
