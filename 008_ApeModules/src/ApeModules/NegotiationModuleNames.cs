/*
 * Defines the headers module's two directives: header for response headers and requestheader for
 * request headers. Both are allowed in server config and .htaccess under the FileInfo override.
 * Build gives each URL context an empty HeaderResponseContext. HandleDirective turns each
 * directive occurrence into a HeaderAction and appends it to that policy, so actions keep their
 * configured order.
 */
using System.Collections.Generic;
using Talvotra.Ape;

namespace ApeModules {
	/// <summary>
	/// The HTTP headers module implements Apache's mod_headers functionality.
	/// </summary>
	///
	/// For the functionality that mod_headers provides in Apache see
	/// <url scheme="http" host="httpd.apache.org" path="/docs/2.0/mod/mod_headers.html"/>
	internal sealed class NegotiationModuleNames : LoggerBase, Core.IRuleSet {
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
				return "modules/mod_headers.c";
			}
		}

		public Core.CachePolicyFlags Kind {
			get {
				return Core.CachePolicyFlags.BeginRequest
					| Core.CachePolicyFlags.PreSendRequestHeaders
					| Core.CachePolicyFlags.EndRequest;
			}
		}

		public Core.IPolicy Build(Core.IUrlContext urlContext) {
			return new HeaderResponseContext();
		}

		public bool HandleDirective(Core.IUrlContext urlContext, Core.IPolicy policy, string directive, List<string> arguments, Talvotra.Ape.ELimit limit) {
			HeaderResponseContext context = (HeaderResponseContext)policy;

			// The rule is parsed before the directive name is checked, so too few arguments throw
			// even for a name this module does not handle.
			HeaderRule rule = new HeaderRule(arguments[0], directive);
			HeaderAction action = null;
			switch (directive) {
				// header creates a response action, and requestheader creates a request action.
				case RequestHeaderKey:
					action = rule.CreateResponseAction();
					break;
				case RequestHeaderName:
					action = rule.CreateRequestAction();
					break;
			}
			if (action != null) {
				context.Actions.Add(action);
				return true;
			}

			// Returning false reports the directive as unhandled. The switch compares names
			// case-sensitively.
			return false;
		}

		public override string ToString() {
			return ModuleIdentifier;
		}

		private readonly Core.ApeOption[] directives = new Core.ApeOption[] {
			new Core.ApeOption(RequestHeaderKey, Core.ContentCategory.ServerConfig | Core.ContentCategory.Htaccess, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Configures HTTP response headers"),
			new Core.ApeOption(RequestHeaderName, Core.ContentCategory.ServerConfig | Core.ContentCategory.Htaccess, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Configures HTTP request headers")
		};

		internal static readonly string ModuleIdentifier = "headers_module";

		internal const string RequestHeaderKey = "header";
		internal const string RequestHeaderName = "requestheader";
	}
}
