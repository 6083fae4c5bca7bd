using System;
using Talvotra.Ape;
using System.Web;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace ApeModules {
	internal sealed class EditHeaderAction : HeaderAction {
		public EditHeaderAction() {
			isRegex = true;
		}

		protected override void ApplyToHeaders(string value, string substitution, Core.IRequestContext context, NameValueCollection headers) {
			// A missing or empty header has nothing to edit.
			if (string.IsNullOrEmpty(headers[headerName])) {
				return;
			}

			// The first match of the stored pattern is replaced. A pattern that fails to compile logs
			// a warning and then throws ArgumentException.
			try {
				headers[headerName] = new Regex(headerValue).Replace(headers[headerName], substitution, 1);
			} catch (System.ArgumentException) {
				context.Log(Talvotra.Ape.ELogLevel.Warn, this, string.Format("Unable to compile regular expression '{0}'", value), new object[0]);
				throw new System.ArgumentException();
			}
		}

		public override string ToString() {
			return "HeadersActionEdit";
		}
	}
}
