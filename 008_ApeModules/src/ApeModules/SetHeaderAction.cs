/*
 * Replaces every existing value of the header with the rendered value, or adds the header when it
 * is absent.
 */
using Talvotra.Ape;
using System.Web;
using System.Collections.Specialized;

namespace ApeModules {
	internal sealed class SetHeaderAction : HeaderAction {
		protected override void ApplyToHeaders(string value, string substitution, Core.IRequestContext context, NameValueCollection headers) {
			headers[headerName] = value;
		}
	}
}
