using System;
using Core;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Modules
{
    partial class AntibotRule
    {
        private string regexPattern;
        private string flags;
        private Regex theRegex;
        private int eventHorizonEventCountTrigger;
        private string periodText;
        private TimeSpan period;
        private bool eventHorizonTimeSpecified;
        private string actionValue;
        private bool regexIgnoreCase;
        private bool lastRule;
        private TimeSpan eventHorizonTime = TimeSpan.Zero;
        private readonly List<ConditionRule> mConditions = new List<ConditionRule>();
        private readonly List<IFreezeRegistrar> reactionActions = new List<IFreezeRegistrar>();
        private readonly List<IFreezeRegistrar> reactionPostActions = new List<IFreezeRegistrar>();

        public static readonly Http.GroupList DefaultContext = new Http.GroupList();
        public static readonly List<RewriteMapEntry> DefaultOptions = new List<RewriteMapEntry>();

        /// <summary>
        /// hitCount must be a plain integer; int.Parse throws on anything else rather than
        /// returning false.
        /// </summary>
        public AntibotRule(string pattern, string hitCount, string periodValue, string ruleFlags)
        {
            regexPattern = pattern;
            this.eventHorizonEventCountTrigger = int.Parse(hitCount);
            this.periodText = periodValue.Trim();
            period = Http.ServerTools.ParseTimeSpan(this.periodText);
            flags = Http.ServerTools.StripBrackets(ruleFlags).ToLowerInvariant();
        }

        /// <summary>
        /// Flags are parsed before the regex is compiled because the "nc" flag sets the IgnoreCase
        /// option used by the compile.
        /// </summary>
        public bool Activate()
        {
            bool result = ParseAndCheckConditions() && CompileRuleRegex();

            if (result)
            {
                // Actions are built only for a rule that parsed and compiled, so a rejected rule
                // carries none.
                BuildReactionActions();
            }

            return result;
        }

        public void AddConditions(IList<ConditionRule> conditions)
        {
            // Conditions are appended, so a rule may collect several batches.
            mConditions.AddRange(conditions);
        }

        private bool CompileRuleRegex()
        {
            try
            {
                // An invalid pattern throws ArgumentException, which turns into a false result and
                // rejects the rule.
                theRegex = new Regex(regexPattern, RegexOptions.Compiled | (regexIgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None));
            }
            catch (ArgumentException)
            {
                return false;
            }
            return true;
        }

        private bool ParseAndCheckConditions()
        {
            // Empty entries are dropped, so "" or "a,,b" do not count as unknown tokens.
            string[] tokens = this.flags.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < tokens.Length; i++)
            {
                string token = tokens[i].Trim();

                if (Http.DirectivePatterns.TimeoutOption.IsMatch(token))
                {
                    var match = Http.DirectivePatterns.TimeoutOption.Match(token);
                    string strTimeout = match.Groups[1].ToString();
                    eventHorizonTime = Http.ServerTools.ParseTimeSpan(strTimeout);
                    eventHorizonTimeSpecified = true;
                    continue;
                }
                else if (Http.DirectivePatterns.ActionOption.IsMatch(token))
                {
                    var match = Http.DirectivePatterns.ActionOption.Match(token);
                    actionValue = match.Groups[1].ToString().Trim();
                    continue;
                }
                else if (token == "nc" || token == "nocase")
                {
                    regexIgnoreCase = true;
                    continue;
                }
                else if (token == "l" || token == "last")
                {
                    lastRule = true;
                    continue;
                }
                else
                {
                    // Any unrecognised token rejects the whole rule, unlike condition flags, which
                    // skip unknown ones.
                    return false;
                }
            }

            return true;
        }

        private void BuildReactionActions()
        {
            if (eventHorizonTimeSpecified)
            {
                reactionPostActions.Add(new RequestPathAction());
            }

            if (!string.IsNullOrEmpty(actionValue))
            {
                reactionActions.Add(new DebugHeaderAction(actionValue));
            }
        }

        public string Apply(IRequestContext context)
        {
            var requestData = new Http.GroupList();
            bool notStatic = false;

            // The pattern is expanded only when all conditions match; otherwise null means the
            // rule does not apply.
            if (ConditionsMatch(context, requestData))
            {
                string dataBasedString = ProxyRewriter.ExpandValue(context, notStatic, regexPattern, DefaultContext, requestData, DefaultOptions);
                return dataBasedString;
            }

            return null;
        }


        private System.Collections.Generic.IEnumerable<IFreezeRegistrar> GetPostActions {
            get {
                return reactionPostActions;
            }
        }

        private System.Collections.Generic.IEnumerable<IFreezeRegistrar> GetActions
        {
            get
            {
                return reactionActions;
            }
        }

        public bool IsLast
        {
            get
            {
                return lastRule;
            }
        }
    }
}
