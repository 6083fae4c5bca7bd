using System.Collections.Specialized;
using Core;

namespace Modules
{
	internal sealed class LogIoEntry : ApeModules.LoggerBase, Core.IPolicy
	{
		// Not in the first commit: written with the module.
		public Core.Verdict Evaluate(Core.IRequestContext context) { throw new System.NotImplementedException(); }
		public string Describe(bool bCompact)
		{
			return string.Empty;
		}

		public void Attach(Core.IPolicy b)
		{
		}

		public override string ToString()
		{
			return LogIoModule.ModuleName;
		}

		/// <summary>
		/// Estimates header bytes: name plus value plus 3 for ": " and the line break, e.g. "Host:
		/// a.b" gives 4+3+3 = 10.
		/// </summary>
		private static int GetHeadersSize(NameValueCollection headers)
		{
			int size = 0;
			foreach (string name in headers)
			{
				size += name.Length + headers[name].Length + 3;
			}
			return size;
		}
	}
}
