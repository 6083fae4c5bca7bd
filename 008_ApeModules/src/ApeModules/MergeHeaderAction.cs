/*
 * Appends the value to a comma-separated header only when no existing entry equals it. A missing
 * or empty header is simply set to the value.
 */
using System;
using Talvotra.Ape;
using System.Web;
using System.Collections.Specialized;

namespace ApeModules {
	internal sealed class MergeHeaderAction : HeaderAction {
		protected override void ApplyToHeaders(string value, string substitution, Core.IRequestContext context, NameValueCollection headers) {
			if (!string.IsNullOrEmpty(headers[headerName])) {
				string[] values = headers[headerName].Split(new char[] {','});

				foreach (string s in values) {
					// Entries are trimmed and compared exactly and case-sensitively. 'gzip, br'
					// with 'br' stays unchanged, and with 'zstd' it becomes 'gzip, br, zstd'.
					if (s.Trim() == value) {
						return;
					}
				}

				headers[headerName] = headers[headerName] + ", " + value;
			} else {
				headers[headerName] = value;
			}
		}
	}
}
