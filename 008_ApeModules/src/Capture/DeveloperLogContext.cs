/*
 * Runs developer debug sessions at BeginRequest and EndRequest. At the start it records the
 * session id in the context items, hands snapshot requests to the snapshot handler, and turns an
 * ape_debug query value into a cookie. At the end it captures headers, cookies, server variables,
 * timing and log lines of any other request into an application-wide SnapshotQueue under the
 * session id, which StaticFileHandler drains.
 */
using System.Web;
using System.Text;
using Talvotra.Ape;

namespace Capture {
	internal sealed class DeveloperLogContext : Core.IPolicy {
		/// <summary>
		/// In a debug session (the ape_debug query value or the mod_developer cookie is the key
		/// SetEnv mod_developer gives, '_' and the session id): at the start the snapshot request
		/// (getDeveloperInfo) goes to the snapshot handler and other responses get the debugger
		/// script; at the end the request is captured for its session.
		/// </summary>
		public Core.Verdict Evaluate(Core.IRequestContext context) {
			Ape.Web.RequestContext request = (Ape.Web.RequestContext) context;
			string session = GetSession(request);
			if (session == null) {
				return Core.Verdict.Continue;
			}
			// Snapshot requests are never captured themselves, so polling for snapshots does not
			// fill the queue with its own entries.
			bool snapshots = request.ReadBody().EndsWith("/" + DeveloperModule.InfoFunctionName, System.StringComparison.OrdinalIgnoreCase);
			if (request.State2 == Core.CachePolicyFlags.BeginRequest) {
				// StaticFileHandler reads the session id from this item to know which snapshots to
				// return.
				request.ContextItems[DeveloperModule.LibraryName] = session;
				if (snapshots) {
					context.SetHandlerType(EHandlerType.CopiedFilter);
					return Core.Verdict.Done;
				}
				string query = context.Request.QueryString[DeveloperModule.DebugKey];
				if (query != null) {
					// For example, ?ape_debug=K_7 sets the cookie mod_developer=K_7 with path '/',
					// so later requests anywhere on the site carry the session without the query.
					HttpCookie cookie = new HttpCookie(DeveloperModule.LibraryName, query);
					cookie.Path = "/";
					context.Response.Cookies.Add(cookie);
				}
				request.Session.Exists(DeveloperScriptStream.FilterKey);
			} else if (!snapshots) {
				RequestSnapshot snapshot = new RequestSnapshot();
				snapshot.RequestHeaders = CollectionConverter.ToDictionary(context.Request.Headers);
				snapshot.RequestCookies = CollectionConverter.ToCookieList(context.Request.Cookies);
				snapshot.ResponseHeaders = CollectionConverter.ToDictionary(context.Response.Headers);
				snapshot.ResponseCookies = CollectionConverter.ToCookieList(context.Response.Cookies);
				snapshot.ServerVariables = CollectionConverter.ToDictionary(context.Request.ServerVariables);
				snapshot.General = new System.Collections.Generic.Dictionary<string, string> {
					{ "Url", context.Request.RawUrl }, { "Method", context.Request.HttpMethod },
					{ "Status", context.Response.StatusCode.ToString() }, { "ContentType", context.Response.ContentType } };
				snapshot.Timing = new System.Collections.Generic.Dictionary<string, System.DateTime> { { "Start", request.CreatedAt }, { "End", System.DateTime.Now } };
				// The request's own log comes first, followed by the lines gathered through
				// AppendLine.
				snapshot.Logs = new System.Collections.Generic.Dictionary<string, string> { { "Ape", request.Log2 + Content } };
				HttpApplicationState application = request.Application2.Application;
				// Concurrent requests share the queue in application state, so it is fetched,
				// created on first use and filled under the application lock.
				using (new ApplicationLock(application)) {
					SnapshotQueue queue = (SnapshotQueue) application.Get(DeveloperModule.LogEntryListModuleName);
					if (queue == null) {
						queue = new SnapshotQueue();
						application.Set(DeveloperModule.LogEntryListModuleName, queue);
					}
					queue.AddSnapshot(session, snapshot);
				}
			}
			return Core.Verdict.Continue;
		}

		/// <summary>
		/// The session id of a debug session whose key matches the configured one, else null.
		/// </summary>
		private static string GetSession(Ape.Web.RequestContext request) {
			// The query value takes precedence over the cookie. With key K, the client value K_42
			// yields 42, while K42, a missing value, or an empty or unset key yields null.
			string key, client = request.Request.QueryString[DeveloperModule.DebugKey];
			if (client == null) {
				HttpCookie cookie = request.Request.Cookies[DeveloperModule.LibraryName];
				client = cookie == null ? null : cookie.Value;
			}
			if (client == null || !request.Store.TryGet(DeveloperModule.LibraryName, out key) || string.IsNullOrEmpty(key)
				|| !client.StartsWith(key + "_", System.StringComparison.Ordinal)) {
				return null;
			}
			return client.Substring(key.Length + 1);
		}
		private StringBuilder content = new StringBuilder();

		public string Content {
			get {
				return content.ToString();
			}
		}

		/// <summary>
		/// Lines are joined with CRLF, with no separator before the first line.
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
		/// Attaching another policy merges nothing, and each instance keeps its own lines.
		/// </summary>
		public void Attach(Core.IPolicy policy) {
			
		}
	}
}
