/*
 * Parses and holds filter-provider rules. FilterRuleSet keeps one FilterDescriptor, chosen by
 * TrySetFilterType, and groups FilterRule objects under lowercased filter names. A rule joins a
 * group only after Parse accepts it. Each FilterRule pairs a selector, which pulls a string from
 * the request context according to the dispatch text, with a matcher built from the match text.
 * Matches relies on both delegates, which Parse assigns.
 */
namespace Modules {
	using System;
	using System.Collections.Generic;
	using System.Text;
	using Talvotra.Ape.Mod;

	internal class FilterRuleSet : Core.IPolicy {
		/// <summary>
		/// The other set's collections and descriptor are assigned by reference, so both sets then
		/// share the same lists and dictionary. Throws InvalidCastException when handler is not a
		/// FilterRuleSet.
		/// </summary>
		public void CopyFrom(Core.IPolicy handler) {
			FilterRuleSet other = (FilterRuleSet) handler;
			this.names = other.names;
			this.descriptor = other.descriptor;
			this.groups = other.groups;
			this.rules = other.rules;
		}

		/// <summary>
		/// Matching ignores case, so "protocol" selects PROTOCOL. An empty type keeps RESOURCE,
		/// while any other unknown text returns false and leaves the descriptor unchanged.
		/// </summary>
		public bool TrySetFilterType(string name, string type) {
			EModFilterType filterType = EModFilterType.RESOURCE;
			switch (type.ToUpperInvariant()) {
				case "RESOURCE":
					filterType = EModFilterType.RESOURCE;
					break;
				case "CONTENT_SET":
					filterType = EModFilterType.CONTENT_SET;
					break;
				case "PROTOCOL":
					filterType = EModFilterType.PROTOCOL;
					break;
				case "TRANSCODE":
					filterType = EModFilterType.TRANSCODE;
					break;
				case "CONNECTION":
					filterType = EModFilterType.CONNECTION;
					break;
				case "NETWORK":
					filterType = EModFilterType.NETWORK;
					break;
				default:
					if (type.Length != 0)
						return false;

					break;
			}

			this.descriptor = new FilterDescriptor(name, filterType);
			return true;
		}

		/// <summary>
		/// The rule is parsed before any group is touched, so a rejected rule creates no group.
		/// Keys are lowercased, so "Deflate" and "deflate" share one group.
		/// </summary>
		public bool AddRule(string filterName, string providerName, string dispatch, string match) {
			FilterRule rule = new FilterRule(providerName, dispatch, match);
			if (!rule.Parse()) {
				return false;
			} else {
				RuleGroup group = this.GetOrAddGroup(filterName.ToLowerInvariant());
				group.AddRule(rule);
				return true;
			}
		}

		private RuleGroup GetOrAddGroup(string key) {
			RuleGroup group;
			if (!this.groups.TryGetValue(key.ToLowerInvariant(), out group)) {
				group = new RuleGroup();
				this.groups.Add(key.ToLowerInvariant(), group);
			}

			return group;
		}

		private RuleGroup FindGroup(string key) {
			RuleGroup group;
			this.groups.TryGetValue(key.ToLowerInvariant(), out group);
			return group;
		}

		private List<string> names = new List<string>();
		private FilterDescriptor descriptor;
		private List<FilterRule> rules = new List<FilterRule>();
		private Dictionary<string, RuleGroup> groups = new Dictionary<string, RuleGroup>();
	}

	internal class FilterDescriptor {
		public FilterDescriptor(string name, EModFilterType type) {
			this.name = name;
			this.FilterType = type;
		}

		public string FilterName {
			get {
				return this.name;
			}
		}

		public EModFilterType FilterType {
			get {
				return this.type;
			}

			set {
				this.type = value;
			}
		}
		readonly string name;
		EModFilterType type;
	}

	internal class RuleGroup {
		public void AddRule(FilterRule rule) {
			this.rules.Add(rule);
		}
		List<FilterRule> rules = new List<FilterRule>();
	}

	internal partial class FilterRule {
		public string FieldName {
			get {
				return this.name;
			}
		}

		public FilterRule(string name, string dispatch, string match) {
			this.name = name;
			this.dispatch = dispatch;
			this.match = match;
			this.negate = false;
			this.number = 0;
		}

