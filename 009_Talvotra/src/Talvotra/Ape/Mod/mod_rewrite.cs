using System.Web;
using Talvotra.Ape.Common;

namespace Talvotra.Ape.Mod
{
	/// <summary>
	/// A query of "" means no query is extracted in this context.
	/// </summary>
	class mod_rewrite
	{
		public static string extractQuery(IRequestContext requestContext)
		{
			return "";
		}

		public static string IDENTIFIER = "rewrite_module";
		public static string LOGHEADERNAME = "X-ISAPI-REWRITE-LOG";
	}
}
