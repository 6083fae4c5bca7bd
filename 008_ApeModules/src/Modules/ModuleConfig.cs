namespace Modules {
	using System;
	using System.Collections.Generic;
	using System.Web;

	using Core;
	using Http;

	internal class ModuleConfig : ApeModules.LoggerBase, Core.IPolicy {
		private const int MaxRewriterLogCookieSize = 200;
		private const int MaxNumberOfExecutedRuleInOneRequest = 20;
		private readonly string _allowOverrideWhatIsAllowed;
		private string _baseUrl;
		private bool _rewriteEngineEnabled;
		private bool _rewriterLogEnabled;
		private ServerVariables2 _cookieRewriterLog;
		private readonly Http.StringBox _cacheSize;
		private readonly Http.IntBox _maxSize;
		private RewriteCond _lastRewriteCond;
		private List<RewriteCond> _rewriteConditions;
		private List<RewriteMapEntry> _rewriteRules;


		public string VirtualPath {
			get { return _baseUrl; }
			set {
				_baseUrl = value;
				// A non-empty base URL always ends in a slash, so "/app" becomes "/app/"; an empty
				// value stays empty and a null value throws here.
				if (_baseUrl.Length > 0 && !_baseUrl.EndsWith("/")) {
					_baseUrl = _baseUrl + "/";
				}
			}
		}

		public bool IsEnabled {
			get { return _rewriteEngineEnabled; }
			set { _rewriteEngineEnabled = value; }
		}

		public bool IsInherited {
			get { return _rewriterLogEnabled; }
			set { _rewriterLogEnabled = value; }
		}

		public List<RewriteMapEntry> Rules {
			get { return _rewriteRules; }
		}

		public string CacheSize {
			get { return Http.StringBox.Read(_cacheSize); }
			set { _cacheSize.Text = value; }
		}

		public int MaxSize {
			get { return Http.IntBox.Read(_maxSize); }
			set { _maxSize.Number = value; }
		}

		public List<RewriteCond> Pipeline {
			get { return _rewriteConditions; }
		}

		/// <summary>
		/// A null list is ignored rather than created, so callers must pass an existing list to
		/// collect items.
		/// </summary>
		private static void AppendItem(ref List<string> list, string item) {
			if (list != null) {
				list.Add(item);
			}
		}

		/// <summary>
		/// A pending condition built by AddDirectiveEntry is folded into this entry and then
		/// cleared, so each group of conditions attaches to exactly one pipeline entry.
		/// </summary>
		internal void AppendPipelineEntry(RewriteCond rewriteCond) {
			if (_lastRewriteCond != null) {
				rewriteCond.AppendRewriteCond(_lastRewriteCond);
				_lastRewriteCond = null;
			}

			_rewriteConditions.Add(rewriteCond);
		}

		/// <summary>
		/// Conditions collect in a placeholder entry with empty fields until the next
		/// AppendPipelineEntry call takes them over.
		/// </summary>
		internal void AddDirectiveEntry(Condition condition) {
			if (_lastRewriteCond == null) {
				_lastRewriteCond = new RewriteCond("", "", "");
			}

			_lastRewriteCond.AppendRewriteCond(condition);
		}

		internal void AddRule(RewriteMapEntry rewriteRule) {
			_rewriteRules.Add(rewriteRule);
		}

		internal class ServerVariables2 {
			public string RemoteAddr;
			public string RemoteHost;
			public string RemoteUser;
			public string ServerName;
			public string InstanceId;

			/// <summary>
			/// All five values are read once when the object is built, so later changes to the
			/// request are not seen.
			/// </summary>
			public ServerVariables2(IRequestContext context) {
				RemoteAddr = context.GetServerVariable("REMOTE_ADDR");
				RemoteHost = context.GetServerVariable("REMOTE_HOST");
				RemoteUser = context.GetServerVariable("REMOTE_USER");
				ServerName = context.GetServerVariable("SERVER_NAME");
				InstanceId = context.GetServerVariable("INSTANCE_ID");
			}
		}
	}
}
