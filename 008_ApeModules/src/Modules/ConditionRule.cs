/*
 * Parses and tests AntibotCond lines. ConditionRule holds the test text, the pattern and the
 * flags, and ParseFlags must be called before Evaluate because it creates the
 * CaseSensitivityMatcher. Evaluate expands variables in the test text and, with the o flag, swaps
 * it for a response header. It then tests the value against the pattern and adds the captures to
 * the collection shared by the rule's conditions.
 */
using System;
using Core;
using System.Text;

namespace Modules
{
    class ConditionRule
    {
        private readonly string condition;
        private string pattern;
        private readonly string flags;
        private readonly bool negatePattern;
        private bool ignoreCase;
        private bool useOutput;
        private CaseSensitivityMatcher matcher;

        public ConditionRule(string aCondition, string aPattern, string aFlags)
        {
            condition = aCondition;
            pattern = aPattern;
            flags = Http.ServerTools.StripBrackets(aFlags).ToLowerInvariant();
            // A leading ! negates the test and is removed from the pattern; an empty pattern is
            // kept as is.
            if (pattern.Length > 0 && '!' == pattern[0])
            {
                negatePattern = true;
                pattern = pattern.Substring(1);
            }
        }

        public bool ParseFlags()
        {
            // Unknown flags are skipped and the method returns true. or and ornext are accepted
            // without effect, so a rule still needs every one of its conditions to match.
            foreach (string f in flags.Split(','))
            {
                string fl = f.Trim();
                if (fl == "nc" || fl == "nocase")
                {
                    ignoreCase = true;
                    continue;
                }
                else if (fl == "or" || fl == "ornext")
                {
                    continue;
                }
                else if (fl == "o")
                {
                    useOutput = true;
                    continue;
                }
            }

            matcher = new CaseSensitivityMatcher(ignoreCase);
            return true;
        }

        public void Describe(StringBuilder str)
        {
            str.AppendFormat("AntibotCond {0} {1}", condition, pattern);

            if (!string.IsNullOrEmpty(flags))
            {
                // Flags are appended right after the pattern, with no space between.
                str.AppendFormat("[{0}]", flags);
            }

            str.AppendLine();
        }

        public bool Evaluate(IRequestContext context, Talvotra.Ape.Common.TalvotraGroupCollection match)
        {
            // Variables, and the captures of earlier conditions, are expanded in the test text.
            string value = Talvotra.Ape.Mod.RewriteHelper.SubstituteVariables(context, false, condition, AntibotRule.DefaultContext, match, AntibotRule.DefaultOptions);
            if (useOutput)
            {
                // With the o flag the expanded text names a response header, and that header's
                // value is tested. A missing header tests as an empty string.
                value = context.Response.Headers[value] ?? "";
            }

            // Example: with !pattern and no match, false XOR true gives true. Captures are added
            // only on a match, so a passing negated condition adds none.
            bool evalResult = negatePattern ^ matcher.IsMatch(value, pattern, match);

            Talvotra.Ape.Mod.RewriteHelper.WriteLog(context, 4, "AntibotCond: input='{0}' pattern='{1}' => {2}", new object[] { value, negatePattern ? "!" + pattern : pattern, evalResult ? "matched" : "not-matched" });

            return evalResult;
        }
    }

    /// <summary>
    /// An AntibotCond pattern test: a regular expression (case-insensitive with nc); its captures
    /// become the rule's %N.
    /// </summary>
    class CaseSensitivityMatcher
    {
        private readonly bool ignoreCase;

        public CaseSensitivityMatcher(bool ignoreCase)
        {
            this.ignoreCase = ignoreCase;
        }

        public bool IsMatch(string value, string pattern, Talvotra.Ape.Common.TalvotraGroupCollection match)
        {
            // The pattern is compiled on use through the static Regex.Match, so an invalid pattern
            // throws ArgumentException here, at request time.
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(value, pattern, ignoreCase ? System.Text.RegularExpressions.RegexOptions.IgnoreCase : System.Text.RegularExpressions.RegexOptions.None);
            if (m.Success) match.Add(m);
            return m.Success;
        }
    }
}