		public bool Parse() {
			bool ignoreCase;
			int slash;
			if (string.IsNullOrEmpty(this.match)) {
				return false;
			}

			// Dispatch text containing '=' must start with "req=", "env=" or "resp=", compared
			// case-sensitively. Such text can never equal a case in the switch below. Text without
			// '=' must lowercase to "content-type" or "handler", or the selector stays null and
			// Parse returns false.
			if (this.dispatch.Contains("=")) {
				if (this.dispatch.StartsWith("req=")) {
					this.selector = bwu;
				} else if (this.dispatch.StartsWith("env=")) {
					this.selector = bwv;
				} else {
					if (!this.dispatch.StartsWith("resp=")) {
						return false;
					}

					this.selector = bww;
				}
			}

			switch (this.dispatch.ToLowerInvariant()) {
				case "content-type":
					this.selector = bwx;
					break;
				case "handler":
					this.selector = delegate(Core.IRequestContext context) {
						return "Unsupported";
					};
					break;
			}

			if (this.selector == null) {
				return false;
			} else {
				// A leading '!' is stripped and remembered. "!" on its own leaves an empty match,
				// which then equals only an empty value.
				if ('!' == this.match[0]) {
					this.negate = true;
					this.match = this.match.Substring(1);
				}

				// An operator needs at least one character after it, so a one-character match such
				// as "*" or "$" skips this switch and is compared literally.
				if (this.match.Length > 1) {
					switch (this.match[0]) {
						case '$':
							this.matcher = delegate(string lhs) {
								return lhs.StartsWith(this.match.Substring(1));
							};
							break;
						case '<':
							// int.Parse throws FormatException on non-numeric text such as "<abc",
							// while a non-numeric request value at match time simply does not match.
							this.number = int.Parse(this.match.Substring(1));
							this.matcher = delegate(string lhs) {
								int parsed;
								return int.TryParse(lhs, out parsed) && parsed < this.number;
							};
							break;
						case '=':
							this.number = int.Parse(this.match.Substring(1));
							this.matcher = delegate(string lhs) {
								int parsed;
								return int.TryParse(lhs, out parsed) && parsed == this.number;
							};
							break;
						case '>':
							this.number = int.Parse(this.match.Substring(1));
							this.matcher = delegate(string lhs) {
								int parsed;
								return int.TryParse(lhs, out parsed) && parsed > this.number;
							};
							break;
						case '/':
							ignoreCase = false;
							// For "/abc/i" the last slash is at index 4, so the flag part "/i"
							// enables IgnoreCase and the pattern is "abc". For "/abc" the last
							// slash is at index 0, so Substring(1, -1) throws
							// ArgumentOutOfRangeException, which is an ArgumentException, and
							// Parse returns false.
							slash = this.match.LastIndexOf('/');
							if (slash != -1) {
								ignoreCase = this.match.Substring(slash).Contains("i");
							}

							try {
								this.regex = new System.Text.RegularExpressions.Regex(this.match.Substring(1, slash - 1), (System.Text.RegularExpressions.RegexOptions) (System.Text.RegularExpressions.RegexOptions.Compiled | (ignoreCase ? System.Text.RegularExpressions.RegexOptions.IgnoreCase : System.Text.RegularExpressions.RegexOptions.Compiled)));
							} catch (ArgumentException) {
								return false;
							}

							this.matcher = delegate(string lhs) {
								return this.regex.IsMatch(lhs);
							};
							break;
						case '*':
							this.matcher = delegate {
								return true;
							};
							break;
					}
				}

				// This is reached when no operator case applied, and it compares the whole match
				// text to the value with ordinal string equality.
				if (this.matcher == null) {
					this.matcher = delegate(string lhs) {
						return this.match == lhs;
					};
				}

				return true;
			}
		}

		/// <summary>
		/// The negate flag is XORed with the matcher result. For "!text/html", a value of
		/// "text/html" gives true ^ true, which is false, and any other value gives true.
		/// </summary>
		public bool Matches(Core.IRequestContext context) {
			string value = this.selector(context);
			return this.negate ^ this.matcher(value);
		}

		/// <summary>
		/// The '!' that Parse stripped is put back, so the output shows the match as it was
		/// written.
		/// </summary>
		public string Describe() {
			StringBuilder builder = new StringBuilder();
			builder.AppendFormat("FilterProvider {0} {1} {2} {3}", new object[] {"filterName", this.name, this.dispatch, (this.negate ? "!" : "") + this.match});
			return builder.ToString();
		}

		readonly string name;
		readonly string dispatch;
		string match;
		bool negate;
		Predicate<string> matcher;
		Func<Core.IRequestContext, string> selector;
		int number;
		System.Text.RegularExpressions.Regex regex;
	}
}
