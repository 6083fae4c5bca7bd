/*
 * Represents one rewrite rule: a regex pattern, a substitution and bracketed flags, plus the
 * conditions attached to it. IsActive must be called before matching, because it parses the flags
 * into fields and then compiles the regex with the case option those flags chose. Matching runs
 * MatchPattern, which collects capture groups, and MatchConditions, which combines conditions with
 * AND and [OR] logic. The flag fields feed query methods such as IsTerminating and IsChain.
 * ToConfigString writes the rule back in configuration syntax.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Talvotra.Ape;
using Core;
using Http;
using Balancer;

namespace ApeModules
{
	// URLRewriteRule configuration element
	internal partial class RewriteRule : IRequestHandler
	{
		protected string Pattern;
		protected string Substitution;
		protected string Flags;
		protected bool Negated;
		protected bool IsProxy;
		protected readonly List<RewriteCond> Conditions = new List<RewriteCond>();

		private bool forbidden;
		private bool gone;
		private bool last;
		private bool next;
		private bool chain;
		private bool noCase;
		private bool qsAppend;
		private bool noEscape;
		private bool loop;
		private bool lowercaseUrlHash;
		private bool createCLcookie;
		private bool reuseCLcookie;
		/// <summary>
		/// Set from the redirect flag; it stays 0 when that flag is absent.
		/// </summary>
		private int redirectCode;
		/// <summary>
		/// Holds the skip flag's number, which GetPriority returns.
		/// </summary>
		private int errStatus;
		private string cookieName;
		private string cookieValue;
		private string cookieDomain;
		private long cookieExpirationTime;
		private string cookiePath;
		private Regex matcher;
		private bool nosubreq;
		private int chainedStatus;
		/// <summary>
		/// Defaults to true; only the 'o' flag clears it.
		/// </summary>
		private bool redirOnSub = true;
		private readonly Dictionary<string, string> envVars = new Dictionary<string, string>();

		// Construction
		public RewriteRule()
		{
		}
		public RewriteRule(string pattern, string substitution, string flags)
		{
			this.Pattern = pattern;
			this.Substitution = substitution;
			this.Flags = ServerTools.StripBrackets(flags).ToLowerInvariant();

			if (this.Pattern.Length > 0 && '!' == this.Pattern[0])
			{
				this.Negated = true;
				this.Pattern = this.Pattern.Substring(1);
			}
		}

		public bool Looping
		{
			get
			{
				return loop;
			}
		}

		public bool Proxied
		{
			get
			{
				return IsProxy;
			}
		}

		public void AddCondition(RewriteCond cond)
		{
			Conditions.Add(cond);
		}

		/// <summary>
		/// Appends the other rule's condition objects themselves, so both rules then share the same
		/// instances.
		/// </summary>
		public void MergeConditionsFrom(RewriteRule rule)
		{
			Conditions.AddRange(rule.Conditions);
		}
		public bool IsChain()
		{
			return chain;
		}
		public int GetPriority()
		{
			return errStatus;
		}
		public bool IsTerminating()
		{
			// A status-code flag also counts here, because it sets last.
			return last || forbidden || gone || IsProxy;
		}
		public bool ContinuesToNext()
		{
			return next;
		}
		public override string ToString()
		{
			return ђ.hxj(this);
		}
		// check pattern and setup for matching
		public virtual bool IsActive()
		{
			// ParseFlags runs first because SetPattern reads noCase; in the other order, [NC]
			// would not affect the compiled regex.
			return ParseFlags() && SetPattern();
		}
		bool SetPattern()
		{
			try
			{
				matcher = new Regex(Pattern, RegexOptions.Compiled | (noCase ? RegexOptions.IgnoreCase : RegexOptions.None));
			}
			catch (System.ArgumentException)
			{	
				// An invalid regex makes the rule inactive instead of throwing.
				return false;
			}
			return true;
		}
		private static bool IsUnsafeUrlChar(char c)
		{
			switch (c)
			{
				case ' ':
				case '"':
				case '#':
				case '$':
				case '%':
				case ';':
				case '<':
				case '>':
				case '@':
				case '[':
				case '\\':
				case ']':
				case '^':
				case '`':
				case '{':
				case '|':
				case '}':
					return true;
				default:
					// Apart from the listed characters, anything below '!' or above '~' is unsafe
					// up to code 222. For example, DEL (127) is unsafe, while 'é' (233) is not.
					return c < 223 && (c < '!' || c > '~');
			}
		}
		protected virtual bool ParseFlags()
		{
			string[] flagStr = Flags.Split(",".ToCharArray());
			foreach (string _flag in flagStr)
			{
				string flag = _flag.Trim();
				if (DirectivePatterns.RedirectFlag.IsMatch(flag))
				{
					// A redirect flag without a code falls back to 302; a given code is parsed as
					// a short.
					if (DirectivePatterns.RedirectFlag.Match(flag).Groups[1].Success)
						redirectCode = short.Parse(DirectivePatterns.RedirectFlag.Match(flag).Groups[1].Value);
					else
						redirectCode = (short)302;
				}
				else if (DirectivePatterns.StatusCodeFlag.IsMatch(flag) && int.TryParse(DirectivePatterns.StatusCodeFlag.Match(flag).Groups[1].Value, out chainedStatus))
				{
					// Reached only when the status flag's number parses. The value goes into
					// chainedStatus, and the rule stops processing as with [L].
					last = true;
				}
				else if (flag == "f" || flag == "forbidden")
				{
					forbidden = true;
				}
				else if (flag == "g" || flag == "gone")
				{
					gone = true;
				}
				else if (flag == "p" || flag == "proxy")
				{
					IsProxy = true;
				}
				else if (flag == "l" || flag == "last")
				{
					last = true;
				}
				else if (flag == "n" || flag == "next")
				{
					next = true;
				}
				else if (flag == "c" || flag == "chain")
				{
					chain = true;
				}
				else if (flag == "ns" || flag == "nosubreq")
				{
					nosubreq = true;
				}
				else if (flag == "nc" || flag == "nocase")
				{
					noCase = true;
				}
				else if (flag == "qsa" || flag == "qsappend")
				{
					qsAppend = true;
				}
				else if (flag == "ne" || flag == "noescape")
				{
					noEscape = true;
				}
				else if (DirectivePatterns.EnvFlag.IsMatch(flag))
				{
					System.Text.RegularExpressions.Match match = DirectivePatterns.EnvFlag.Match(flag);
					// A repeated variable name keeps the last value given.
					envVars[match.Groups[1].Value] = match.Groups[2].Value;
				}
				else if (DirectivePatterns.SkipFlag.IsMatch(flag))
				{
					errStatus = short.Parse(DirectivePatterns.SkipFlag.Match(flag).Groups[1].Value);
				}
				else if (DirectivePatterns.CookieFlag.IsMatch(flag))
				{
					System.Text.RegularExpressions.Match match = DirectivePatterns.CookieFlag.Match(flag);
					cookieName = match.Groups[1].Value;
					cookieValue = match.Groups[2].Value;
					if (match.Groups[3].Success)
					{
						cookieDomain = match.Groups[3].Value;
					}

					if (match.Groups[4].Success)
					{
						// The minutes value is stored in seconds, so 10 becomes 600.
						cookieExpirationTime = long.Parse(match.Groups[4].Value) * 60;
					}

					if (match.Groups[5].Success)
					{
						cookiePath = match.Groups[5].Value;
					}
				}
				else if (flag == "lp" || flag == "loop")
				{
					loop = true;
				}
				else if (flag == "u")
				{
					lowercaseUrlHash = true;
				}
				else if (flag == "o")
				{
					redirOnSub = false;
				}
				else if (flag == "cl")
				{
					createCLcookie = true;
				}
				else if (flag == "cu")
				{
					reuseCLcookie = true;
				}
			}
			return true;
		}
		#region rewrite methods

		protected bool MatchConditions(IRequestContext context, GroupList ruleGroups, GroupList condGroups, List<RewriteMap> rewriteMaps)
		{
			bool match = true;

			for (int i = 0; i < Conditions.Count; i++)
			{
				RewriteCond cond = Conditions[i];
				if (cond.IsOrChain())
				{
					match &= cond.Evaluate(context, ruleGroups, condGroups, rewriteMaps);
					if (match)
					{
						try
						{
							// FindIndex returns the first non-OR condition at or after i, and the
							// loop's i++ then steps past it. So once one member of an [OR] group
							// matches, the group's closing plain condition is not evaluated.
							// Example: A[OR], B[OR], C, D with A true jumps to C at index 2 and
							// continues with D.
							i = Conditions.FindIndex(i, g => !g.IsOrChain());

						}
						catch (System.ArgumentNullException)
						{
							i = -1;
						}
						catch (System.ArgumentOutOfRangeException)
						{
							i = -1;
						}

						// An [OR] chain that never reaches a plain condition is reported as a
						// configuration error with status 500.
						if (-1 == i)
						{
							context.Log(ELogLevel.Error, RewriteMessages.blq, "Error RewriteCond expected after [OR] flag", new object[0]);
							context.SetStatus(500);
							return false;
						}
					}
					else
					{
						// A failed [OR] member is forgiven so the next member decides. In A[OR], C
						// with A false, C alone must match.
						match = true;
					}
				}
				else
				{
					// Plain conditions are ANDed, and the first failure ends the check.
					match &= cond.Evaluate(context, ruleGroups, condGroups, rewriteMaps);
					if (!match)
						return false;
				}
			}

			return true;
		}

		protected bool MatchPattern(string input, GroupList groups)
		{
			Match match = matcher.Match(input);

			bool bMatch = match.Success;
			// Capture groups are recorded only on a real match, even when Negated turns a miss
			// into success.
			if (bMatch)
				groups.AddMatchGroups(match);

			return Negated ^ bMatch;
		}

		protected virtual int Execute(IRequestContext context, string url)
		{
			// The base rule hands the URL to the proxy handler with empty scan flags; derived
			// rules can override this.
			return RewriteFlagResolver.ProcessProxy(context, default(ScanFlags), url);
		}
		internal static bool IsNotChain(RewriteRule rule)
		{
			return !rule.IsChain();
		}
		private static string StripPrefix(IRequestContext context, string requestPath, string substitution)
		{
			// The comparison ignores case: prefix "/app/" strips "/APP/x" to "x".
			if (!string.IsNullOrEmpty(requestPath) && substitution.StartsWith(requestPath, System.StringComparison.OrdinalIgnoreCase))
			{
				string newSubst = substitution.Substring(requestPath.Length);
				RewriteFlagResolver.WriteLog(context, 5, "strip matching prefix: {0} -> {1}", new object[] { substitution, newSubst });
				return newSubst;
			}

			return substitution;
		}
		private static string AddPrefix(IRequestContext context, string requestPath, string substitution)
		{
			// Targets starting with '/' or "http" are left alone. Otherwise "/app/" and "page"
			// give "/app/page", and an empty substitution becomes the prefix itself.
			if (string.IsNullOrEmpty(requestPath) || !string.IsNullOrEmpty(substitution) && (substitution[0] == '/' || substitution.StartsWith("http")))
				return substitution;
			string result = requestPath + substitution;
			RewriteFlagResolver.WriteLog(context, 5, "add per-dir prefix: {0} -> {1}", new object[] { substitution, result });

			return result;
		}
		#endregion
		public virtual string ToConfigString()
		{
			bool hasFlags = !string.IsNullOrEmpty(this.Flags);

			StringBuilder sb = new StringBuilder();
			// Rules with conditions are set off by a blank line before and after.
			if (this.Conditions.Count > 0)
				sb.AppendLine();
			sb.Append(ConditionsToConfigString());
            // Pattern and Negated are written together, so the '!' appears directly before the
            // pattern.
            sb.AppendFormat("RewriteRule {0}{1} {2} {3}{4}{5}", this.Negated ? "!" : "", this.Pattern, this.Substitution, hasFlags ? "[" : "", this.Flags != null ? this.Flags.ToUpper() : "", hasFlags ? "]" : "");
			if (this.Conditions.Count > 0)
				sb.AppendLine();
			sb.AppendLine();
			return sb.ToString();
		}
	}
}
