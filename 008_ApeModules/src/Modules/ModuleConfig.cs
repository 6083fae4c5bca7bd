/*
 * Holds one context's rewrite settings and runs them against a request. Directive handlers fill it
 * through the setters and the Add and Append methods. RewriteCond entries collect in
 * _lastRewriteCond until the next rule takes them, so conditions must come before their rule.
 * Attach folds a more specific config into this one, Evaluate walks the rule list with the request
 * path, and Describe prints the settings back as directives.
 */
namespace Modules {
	using System;
	using System.Collections.Generic;
	using System.Web;

	using Core;
	using Http;
	using Talvotra.Ape;
	using RewriteRule = Talvotra.Ape.Mod.RewriteRule;
	using RewriteCond = Talvotra.Ape.Mod.RewriteCond;
	using RewriteMap = ApeModules.RewriteMap;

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
		/// <summary>
		/// Holds pending conditions in a placeholder rule until AppendPipelineEntry hands them to
		/// the next rule.
		/// </summary>
		private RewriteRule _lastRewriteCond;
		private List<RewriteRule> _rewriteConditions;
		private List<RewriteMap> _rewriteRules;
		/// <summary>
		/// Set by the IsEnabled and VirtualPath setters, so Attach copies only the values the other
		/// config gave explicitly.
		/// </summary>
		private bool _engineSet, _optionsSet, _baseSet;


		/// <summary>
		/// In a .htaccess file the base is the folder's URL path, so rules match the path below it.
		/// </summary>
		public ModuleConfig(IUrlContext context) {
			_rewriteConditions = new List<RewriteRule>();
			_rewriteRules = new List<RewriteMap>();
			_cacheSize = new Http.StringBox();
			_maxSize = new Http.IntBox();
			Ape.Web.ConfigBlock block = context as Ape.Web.ConfigBlock;
			// With app path C:\site\, block path C:\site\blog\ and virtual root "/", path is
			// "/blog" and the base becomes "/blog/". A block at the app root gives "/".
			if (block != null && block.Kind == RequestPhase.All) {
				string root = HttpRuntime.AppDomainAppPath.TrimEnd('/', '\\');
				string folder = block.BasePath.TrimEnd('/', '\\');
				string path = folder.Length > root.Length ? folder.Substring(root.Length).Replace('\\', '/') : "";
				VirtualPath = HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + path + "/";
			}
		}

		/// <summary>
		/// Takes the more specific settings: its rules replace these (RewriteOptions inherit puts
		/// these after its own), maps add up; RewriteEngine, RewriteBase and the log are taken when set.
		/// </summary>
		public void Attach(IPolicy parent) {
			ModuleConfig other = (ModuleConfig)parent;
			if (other._engineSet) IsEnabled = other._rewriteEngineEnabled;
			if (other._baseSet) { _baseUrl = other._baseUrl; _baseSet = true; }
			if (other._cacheSize.IsSet) CacheSize = other.CacheSize;
			if (other._maxSize.IsSet) MaxSize = other.MaxSize;
			List<RewriteRule> rules = new List<RewriteRule>(other._rewriteConditions);
			// If this has [A, B] and the other has [C], the result is [C]. If the other sets
			// RewriteOptions inherit, the result is [C, A, B]. If the other has no rules, [A, B]
			// stays.
			if (other.IsInherited || other._rewriteConditions.Count == 0) rules.AddRange(_rewriteConditions);
			_rewriteConditions = rules;
			// A new list is built before adding, so the map list this config held before is left
			// unchanged.
			_rewriteRules = new List<RewriteMap>(_rewriteRules);
			_rewriteRules.AddRange(other._rewriteRules);
		}

