using System.Collections.Generic;
using System.Text;
using Core;

namespace ApeModules
{
    internal partial class AuthzConfig
    {
        // Not in the first commit: written with the module.
        private void avz(StringBuilder builder) { throw new System.NotImplementedException(); }
        private void avz(StringBuilder builder, string name, List<RuleEntry> rules) { throw new System.NotImplementedException(); }
        private bool avz(IRequestContext request, List<RuleEntry> rules) { throw new System.NotImplementedException(); }
    }
}
