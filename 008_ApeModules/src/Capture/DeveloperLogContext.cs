using System.Web;
using System.Text;
using Talvotra.Ape;

namespace Capture {
	internal sealed class DeveloperLogContext : Core.IPolicy {
		// Not in the first commit: written with the module.
		public Core.Verdict Evaluate(Core.IRequestContext context) { throw new System.NotImplementedException(); }
		private StringBuilder content = new StringBuilder();

		public string Content {
			get {
				return content.ToString();
			}
		}

		/// <summary>
		/// Lines are joined by CRLF with no leading separator, e.g. "a" then "b" gives "a\r\nb".
		/// </summary>
		public void AppendLine(Core.IRequestContext context, string line) {
			if (content.Length != 0) {
				content.Append("\r\n");
			}

			content.Append(line);
		}

		public string Describe(bool verbose) {
			return "";
		}

		/// <summary>
		/// Nothing is merged from other policies.
		/// </summary>
		public void Attach(Core.IPolicy policy) {
			
		}
	}
}
