/*
 * Holds one condition of a rewrite rule: an input template, a test pattern and bracketed flags.
 * The constructor lowercases the flags and strips a leading '!' from the pattern. ParseFlags must
 * run next, because it sets the options and picks the matcher from the pattern's first character.
 * Only then can Evaluate expand the input, test it and invert the result for negated conditions.
 */
using System.Collections.Generic;
using Core;
using Http;

namespace ApeModules
{
	// URLRewriteRule Condition configuration element
	internal sealed class RewriteCond
	{
		private readonly string input;
		private string pattern;
		private readonly string flags;
		/// <summary>
		/// Set when the pattern began with '!'. Evaluate XORs the match with it, so a failed match
		/// yields true.
		/// </summary>
		private readonly bool nonMatching;
		private bool noCase;
		private bool orNext;
		private bool noVars;
		private IAccessRule regex;

		// Construction
		public RewriteCond(string input, string pattern, string flags)
		{
			noVars = false;
			this.input = input;
			this.pattern = pattern;
			this.flags = ServerTools.StripBrackets(flags).ToLowerInvariant();

			if (this.pattern.Length > 0 && '!' == this.pattern[0])
			{
				nonMatching = true;
				this.pattern = this.pattern.Substring(1);
			}
		}

		public bool ParseFlags()
		{
			string[] flagStr = flags.Split(",".ToCharArray());
			foreach (string _flag in flagStr)
			{
				string flag = _flag.Trim();
				if (flag == "nc" || flag == "nocase")
				{
					noCase = true;
				}
				else if (flag == "or" || flag == "ornext")
				{
					orNext = true;
				}
				else if (flag == "o")
				{
					// With 'o', Evaluate treats the expanded input as a header name and tests that
					// header's value instead.
					noVars = true;
				}
			}

			if (pattern.Length > 0)
			{
				char test = pattern[0];

				// The flag loop runs first because noCase is passed into the matcher constructors
				// here. For '=', '<' and '>' the operator character is removed, and ToConfigString
				// later rebuilds it from the matcher type. '-' tests keep the whole pattern: for
				// example, "-s" picks FileCondition(true).
				switch (test)
				{
					case '=':
						regex = new EqualityCondition(noCase);
						pattern = pattern.Substring(1);
						break;
					case '<': //  tests whether the input tested string is lexicographically precedes the pattern string.
						regex = new LessThanCondition(noCase);
						pattern = pattern.Substring(1);
						break;
					case '>': // tests whether the input string is lexicographically follows the pattern string.
						regex = new GreaterThanCondition(noCase);
						pattern = pattern.Substring(1);
						break;
					case '-': // tests file attributes
						if (pattern.Length > 1)
						{
							switch (pattern[1])
							{
								case 'd': // tests if input is a directory
									regex = new DirectoryCondition();
									break;
								case 'f':
									regex = new FileCondition();
									break;
								case 's':
									regex = new FileCondition(true);
									break;
								// 'e' and any unknown letter fall through to NeverCondition.
								case 'e':
								default:
									regex = new NeverCondition();
									break;
							}
						}
						break;
					default:
						regex = new RegexCondition(pattern, noCase);
						break;
				}
			}
			return true;
		}


		public bool IsOrChain()
		{
			return orNext;
		}

		public bool Evaluate(IRequestContext context, GroupList ruleGroups, GroupList condGroups, List<RewriteMap> rewriteMaps)
		{
			string value = RewriteFlagResolver.SubstituteVariables(context, input, ruleGroups, condGroups, rewriteMaps);
			if (noVars)
				value = context.GetHeader(value);

			// Example: pattern "!=x" with value "x" gives an equality match, but nonMatching is
			// true, so the result is false.
			bool bResult = nonMatching ^ regex.MatchRule(value, pattern, condGroups);
			RewriteFlagResolver.WriteLog(context, 4, "RewriteCond: input='{0}' pattern='{1}' => {2}", new object[] { value, pattern, bResult ? "matched" : "not-matched" });
			return bResult;
		}

		public string ToHtmlString()
		{
			return string.Format("<code>RewriteCond {0} {1}{2}</code>", input, pattern, !string.IsNullOrEmpty(flags) ? " [" + flags.ToUpperInvariant() + "]" : "");
		}
		public string ToConfigString()
		{
			bool hasFlags = !string.IsNullOrEmpty(this.flags);
			string op = regex is EqualityCondition ? "=" : regex is LessThanCondition ? "<" : regex is GreaterThanCondition ? ">" : "";
			// The '!' and the operator are written back here because both were removed from
			// pattern during parsing.
			return string.Format("RewriteCond {0} {1}{2} {3}{4}{5}", input, (nonMatching ? "!" : "") + op, pattern, hasFlags ? "[" : "", flags != null ? flags.ToUpper() : "", hasFlags ? "]" : "");
		}
	}
}
