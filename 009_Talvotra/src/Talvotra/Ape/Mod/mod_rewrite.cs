using System.Web;
using Talvotra.Ape.Common;
using IRequestContext = Core.IRequestContext;

namespace Talvotra.Ape.Mod
{
	class mod_rewrite
	{
		/// <summary>
		/// The request's query with its leading '?', or "" without one.
		/// </summary>
		public static string extractQuery(IRequestContext requestContext)
		{
			return requestContext.Request.Url.Query;
		}

		public static string IDENTIFIER = "rewrite_module";
		public static string LOGHEADERNAME = "X-ISAPI-REWRITE-LOG";
	}
}
