/*
 * Rule set for the LoadModule directive, listed under the same name that ConfigBlock's
 * constructors pass to Find, and keeping no per-context state of its own.
 */
using System;
using System.Collections.Generic;
using Talvotra.Ape;
using Core;

namespace Ape.Web {
	internal partial class LoadModuleHandler: IRuleSet {
		public static readonly string ModuleFolderName = "so_module";
		private readonly RequestContext2 provider;

		/// <summary>
		/// Only one directive is declared here; it takes two arguments and is allowed in server
		/// config.
		/// </summary>
		private readonly ApeOption[] directiveOptions = new[] {
			new ApeOption("LoadModule", ContentCategory.TwoArguments, FileAccessFlags.ServerConfig, EAllowOverride.AllowAuthConfig,
				"Links Talvotra Ape module and adds it to the list of active modules")
		};

		public LoadModuleHandler(RequestContext2 context) {
			provider = context;
		}

		public ApeOption[] Directives {
			get { return this.directiveOptions; }
		}

		public string ModuleName {
			get { return ModuleFolderName; }
		}

		public string SourceFile {
			get { return ""; }
		}

		public CachePolicyFlags Kind {
			get { return CachePolicyFlags.None; }
		}

		/// <summary>
		/// Each call returns a new, empty DirectiveEntryState; the context argument is not used.
		/// </summary>
		public IPolicy Build(IUrlContext context) {
			return new DirectiveEntryState();
		}

		/// <summary>
		/// Matches only the exact lowercase directive name, then lowercases both the module name
		/// and the path before passing them on; any other directive yields false.
		/// </summary>
		public bool HandleDirective(IUrlContext context, IPolicy policy, string directive, List<string> arguments, ELimit limit) {
			if ("loadmodule" == directive) {
				var name = arguments[0].ToLowerInvariant();
				var path = arguments[1].ToLowerInvariant();
				return RegisterModule(name, path, context as ConfigBlock);
			}
			return false;
		}
	}
}
