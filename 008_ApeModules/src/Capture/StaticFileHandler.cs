/*
 * HTTP handler that answers a debug session's snapshot request with JSON. The constructor takes
 * the request context from HttpContext.Items and throws when it is missing. Execute reads the
 * session id that DeveloperLogContext stored at BeginRequest, removes that session's snapshots
 * from the application-wide queue and writes them as an indented JSON array before signalling
 * completion.
 */
using System;
using System.Web;
using Talvotra.Ape;

namespace Capture {
	internal sealed partial class StaticFileHandler : Http.HandlerBase {
		private readonly HttpContext httpContext;

		private readonly Core.IRequestContext requestContext;

		private static System.Text.StringBuilder ToJson(System.Collections.Generic.List<RequestSnapshot> snapshots) {
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.Append(Newtonsoft.Json.JsonConvert.SerializeObject(snapshots, Newtonsoft.Json.Formatting.Indented));
			return builder;
		}

		/// <summary>
		/// Returns null when no queue exists yet. The finally block releases the application lock
		/// even if taking the snapshots throws.
		/// </summary>
		private System.Collections.Generic.List<RequestSnapshot> TakeSnapshots(string key) {
			ApplicationLock appLock = new ApplicationLock(this.httpContext.Application);

			try {
				SnapshotQueue queue = (SnapshotQueue) this.httpContext.Application.Get(DeveloperModule.LogEntryListModuleName);
				if (queue != null) {
					return queue.TakeSnapshots(key);
				}
			}
			finally {
				if (appLock != null) {
					appLock.Dispose();
				}
			}
			return null;
		}

		/// <summary>
		/// The snapshots captured for the request's debug session since the last call, as JSON.
		/// </summary>
		public override void Execute() {
			object session;
			((Ape.Web.RequestContext) requestContext).ContextItems.TryGetValue(DeveloperModule.LibraryName, out session);
			System.Collections.Generic.List<RequestSnapshot> snapshots = session == null ? null : TakeSnapshots((string) session);
			httpContext.Response.ContentType = "application/json";
			// With no session, no queue or no snapshots, the response is an empty JSON array, [].
			httpContext.Response.Write(ToJson(snapshots ?? new System.Collections.Generic.List<RequestSnapshot>()).ToString());
			SignalRequestComplete();
		}

		public StaticFileHandler(HttpContext context, AsyncCallback callback) : base(callback) {
			httpContext = context;
			if (context.Items.Contains(Balancer.EnvironmentKeys.RequestContextKey)) {
				requestContext = context.Items[Balancer.EnvironmentKeys.RequestContextKey] as Core.IRequestContext;
			}

			if (requestContext == null) {
				throw new System.Exception("Unable to get request context");
			}
		}
	}
}
