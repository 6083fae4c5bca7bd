/*
 * Developer module with no directives that takes part in BeginRequest and EndRequest. Its
 * constructor registers the developer filter resolver with the owner. Build gives each URL context
 * a DeveloperLogContext, and the static names are keys shared by the debug-session code.
 */
using System.Collections.Generic;
using Talvotra.Ape;

namespace Capture {
	/// <summary>
	/// The developer module in Ape provides information that can be useful during development of web applications.
	/// </summary>
	internal sealed class DeveloperModule : Core.IRuleSet {
		/// <summary>
		/// Registers the script filter ("developer") with the module registry.
		/// </summary>
		public DeveloperModule(Ape.Web.RequestContext2 owner) {
			owner.SetEntry(DeveloperScriptStream.FilterKey, new DeveloperFilterProvider());
		}

		public Core.ApeOption[] Directives {
			get {
				return directives;
			}
		}

		public string ModuleName {
			get {
				return ModuleIdentifier;
			}
		}

		public string SourceFile {
			get {
				return sourceFile;
			}
		}

		public Core.CachePolicyFlags Kind {
			get {
				return Core.CachePolicyFlags.EndRequest
					| Core.CachePolicyFlags.BeginRequest;
			}
		}

		public Core.IPolicy Build(Core.IUrlContext urlContext) {
			return new DeveloperLogContext();
		}

		public bool HandleDirective(Core.IUrlContext urlContext, Core.IPolicy policy, string directive, List<string> arguments, Talvotra.Ape.ELimit limit) {
			// There are no directives to handle, so every directive is reported as unhandled.
			return false;
		}

		public static readonly string ModuleIdentifier = "developer_module";

		/// <summary>
		/// This name serves as the cookie name, the context-item key and the store key that holds
		/// the configured session key.
		/// </summary>
		public static readonly string LibraryName = "mod_developer";

		/// <summary>
		/// Application-state key of the SnapshotQueue that the log context fills and the handler
		/// drains.
		/// </summary>
		public static readonly string LogEntryListModuleName = "mod_developer_logentrylist";

		public static readonly string InfoFunctionName = "getDeveloperInfo";

		public static readonly string DebugKey = "ape_debug";

		private readonly string sourceFile = "modules/developer.c";

		private readonly Core.ApeOption[] directives = new Core.ApeOption[0];
	}
}
