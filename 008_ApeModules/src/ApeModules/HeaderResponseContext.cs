using System.Collections.Generic;
using Talvotra.Ape;
using System.Web;

namespace ApeModules {
	internal sealed partial class HeaderResponseContext : LoggerBase, Core.IPolicy {
		// Not in the first commit: written with the module.
		public string Describe(bool html) { throw new System.NotImplementedException(); }
		public Core.Verdict Evaluate(Core.IRequestContext context) { throw new System.NotImplementedException(); }
		/// <summary>
		/// Registers the 'D' and 't' formatters and the 'e' handler on this policy's own template
		/// processor.
		/// </summary>
		public HeaderResponseContext() {
			templates = new Http.TemplateProcessor();
			templates.Formatters['D'] = new Http.RequestResolver(HeaderValueFormatter.FormatValue);
			templates.Formatters['t'] = new Http.RequestResolver(HeaderValueFormatter.FormatTimestamp);
			templates.Handlers['e'] = new Http.VariableResolver(RequestFormatter.ase);
		}

		public IList<IHandlerConfig> Actions {
			get {
				return actions;
			}
		}

		/// <summary>
		/// The other policy's actions go after these, so existing ones keep their place ahead. The
		/// argument must be a HeaderResponseContext.
		/// </summary>
		public void Attach(Core.IPolicy policy) {
			actions.AddRange(((HeaderResponseContext)policy).Actions);
		}

		public override string ToString() {
			return NegotiationModuleNames.ModuleIdentifier;
		}

		private readonly Http.TemplateProcessor templates;

		private readonly List<IHandlerConfig> actions = new List<IHandlerConfig>();
	}
}
