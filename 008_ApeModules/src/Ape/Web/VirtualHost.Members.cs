namespace Ape.Web {
	internal partial class VirtualHost {
		/// <summary>
		/// True when one of the host's entries matches the request's site id, site name,
		/// application pool or application path.
		/// </summary>
		public bool Matches(RequestContext context) {
			UrlPattern key = RequestKey(context);
			foreach (UrlPattern pattern in patterns) {
				if (pattern.Matches(key)) return true;
			}
			return false;
		}

		/// <summary>
		/// True for a host that applies to every request (all its entries are "*").
		/// </summary>
		public bool MatchesFallback(RequestContext context) {
			foreach (UrlPattern pattern in patterns) {
				if (pattern.Path != "*" || pattern.Query != "*") return false;
			}
			return Matches(context);
		}

		private static UrlPattern RequestKey(RequestContext context) {
			var key = new UrlPattern();
			key.Protocol = context.Request.ServerVariables["INSTANCE_ID"];
			key.Host = System.Web.Hosting.HostingEnvironment.SiteName;
			key.Port = "apppool#" + context.Request.ServerVariables["APP_POOL_ID"];
			key.Path = context.Request.ApplicationPath;
			key.Query = "";
			return key;
		}
	}
}
