/*
 * Represents one AntibotRule line: a key pattern, a hit count, a period and options. Activate
 * parses the options, compiles the pattern and builds the actions, and AddConditions receives the
 * conditions that came before the line. For each request, Apply checks the conditions and expands
 * the pattern into a key. Register then counts that key in a ClientRecord from
 * AntibotMemoryStorage, bans it through the post actions, and answers a refused request through
 * the reaction actions.
 */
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
        /// <summary>
        /// The number of hits in the period that is still allowed; one more hit puts the record
        /// over the limit.
        /// </summary>
        private int eventHorizonEventCountTrigger;
        private string periodText;
        private TimeSpan period;
        private bool eventHorizonTimeSpecified;
        private string actionValue;
        private bool regexIgnoreCase;
        private bool lastRule;
        /// <summary>
        /// Ban length from the timeout option, zero when it is not given. Without it no ban is
        /// recorded, and each hit over the limit is refused on its own.
        /// </summary>
        private TimeSpan eventHorizonTime = TimeSpan.Zero;
        private readonly List<ConditionRule> mConditions = new List<ConditionRule>();
        private readonly List<IFreezeRegistrar> reactionActions = new List<IFreezeRegistrar>();
        private readonly List<IFreezeRegistrar> reactionPostActions = new List<IFreezeRegistrar>();

        public static readonly Talvotra.Ape.Common.TalvotraGroupCollection DefaultContext = new Talvotra.Ape.Common.TalvotraGroupCollection();
        public static readonly List<ApeModules.RewriteMap> DefaultOptions = new List<ApeModules.RewriteMap>();

        public AntibotRule(string pattern, string hitCount, string periodValue, string ruleFlags)
        {
            regexPattern = pattern;
            this.eventHorizonEventCountTrigger = int.Parse(hitCount);
            this.periodText = periodValue.Trim();
            period = Http.ServerTools.ParseTimeSpan(this.periodText);
            // Brackets are removed and the flags lower-cased, so NC and nc are treated the same.
            flags = Http.ServerTools.StripBrackets(ruleFlags).ToLowerInvariant();
        }

        public bool Activate()
        {
            // Options are parsed first because nc sets regexIgnoreCase, which CompileRuleRegex
            // reads. The && skips compiling once an option is rejected.
            bool result = ParseAndCheckConditions() && CompileRuleRegex();

            if (result)
            {
                BuildReactionActions();
            }

            return result;
        }

        public void AddConditions(IList<ConditionRule> conditions)
        {
            mConditions.AddRange(conditions);
        }

        private bool CompileRuleRegex()
        {
            try
            {
                // An invalid pattern throws ArgumentException, reported here as false, which makes
                // the directive fail.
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
            // Options are comma-separated and trimmed. A repeated timeout or action keeps the last
            // value, and any token not recognised below rejects the whole rule.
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
                    return false;
                }
            }

            return true;
        }

        private void BuildReactionActions()
        {
            // A timeout adds the ban as a post action; without one, nothing bans the record.
            if (eventHorizonTimeSpecified)
            {
                reactionPostActions.Add(new RequestPathAction());
            }

            // Without an action option the reaction list stays empty, and Register answers 403
            // itself.
            if (!string.IsNullOrEmpty(actionValue))
            {
                reactionActions.Add(new DebugHeaderAction(actionValue));
            }
        }

        public string Apply(IRequestContext context)
        {
            // A fresh capture collection per request gathers the captures of the conditions in
            // their order.
            var requestData = new Talvotra.Ape.Common.TalvotraGroupCollection();
            bool notStatic = false;

            if (ConditionsMatch(context, requestData))
            {
                // The key is the pattern with its variables and the captures of the conditions
                // expanded for this request.
                string dataBasedString = Talvotra.Ape.Mod.RewriteHelper.SubstituteVariables(context, notStatic, regexPattern, DefaultContext, requestData, DefaultOptions);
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

        /// <summary>
        /// All conditions must match; the last one's captures are the %N of the pattern.
        /// </summary>
        private bool ConditionsMatch(IRequestContext context, Talvotra.Ape.Common.TalvotraGroupCollection requestData)
        {
            foreach (ConditionRule condition in mConditions)
            {
                if (!condition.Evaluate(context, requestData)) return false;
            }
            return true;
        }

        /// <summary>
        /// Counts a hit of the key: over the count within the period the rule's post actions
        /// (the ban for the timeout) run; while the key is banned its actions run (the reaction,
        /// 403 by default). True when the request was refused.
        /// </summary>
        public bool Register(IRequestContext context, string key, DateTime now, List<string> debug)
        {
            // The record key joins the raw pattern and the expanded key, so equal keys from
            // different rules are counted separately.
            ClientRecord record = AntibotMemoryStorage.Instance.GetOrAdd(regexPattern + ":" + key, eventHorizonEventCountTrigger, period, eventHorizonTime);
            bool refused;
            lock (record)
            {
                // A banned record is not counted: TryAllow first lifts a ban whose time is over,
                // and only then does AddHit count. Example with count 3 and a 10 s period: the
                // fourth hit within 10 s makes AddHit true. With a timeout, the record is then
                // banned and logged.
                if (record.TryAllow(now) && record.AddHit(now) && eventHorizonTimeSpecified)
                {
                    foreach (IFreezeRegistrar action in GetPostActions) action.Register(context, record);
                    AntibotMemoryStorage.Instance.Log("{0} banned by rule {1} for {2}", key, regexPattern, eventHorizonTime);
                }
                // Without a timeout, a request is refused only while the hits in the period exceed
                // the count. With one, it is refused only while the ban lasts, which includes the
                // hit that caused the ban.
                refused = record.IsBanned || (!eventHorizonTimeSpecified && record.IsOver);
                // The debug text is taken inside the lock, so the count and ban state it shows
                // belong together.
                if (debug != null) debug.Add(record.ToString());
            }
            if (!refused) return false;
            // With no reaction action the request ends with 403; otherwise only the configured
            // action answers.
            if (reactionActions.Count == 0) context.EndWithError(403, "");
            foreach (IFreezeRegistrar action in GetActions) action.Register(context, record);
            return true;
        }

        public string Describe()
        {
            return string.Format("AntibotRule {0} {1} \"{2}\"{3}", regexPattern, eventHorizonEventCountTrigger, periodText, string.IsNullOrEmpty(flags) ? "" : " [" + flags + "]");
        }

        /// <summary>
        /// Read by AntibotContext.Describe to list the conditions before the rule.
        /// </summary>
        internal IEnumerable<ConditionRule> Conditions
        {
            get { return mConditions; }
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
