/*
 * Adds the rendered value as one more entry under the header name and keeps any values already
 * present.
 */
using Talvotra.Ape;
using System.Web;
using System.Collections.Specialized;

namespace ApeModules {
	internal sealed class AddHeaderAction : HeaderAction {
		protected override void ApplyToHeaders(string value, string substitution, Core.IRequestContext context, NameValueCollection headers) {
			headers.Add(headerName, value);
		}
	}
}
