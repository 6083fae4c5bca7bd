/*
 * Holds one configured header rule and applies it to a request. A caller checks Matches for the
 * current pipeline event and IsStatusAllowed for the response status, then calls Configure.
 * Configure tests the optional environment condition, renders the value and replacement through
 * the given template processor, picks the request or response header collection and passes all of
 * these to the subclass's ApplyToHeaders. Subclasses differ only in that method and in flags their
 * constructors set.
 */
using Talvotra.Ape;
using System.Web;
using System.Collections.Specialized;

namespace ApeModules {
	internal abstract class HeaderAction : IHandlerConfig {
		public string HeaderName {
			get {
				return headerName;
			}
			set {
				headerName = value;
			}
		}

		public string Value {
			get {
				return headerValue;
			}
			set {
				headerValue = value;
			}
		}

		public HandlerMode Mode2 {
			get {
				return mode;
			}
			set {
				mode = value;
			}
		}

		public MatchScope Condition {
			get {
				return condition;
			}
			set {
				condition = value;
			}
		}

		public string Pattern2 {
			get {
				return pattern;
			}
			set {
				pattern = value;
			}
		}

		public bool AllowMultiple {
			get {
				return allowMultiple;
			}
			set {
				allowMultiple = value;
			}
		}

		public Core.CachePolicyFlags Capabilities {
			get {
				return capabilities;
			}
			set {
				capabilities = value;
			}
		}

		public bool IsPersistent {
			get {
				return isPersistent;
			}
		}

		public string Replacement {
			get {
				return replacement;
			}
			set {
				replacement = value;
			}
		}

		public bool IsRegex {
			get {
				return isRegex;
			}
		}

		/// <summary>
		/// True when the event flags share any bit with capabilities. With the default
		/// PreSendRequestHeaders|EndRequest, EndRequest gives true and BeginRequest gives false.
		/// </summary>
		public bool Matches(Core.CachePolicyFlags flags) {
			return !(0 == (int) (flags & capabilities));
		}

		/// <summary>
		/// Only the OnSuccess condition limits the status, to 200 through 299: 204 passes, and 304
		/// and 404 do not. Any other condition passes every status.
		/// </summary>
		public bool IsStatusAllowed(int statusCode) {
			return MatchScope.OnSuccess != condition ? true : 199 < statusCode && 300 > statusCode;
		}

		/// <summary>
		/// Applies the action to the request or response headers unless its env= condition fails;
		/// the value (not an edit pattern) and the replacement are rendered first.
		/// </summary>
		public void Configure(Core.IRequestContext context, Http.TemplateProcessor processor) {
			// A null or empty pattern means there is no environment condition. A leading '!'
			// inverts the test, so '!X' runs the action only when X is not set.
			if (!string.IsNullOrEmpty(pattern)) {
				bool negated = pattern[0] == '!';
				if (((Ape.Web.RequestContext)context).Store.Has(negated ? pattern.Substring(1) : pattern) == negated) return;
			}
			// A regex value is kept unrendered so template rendering cannot change the pattern
			// text.
			string value = isRegex ? headerValue : processor.RenderTemplate(headerValue, context);
			NameValueCollection headers = mode == HandlerMode.Request ? context.Request.Headers : context.Response.Headers;
			// The classic pipeline's request headers are read-only to modules; they are opened for the change.
			if (mode == HandlerMode.Request) typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(headers, false, null);
			ApplyToHeaders(value, processor.RenderTemplate(replacement, context), context, headers);
		}

		protected abstract void ApplyToHeaders(string value, string substitution, Core.IRequestContext context, NameValueCollection headers);

		protected string headerName;

		protected string headerValue = string.Empty;

		protected string replacement = string.Empty;

		protected HandlerMode mode;

		protected MatchScope condition = MatchScope.OnSuccess;

		protected Core.CachePolicyFlags capabilities = Core.CachePolicyFlags.PreSendRequestHeaders
			| Core.CachePolicyFlags.EndRequest;

		protected string pattern;

		protected bool allowMultiple;

		/// <summary>
		/// Echo and unset actions clear this flag, while the set, add, append, merge and edit
		/// actions keep the default true.
		/// </summary>
		protected bool isPersistent = true;

		/// <summary>
		/// Only the edit action sets this flag, because its value is a regular expression.
		/// </summary>
		protected bool isRegex;
	}
}
