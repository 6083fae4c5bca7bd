/*
 * Decides for each request whether a GET is answered from a memory or disk cache store and, on a
 * miss, copies the response so it can be stored afterwards. Evaluate runs at two pipeline stages.
 * At AuthenticateRequest, Lookup picks a store by path prefix and builds a hashed key. It then
 * either writes a stored snapshot and ends the request, or installs a ResponseCapture filter and
 * parks it in the HttpContext items. At PostReleaseRequestState, Store takes that capture back,
 * derives a lifetime from the response headers and hands it to the capture. The capture writes to
 * the store only once both Save and Close have happened, in either order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using Ape.Web;
using Core;
using Http;
using Talvotra.Ape.Mod.Cache;

namespace ApeCache
{
	internal partial class CacheModule
	{
		/// <summary>
		/// Empty body, so calling it has no effect.
		/// </summary>
		void Initialize() { }
	}

	/// <summary>
	/// cache_module's configuration in a context: at AuthenticateRequest a cached answer is sent
	/// (or the response is captured), at PostReleaseRequestState the captured answer is stored.
	/// </summary>
	internal class CacheConfig : IPolicy
	{
		/// <summary>
		/// Prefix and store pairs in the order added; FindStore keeps the longest prefix that
		/// matches, and the first one among prefixes of equal length.
		/// </summary>
		internal readonly List<KeyValuePair<string, AccessDecision>> Enabled = new List<KeyValuePair<string, AccessDecision>>();
		/// <summary>
		/// Path prefixes that turn caching off; they win over both Enabled and the enable variable.
		/// </summary>
		internal readonly List<string> Disabled = new List<string>();
		/// <summary>
		/// When not empty, only these query values enter the key and the rest of the query string
		/// is left out.
		/// </summary>
		internal readonly List<string> VaryByParams = new List<string>();
		internal readonly List<string> VaryByHeaders = new List<string>();
		/// <summary>
		/// Seconds to keep an answer; used only with IgnoreNoLastMod, when neither Expires nor
		/// Last-Modified parses.
		/// </summary>
		internal readonly IntBox DefaultExpire = new IntBox(3600);
		/// <summary>
		/// Upper bound in seconds on every lifetime GetTimeout returns.
		/// </summary>
		internal readonly IntBox MaxExpire = new IntBox(86400);
		/// <summary>
		/// Share of an answer's age since Last-Modified that becomes its lifetime.
		/// </summary>
		internal readonly DoubleBox LastModifiedFactor = new DoubleBox(0.1);
		internal readonly BoolBox IgnoreCacheControl = new BoolBox(false);
		internal readonly BoolBox IgnoreNoLastMod = new BoolBox(false);
		internal readonly BoolBox StoreNoStore = new BoolBox(false);
		internal readonly BoolBox StorePrivate = new BoolBox(false);
		internal readonly BoolBox IgnoreQueryString = new BoolBox(false);
		internal readonly BoolBox DebugHeader = new BoolBox(false);

		public void Attach(IPolicy parent)
		{
			// A parent that is not a CacheConfig leaves this context unchanged.
			CacheConfig other = parent as CacheConfig;
			if (other == null) return;
			// The parent's prefixes go after this context's own, so on a tie in length FindStore
			// keeps the context's own entry.
			Enabled.AddRange(other.Enabled);
			Disabled.AddRange(other.Disabled);
			// An empty parent list keeps this context's list, and a non-empty one replaces it
			// whole: own [a] and parent [b, c] give [b, c].
			if (other.VaryByParams.Count > 0) { VaryByParams.Clear(); VaryByParams.AddRange(other.VaryByParams); }
			if (other.VaryByHeaders.Count > 0) { VaryByHeaders.Clear(); VaryByHeaders.AddRange(other.VaryByHeaders); }
			DefaultExpire.CopyFrom(other.DefaultExpire);
			MaxExpire.CopyFrom(other.MaxExpire);
			LastModifiedFactor.CopyFrom(other.LastModifiedFactor);
			IgnoreCacheControl.CopyFrom(other.IgnoreCacheControl);
			IgnoreNoLastMod.CopyFrom(other.IgnoreNoLastMod);
			StoreNoStore.CopyFrom(other.StoreNoStore);
			StorePrivate.CopyFrom(other.StorePrivate);
			IgnoreQueryString.CopyFrom(other.IgnoreQueryString);
			DebugHeader.CopyFrom(other.DebugHeader);
		}

		public Verdict Evaluate(IRequestContext context)
		{
			// Any IRequestContext that is not a RequestContext throws InvalidCastException here.
			RequestContext request = (RequestContext)context;
			// Only the lookup stage can return something other than Continue, namely Done on a
			// hit; stages other than these two do nothing.
			if (request.State2 == CachePolicyFlags.AuthenticateRequest) return Lookup(request);
			if (request.State2 == CachePolicyFlags.PostReleaseRequestState) Store(request);
			return Verdict.Continue;
		}

		public string Describe(bool html)
		{
			// Writes the settings back as one directive line each; the Vary lines appear only when
			// their lists are not empty.
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, AccessDecision> pair in Enabled)
				sb.AppendFormat("CacheEnable {0} {1}", pair.Value == AccessDecision.Disk ? "disk" : "mem", pair.Key).AppendLine();
			foreach (string url in Disabled) sb.AppendFormat("CacheDisable {0}", url).AppendLine();
			sb.AppendFormat("CacheDefaultExpire {0}", DefaultExpire).AppendLine();
			sb.AppendFormat("CacheMaxExpire {0}", MaxExpire).AppendLine();
			sb.AppendFormat("CacheLastModifiedFactor {0}", LastModifiedFactor).AppendLine();
			sb.AppendFormat("CacheIgnoreCacheControl {0}", IgnoreCacheControl).AppendLine();
			sb.AppendFormat("CacheIgnoreNoLastMod {0}", IgnoreNoLastMod).AppendLine();
			sb.AppendFormat("CacheStoreNoStore {0}", StoreNoStore).AppendLine();
			sb.AppendFormat("CacheStorePrivate {0}", StorePrivate).AppendLine();
			sb.AppendFormat("CacheIgnoreQueryString {0}", IgnoreQueryString).AppendLine();
			if (VaryByParams.Count > 0) sb.AppendFormat("CacheVaryByParams {0}", string.Join(" ", VaryByParams.ToArray())).AppendLine();
			if (VaryByHeaders.Count > 0) sb.AppendFormat("CacheVaryByHeaders {0}", string.Join(" ", VaryByHeaders.ToArray())).AppendLine();
			sb.AppendFormat("CacheDebugHeader {0}", DebugHeader).AppendLine();
			return sb.ToString();
		}

		public override string ToString()
		{
			// Shows the module's name instead of the settings; Describe gives the settings.
			return CacheModule.CacheModuleName;
		}

		/// <summary>
		/// The store of the longest CacheEnable prefix of the path (or the one the cache-enable
		/// variable names); None under a CacheDisable prefix.
		/// </summary>
		AccessDecision FindStore(RequestContext request, string path)
		{
			// Prefixes are compared case-insensitively, so "/Img" disables "/img/a.png" as well.
			foreach (string url in Disabled)
				if (path.StartsWith(url, StringComparison.OrdinalIgnoreCase)) return AccessDecision.None;
			string value;
			AccessDecision store = AccessDecision.None;
			// A store named in the request's enable variable overrides the Enabled table when
			// TryGetStoreType accepts it.
			if (request.Store.TryGet(CacheModule.EnableDirective, out value) && CacheModule.TryGetStoreType(value, out store)) return store;
			// Starting at -1 lets an empty prefix match too; with ("/a", Mem) and ("/a/b", Disk),
			// the path "/a/b/c" gets Disk, because 4 is greater than 2.
			int length = -1;
			foreach (KeyValuePair<string, AccessDecision> pair in Enabled)
			{
				if (pair.Key.Length > length && path.StartsWith(pair.Key, StringComparison.OrdinalIgnoreCase))
				{
					length = pair.Key.Length;
					store = pair.Value;
				}
			}
			return store;
		}

		/// <summary>
		/// MD5 of host, path, query (all of it, only the CacheVaryByParams, or none) and the
		/// CacheVaryByHeaders values, in hex.
		/// </summary>
		string MakeKey(HttpRequest request)
		{
			StringBuilder key = new StringBuilder();
			// Host and path always go in, so the same path on two hosts gives two keys.
			key.Append(request.Url.Host).Append(request.Path);
			if (VaryByParams.Count > 0)
			{
				// For host "h", path "/p", VaryByParams [x] and query "?x=1&y=2", the text is
				// "h/p&x=1"; a parameter that is absent adds "&x=" with nothing after it.
				foreach (string name in VaryByParams) key.Append('&').Append(name).Append('=').Append(request.QueryString[name]);
			}
			else if (!IgnoreQueryString.Value)
			{
				// Url.Query carries its leading "?", and is empty when there is no query.
				key.Append(request.Url.Query);
			}
			// Each header adds a newline, its name, a colon and its value, so a header that is
			// absent still changes the text.
			foreach (string name in VaryByHeaders) key.Append('\n').Append(name).Append(':').Append(request.Headers[name]);
			StringBuilder hex = new StringBuilder();
			// Each hash byte becomes two lowercase hex digits, so the key is twice as long as the
			// digest.
			foreach (byte b in new HashBuilder().AppendEncoded(key.ToString(), Encoding.UTF8).ComputeHash2()) hex.Append(b.ToString("x2"));
			return hex.ToString();
		}

		/// <summary>
		/// Used only for the debug headers, so a header that fails to append never stops the
		/// request.
		/// </summary>
		static void AddHeader(IRequestContext context, string name, string value)
		{
			// Mono lacks HeadersWritten; a header after the headers went out is dropped.
			try { context.Response.AppendHeader(name, value); }
			catch (HttpException) { }
		}

		Verdict Lookup(RequestContext request)
		{
			HttpRequest http = request.Request;
			AccessDecision storeType = FindStore(request, http.Path);
			// The method must be exactly "GET"; HEAD and every other method are never served or
			// captured.
			if (storeType == AccessDecision.None || http.HttpMethod != "GET") return Verdict.Continue;
			// The store is looked up by module name on the primary node; a node that is missing or
			// is not an IAccessChecker turns caching off for the request.
			IAccessChecker store = request.Primary.GetNode(storeType == AccessDecision.Disk ? DiskCacheModule.ModuleId : MemCacheModule.DefaultName) as IAccessChecker;
			if (store == null) return Verdict.Continue;
			string key = MakeKey(http);
			// Debug headers come on either through the setting or through the request's debug
			// variable.
			bool debug = DebugHeader.Value || request.Store.Has(CacheModule.DebugHeaderDirective);
			if (request.Store.Has(CacheModule.ClearDirective))
			{
				// The clear variable hands the key to the store's IsAllowed and skips the read;
				// the response is still captured below, so a fresh answer can take the entry's
				// place.
				store.IsAllowed(request, key);
				if (debug) AddHeader(request, CacheModule.CacheClearedHeader, key);
			}
			else if (IgnoreCacheControl.Value || !IsNoCache(http.Headers["Cache-Control"]) && !IsNoCache(http.Headers["Pragma"]))
			{
				// Anything the store returns that is not a snapshot counts as a miss.
				HttpResponseSnapshot entry = store.GetRule(request, key) as HttpResponseSnapshot;
				if (entry != null)
				{
					int sent = entry.WriteTo(request.Response);
					// An answer that ends here passes the output filters (logio's count) only after the access log is written.
					object counter;
					// The byte count is added only when logio put a counter in the context items.
					if (request.ContextItems.TryGetValue(Modules.LogIoModule.ModuleName, out counter)) ((Modules.CountingStream)counter).Written += sent;
					if (debug) AddHeader(request, CacheModule.CacheHeader, "HIT");
					// Ending here returns Done, so the capture below is never installed for a hit.
					request.End();
					return Verdict.Done;
				}
			}
			// The capture wraps the current filter, so output still flows through it to the client
			// while a copy is kept.
			ResponseCapture capture = new ResponseCapture(request.Response.Filter, store, key, debug);
			request.Response.Filter = capture;
			// Kept in the HttpContext items so that Store, at a later stage, finds the same
			// capture.
			request.Application2.Context.Items[CacheModule.ResponseContentKey] = capture;
			return Verdict.Continue;
		}

		static bool IsNoCache(string value)
		{
			// A case-insensitive substring test, so "no-cache" anywhere in the value counts; null
			// gives false.
			return value != null && value.IndexOf("no-cache", StringComparison.OrdinalIgnoreCase) >= 0;
		}

		/// <summary>
		/// Seconds to keep the answer, or 0 when it is not to be stored: from Expires, else from
		/// Last-Modified times CacheLastModifiedFactor, else CacheDefaultExpire with
		/// CacheIgnoreNoLastMod; at most CacheMaxExpire.
		/// </summary>
		int GetTimeout(HttpResponse response)
		{
			// ASP.NET keeps Cache-Control in CacheControl ("private" unless the page sets another).
			string control = response.Headers["Cache-Control"] ?? "";
			// no-store is looked for in the header and in CacheControl together, but private only
			// in the header; StoreNoStore and StorePrivate turn each check off.
			if (!StoreNoStore.Value && (control + response.CacheControl).IndexOf("no-store", StringComparison.OrdinalIgnoreCase) >= 0) return 0;
			if (!StorePrivate.Value && control.IndexOf("private", StringComparison.OrdinalIgnoreCase) >= 0) return 0;
			DateTime date;
			double seconds;
			// Both dates are read as UTC; an Expires in the past gives a negative count, so the
			// answer is not stored.
			if (DateTime.TryParse(response.Headers["Expires"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date))
				seconds = (date - DateTime.UtcNow).TotalSeconds;
			else if (DateTime.TryParse(response.Headers["Last-Modified"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date))
				seconds = (DateTime.UtcNow - date).TotalSeconds * LastModifiedFactor.Value;
			else if (IgnoreNoLastMod.Value)
				seconds = DefaultExpire.Value;
			else
				return 0;
			// Taking the minimum before the cast keeps far dates inside int; the cast truncates,
			// so 0.9 seconds becomes 0 and nothing is stored.
			return (int)Math.Min(seconds, MaxExpire.Value);
		}

		void Store(RequestContext request)
		{
			// Null when Lookup installed no capture, for instance on a hit, a non-GET or with no
			// store.
			ResponseCapture capture = request.Application2.Context.Items[CacheModule.ResponseContentKey] as ResponseCapture;
			if (capture == null) return;
			HttpResponse response = request.Response;
			// A status outside AllowedStatusCodes gives 0, so nothing is saved, though debug still
			// reports MISS.
			int timeout = CacheModule.AllowedStatusCodes.Contains(response.StatusCode) ? GetTimeout(response) : 0;
			if (timeout > 0) capture.Save(request, timeout);
			if (capture.Debug)
			{
				AddHeader(request, CacheModule.CacheHeader, "MISS");
				if (timeout > 0) AddHeader(request, CacheModule.CacheTimeoutHeader, timeout.ToString(CultureInfo.InvariantCulture));
			}
		}
	}

	/// <summary>
	/// The response filter that keeps a copy of the body; the copy is stored once the body is
	/// complete (Save and Close both done).
	/// </summary>
	internal sealed class ResponseCapture : Stream
	{
		/// <summary>
		/// The filter that was in place before; every write is passed on to it.
		/// </summary>
		readonly Stream inner;
		/// <summary>
		/// Holds the whole body in memory until it is stored.
		/// </summary>
		readonly MemoryStream copy = new MemoryStream();
		readonly IAccessChecker store;
		readonly string key;
		public readonly bool Debug;
		/// <summary>
		/// Set by Save and cleared by Flush2; non-null means Save has come but the body is not yet
		/// stored.
		/// </summary>
		IRequestContext context;
		int timeout;
		/// <summary>
		/// Set on the first Close; lets a later Save store at once.
		/// </summary>
		bool closed;

		public ResponseCapture(Stream inner, IAccessChecker store, string key, bool debug)
		{
			this.inner = inner;
			this.store = store;
			this.key = key;
			Debug = debug;
		}

		/// <summary>
		/// If Close came first the body is complete and is stored now; otherwise Close stores it.
		/// </summary>
		public void Save(IRequestContext context, int timeout)
		{
			this.context = context;
			this.timeout = timeout;
			if (closed) Flush2();
		}

		/// <summary>
		/// Stores the body with the headers as they stand once the filters ran (gzip adds its own).
		/// </summary>
		void Flush2()
		{
			// The headers are read at the time of storing, so they include whatever the filters
			// set; the timeout goes both into the snapshot and to CheckAccess.
			store.CheckAccess(context, key, new HttpResponseSnapshot(copy.ToArray(), HttpResponseSnapshot.ReadHeaders(context.Response), timeout), timeout);
			context = null;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			// The copy is written before passing the bytes on, so the stored body matches what the
			// inner filter got.
			copy.Write(buffer, offset, count);
			inner.Write(buffer, offset, count);
		}

		public override void Close()
		{
			// Only the first Close can store; the inner stream is closed on every call.
			if (!closed)
			{
				closed = true;
				if (context != null) Flush2();
			}
			inner.Close();
		}

		public override void Flush() { inner.Flush(); }
		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		/// <summary>
		/// Length and Position both report the bytes copied so far.
		/// </summary>
		public override long Length { get { return copy.Length; } }
		public override long Position { get { return copy.Length; } set { throw new NotSupportedException(); } }
		public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
	}
}
