/*
 * The append action joins the value onto an existing header, or sets it when the header is missing
 * or empty. FormatValue renders the value for the D template code.
 */
using Talvotra.Ape;
using System.Web;
using System.Collections.Specialized;

namespace ApeModules {
	internal sealed class AppendHeaderAction : HeaderAction {
		protected override void ApplyToHeaders(string value, string substitution, Core.IRequestContext context, NameValueCollection headers) {
			if (string.IsNullOrEmpty(headers[headerName])) {
				headers[headerName] = value;
			} else {
				// For example, an existing 'a' with value 'b' becomes 'a, b'.
				headers[headerName] = headers[headerName] + ", " + value;
			}
		}
	}

	internal static partial class HeaderValueFormatter {
		public static string FormatValue(Core.IRequestContext context, Http.RequestLevel level) {
			return "D=" + RequestFormatter.ExecutionTimeInMicroseconds(context, level);
		}
	}
}
