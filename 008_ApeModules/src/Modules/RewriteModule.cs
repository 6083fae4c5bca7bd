namespace Modules {
	using System;
	using System.Web;
	using System.Web.Caching;

	using f;

	/// <summary>
	/// Describes mod_rewrite to the module registry: its identifier, directive table, source file
	/// and pipeline phase.
	/// </summary>
	internal class RewriteModule : ModuleBase, HotlinkModuleBase {
		internal static string ModuleIdentifier = "rewrite_module";
		internal static string ModuleDisplayName = "mod_rewrite";

		internal static string DeveloperHeaderName = "X-mod_rewrite_for_mod_developer";
		internal static string LogHeaderName = "X-ISAPI-REWRITE-LOG";

		#region Casper
		public DirectiveInfo[] Directives {
			get { return DIRECTIVES; }
		}

		public string ModuleId {
			get { return ModuleIdentifier; }
		}

		public string SourceFile {
			get { return "mudules/mod_rewrite.c"; }
		}

		public ModuleCategory Flags {
			// Places this module in the phase that maps a URI to an internal path.
			get { return ModuleCategory.RUNWAY_MAP_URI_TO_INTERNAL; }
		}
		#endregion

		readonly DirectiveInfo[] DIRECTIVES;
		CASPER_INFO _casper_info;
	}
}
