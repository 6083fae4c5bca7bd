/*
 * Writes AuthzConfig's Order line and its access rules back out as text, and tests whether any
 * rule covers a request's method and matches it.
 */
using System.Collections.Generic;
using System.Text;
using Core;

namespace ApeModules
{
    internal partial class AuthzConfig
    {
        /// <summary>The Order line (of GET).</summary>
        private void AppendOrder(StringBuilder builder) { builder.AppendLine(OrderLine(orders[0])); }

        private void AppendRules(StringBuilder builder, string name, List<RuleEntry> rules)
        {
            // Each rule becomes a line "name from rule", built with the rule's ToString.
            foreach (RuleEntry rule in rules) builder.AppendLine(name + " from " + rule);
        }

        /// <summary>Whether a rule for the request's method matches it.</summary>
        private bool AnyRuleMatches(IRequestContext request, List<RuleEntry> rules)
        {
            // The method's position in HttpMethods picks a bit of rule.Limit: position 2 tests
            // mask 4. A method not in the list gives -1, so every rule applies whatever its Limit.
            int method = Http.HttpResponses.HttpMethods.IndexOf(request.Request.HttpMethod);
            foreach (RuleEntry rule in rules)
                if ((method < 0 || ((int)rule.Limit & (1 << method)) != 0) && rule.Matches(request)) return true;
            return false;
        }
    }
}
