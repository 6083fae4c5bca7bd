/*
 * Holds one ProxyPass or ProxyPassMatch rule; ProxyConfig.SetProxyPass fills its public fields and
 * Evaluate reads Name, Target, Pattern and IsNegated to pick the target.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Balancer
{
    partial class PassRule
    {
        public string Name;
        public string Target;
        public Regex Pattern;
        public bool IsNegated;
        public bool IsCaseSensitive;
        bool flag;
        public gj.gk options;
        readonly List<string> values = new List<string>();

        /// <summary>
        /// Copies the parsed arguments; flag is the match switch SetProxyPass passes.
        /// </summary>
        public PassRule(IEnumerable<string> values, bool flag)
        {
            this.values.AddRange(values);
            this.flag = flag;
            this.options = new gj.gk();
        }

        public override string ToString()
        {
            return Describe();
        }
    }
}
