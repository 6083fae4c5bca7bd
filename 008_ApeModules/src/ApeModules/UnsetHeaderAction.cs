/*
 * Removes the header with all its values and is marked non-persistent. A missing header leaves the
 * collection unchanged.
 */
using Talvotra.Ape;
using System.Web;
using System.Collections.Specialized;

namespace ApeModules {
	internal sealed class UnsetHeaderAction : HeaderAction {
		public UnsetHeaderAction() {
			isPersistent = false;
		}

		protected override void ApplyToHeaders(string value, string substitution, Core.IRequestContext context, NameValueCollection headers) {
			headers.Remove(headerName);
		}
	}
}
