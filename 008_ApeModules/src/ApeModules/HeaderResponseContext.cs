/*
 * Runs a URL context's header actions in the order they were configured. Evaluate skips the
 * PreSendRequestHeaders event and, in other events, applies each action whose event flags and
 * status condition fit. The constructor gives the shared template processor the formatters and the
 * handler that action values use.
 */
using System.Collections.Generic;
using Talvotra.Ape;
using System.Web;

namespace ApeModules {
	internal sealed partial class HeaderResponseContext : LoggerBase, Core.IPolicy {
		public string Describe(bool html) {
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			foreach (IHandlerConfig action in actions) {
				text.AppendFormat("{0} {1} {2} {3}", action.Mode2 == HandlerMode.Request ? "RequestHeader" : "Header", action, action.HeaderName, action.Value);
				text.Append(html ? "<br/>" : "\n");
			}
			return text.ToString();
		}

		/// <summary>
		/// Runs the actions that work in the request's current event and allow its status.
		/// </summary>
		public Core.Verdict Evaluate(Core.IRequestContext context) {
			Core.CachePolicyFlags state = ((Ape.Web.RequestContext)context).State2;
			// Headers are only sent after EndRequest, where the actions already ran.
			if (state == Core.CachePolicyFlags.PreSendRequestHeaders) return Core.Verdict.Continue;
			foreach (IHandlerConfig action in actions) {
				if (action.Matches(state) && action.IsStatusAllowed(context.Response.StatusCode)) action.Configure(context, templates);
			}
			return Core.Verdict.Continue;
		}
		/// <summary>
		/// 'D' renders as D= followed by the execution time in microseconds, and 't' renders as a
		/// timestamp. 'e' resolves an environment variable.
		/// </summary>
		public HeaderResponseContext() {
			templates = new Http.TemplateProcessor();
			templates.Formatters['D'] = new Http.RequestResolver(HeaderValueFormatter.FormatValue);
			templates.Formatters['t'] = new Http.RequestResolver(HeaderValueFormatter.FormatTimestamp);
			templates.Handlers['e'] = new Http.VariableResolver(RequestFormatter.EnvironmentVariable);
		}

		public IList<IHandlerConfig> Actions {
			get {
				return actions;
			}
		}

		/// <summary>
		/// The other policy's actions run after this one's. A policy of any other type makes the
		/// cast throw InvalidCastException.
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
