/*
 * Holds one URL context's antibot settings and rule list, and applies them to each request. While
 * the configuration is read, each condition line calls AddCondition and each rule line calls
 * AddRule, so pending conditions attach to the rule that follows them. Attach copies a parent
 * context's settings. For each request, Evaluate asks every rule for its key and lets the rule
 * count the hit in the shared AntibotMemoryStorage. A refusal becomes Verdict.Done.
 */
using System;
using Core;
using System.Collections.Generic;

namespace Modules
{
    partial class AntibotContext : ApeModules.LoggerBase, Core.IPolicy
    {
        /// <summary>
        /// Each rule whose conditions match counts a hit of its expanded key; a refused request
        /// ends the round. With AntibotDebug the keys and their counts go to the debug header.
        /// </summary>
        public Verdict Evaluate(IRequestContext context)
        {
            // With the engine off or no rules, nothing is counted and no debug header is written,
            // even when AntibotDebug is on.
            if (!BanEnginge || mRules.Count == 0) return Verdict.Continue;
            // The shared storage is created on the first evaluated request, under the host's root
            // path, because Register dereferences AntibotMemoryStorage.Instance.
            if (AntibotMemoryStorage.Instance == null) AntibotMemoryStorage.GetInstance(Ape.Web.ApeModuleHost.Instance.RootPath, new FileLogSink());
            // The list stays null without debug, which skips collecting record strings in Register
            // and also suppresses the header.
            List<string> hashes = BanDebug ? new List<string>() : null;
            DateTime now = DateTime.Now;
            bool refused = false;
            foreach (AntibotRule rule in mRules)
            {
                string value = rule.Apply(context);
                // A null key means the rule's conditions did not match. Such a rule neither counts
                // nor stops the loop, even when it is marked last.
                if (value == null) continue;
                refused = rule.Register(context, value, now, hashes);
                // The last flag stops evaluation only after a rule that matched.
                if (refused || rule.IsLast) break;
            }
            if (hashes != null) context.Response.AppendHeader(AntibotModule.DebugHashesHeader, string.Join(", ", hashes.ToArray()));
            return refused ? Verdict.Done : Verdict.Continue;
        }

        public string Describe(bool html)
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            text.AppendLine("AntibotEngine " + (BanEnginge ? "On" : "Off"));
            text.AppendLine("AntibotDebug " + (BanDebug ? "On" : "Off"));
            foreach (AntibotRule rule in mRules)
            {
                // Each rule's conditions are listed before it, in the order they must appear in
                // the configuration.
                foreach (ConditionRule condition in rule.Conditions) condition.Describe(text);
                text.AppendLine(rule.Describe());
            }
            // For HTML the whole text is encoded first, then each line feed becomes <br/>.
            return html ? System.Web.HttpUtility.HtmlEncode(text.ToString()).Replace("\n", "<br/>") : text.ToString();
        }

        /// <summary>
        /// Refuses the request when one of the records is banned.
        /// </summary>
        private void ExecuteRecordActions(IRequestContext aCtx, List<ClientRecord> aRecords)
        {
            foreach (ClientRecord r in aRecords)
            {
                if (r != null && r.IsBanned)
                {
                    aCtx.EndWithError(403, "");
                    return;
                }
            }
        }

        public bool BanEnginge { get; set; }
        public bool BanDebug { get; set; }

        private List<ConditionRule> mConditions = new List<ConditionRule>();
        private List<AntibotRule> mRules = new List<AntibotRule>();

        public void AddCondition(ConditionRule aCond)
        {
            mConditions.Add(aCond);
        }

        internal void AddRule(AntibotRule aRule)
        {
            // Conditions gathered since the previous rule belong to this one. Clearing the list
            // makes the next rule start with none, and conditions added after the last rule stay
            // pending.
            if (mConditions.Count > 0)
            {
                aRule.AddConditions(mConditions);
                mConditions.Clear();
            }

            mRules.Add(aRule);
        }

        public void Attach(Core.IPolicy aSource)
        {
            AntibotContext src = aSource as AntibotContext;
            if (src != null)
            {
                BanEnginge = src.BanEnginge;
                BanDebug = src.BanDebug;
                // The list is copied, so later AddRule calls on either context do not affect the
                // other, but the rule objects are shared. Pending conditions of the source are not
                // taken over.
                mRules = new List<AntibotRule>(src.mRules);
            }
        }

        private void ExecuteRuleActions(IRequestContext aCtx, ClientRecord aRecord, IEnumerable<IFreezeRegistrar> anActions)
        {
            if (anActions != null)
            {
                foreach (IFreezeRegistrar a in anActions)
                {
                    a.Register(aCtx, aRecord);
                }
            }
        }

        private void ExecuteRulesReactionAction(IRequestContext aCtx, string aReactionAction)
        {
            // Entries are split only on a comma followed by a space. A missing entry gives a null
            // record from FindEntry, which ExecuteRecordActions skips.
            string[] actions = aReactionAction.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);

            if (actions.Length > 0)
            {
                List<ClientRecord> records = new List<ClientRecord>(actions.Length);
                
                foreach (string act in actions)
                {
                    records.Add(AntibotMemoryStorage.Instance.FindEntry(act));
                }

                ExecuteRecordActions(aCtx, records);
            }         
        }
    }
}