		/// <summary>
		/// The rule loop: each rule is applied to the URL the rules before it made. A rule that does
		/// not match skips the rest of its chain ([C]); [L] (and F, G, P) ends the loop, [N] starts
		/// it again, [LP] repeats the rule, [S=n] skips n rules; at most 20 rules apply. A redirect
		/// or status ends the request.
		/// </summary>
		public Verdict Evaluate(IRequestContext context) {
			if (!IsEnabled || _rewriteConditions.Count == 0) return Verdict.Continue;
			Ape.Web.RequestContext request = (Ape.Web.RequestContext)context;
			string url = context.Request.Path;
			int executed = 0;
			for (int i = 0; i < _rewriteConditions.Count; i++) {
				RewriteRule rule = _rewriteConditions[i];
				// ApplyRule returns 0 for no match, 2 to stop at once, and a status code above 2
				// to end the request. Any other value means a match whose rewritten URL is in
				// result.
				string result = url;
				int code = rule.ApplyRule(context, _baseUrl, _rewriteRules, ref result);
				if (code == 0) {
					while (rule.IsChain && ++i < _rewriteConditions.Count) rule = _rewriteConditions[i];
					continue;
				}
				// Only matching rules are counted, and the count is not reset when [N] restarts
				// the loop, so the 21st match ends the request with 500.
				if (++executed > MaxNumberOfExecutedRuleInOneRequest) {
					context.Log(ELogLevel.error, this, "More than {0} rules applied to {1}", MaxNumberOfExecutedRuleInOneRequest, context.Request.RawUrl);
					request.EndWithError(500, null, "");
					return Verdict.Done;
				}
				if (code == 2) return Verdict.Done;
				if (code > 2) {
					// Below 400 the code is a redirect and result is its target, such as 302 with
					// the new URL; at 400 or above no target is sent.
					request.EndWithError(code, code < 400 ? result : null, "");
					return Verdict.Done;
				}
				url = result;
				if (rule.IsLast()) break;
				// i is set to -1 because the loop's i++ runs next, which restarts at rule 0; i--
				// makes the same rule run again.
				if (rule.IsNext) i = -1;
				else if (rule.IsNextInSameRule) i--;
				else i += rule.GetSkipRules();
			}
			return Verdict.Continue;
		}

		public string Describe(bool html) {
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			text.AppendFormat("RewriteEngine {0}{1}", IsEnabled ? "On" : "Off", html ? "<br/>" : "\r\n");
			if (!string.IsNullOrEmpty(_baseUrl)) text.AppendFormat("RewriteBase {0}{1}", _baseUrl, html ? "<br/>" : "\r\n");
			// Maps are listed before rules; HTML output uses each item's ToString, and text output
			// uses Describe or GetTextView.
			foreach (RewriteMap map in _rewriteRules) text.Append(html ? map.ToString() + "<br/>" : map.Describe() + "\r\n");
			foreach (RewriteRule rule in _rewriteConditions) text.Append(html ? rule.ToString() + "<br/>" : rule.GetTextView());
			return text.ToString();
		}

		public override string ToString() {
			return RewriteModule.ModuleIdentifier;
		}

		public string VirtualPath {
			get { return _baseUrl; }
			set {
				_baseUrl = value;
				// An empty base stays empty but still counts as set; the value must not be null,
				// since its Length is read.
				if (_baseUrl.Length > 0 && !_baseUrl.EndsWith("/")) {
					_baseUrl = _baseUrl + "/";
				}
				_baseSet = true;
			}
		}

		public bool IsEnabled {
			get { return _rewriteEngineEnabled; }
			set { _rewriteEngineEnabled = value; _engineSet = true; }
		}

		/// <summary>
		/// Stores the RewriteOptions inherit choice in the field named for the rewriter log.
		/// </summary>
		public bool IsInherited {
			get { return _rewriterLogEnabled; }
			set { _rewriterLogEnabled = value; _optionsSet = true; }
		}

		public List<RewriteMap> Rules {
			get { return _rewriteRules; }
		}

		public string CacheSize {
			get { return _cacheSize.Value; }
			set { _cacheSize.Value = value; }
		}

		public int MaxSize {
			get { return _maxSize.Value; }
			set { _maxSize.Value = value; }
		}

		public List<RewriteRule> Pipeline {
			get { return _rewriteConditions; }
		}

		private static void AppendItem(ref List<string> list, string item) {
			if (list != null) {
				list.Add(item);
			}
		}

		internal void AppendPipelineEntry(RewriteRule rewriteCond) {
			if (_lastRewriteCond != null) {
				rewriteCond.AddRewriteConds(_lastRewriteCond);
				_lastRewriteCond = null;
			}

			_rewriteConditions.Add(rewriteCond);
		}

		internal void AddDirectiveEntry(RewriteCond condition) {
			if (_lastRewriteCond == null) {
				// A rule with empty pattern, substitution and flags serves only as a holder for
				// conditions.
				_lastRewriteCond = new RewriteRule("", "", "");
			}

			_lastRewriteCond.AddRewriteCond(condition);
		}

		internal void AddRule(RewriteMap rewriteRule) {
			_rewriteRules.Add(rewriteRule);
		}

		/// <summary>
		/// Copies five server variables from the request at construction.
		/// </summary>
		internal class ServerVariables2 {
			public string RemoteAddr;
			public string RemoteHost;
			public string RemoteUser;
			public string ServerName;
			public string InstanceId;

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
