namespace Modules {
	using System;
	using System.Web;
	using System.Web.Caching;

	using Core;

	/// <summary>
	/// Describes mod_rewrite to the module registry: its identifier, directive table, source file
	/// and pipeline phase.
	/// </summary>
	internal class RewriteModule : ApeModules.LoggerBase, Core.IRuleSet {
		internal static string ModuleIdentifier = "rewrite_module";
		internal static string ModuleDisplayName = "mod_rewrite";

		internal static string DeveloperHeaderName = "X-mod_rewrite_for_mod_developer";
		internal static string LogHeaderName = "X-ISAPI-REWRITE-LOG";

		#region Casper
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
			// Places this module in the phase that maps a URI to an internal path.
			get { return Core.CachePolicyFlags.RUNWAY_MAP_URI_TO_INTERNAL; }
		}
		#endregion

		readonly Core.ApeOption[] DIRECTIVES;
		CASPER_INFO _casper_info;
	}
}
