/*
 * Checks the signature in group 2 of a match against the host, policy and rule given at
 * construction, returning group 3 when valid and throwing ParseError otherwise.
 */
using System.Text.RegularExpressions;
using Core;

namespace Modules
{
	internal class SignatureValidator
	{
		private readonly int foundRule;
		private readonly string host;
		private readonly long policy;
		public SignatureValidator(IRequestContext context, int rule, string hostName, long rulePolicy)
		{
			foundRule = rule;
			host = hostName;
			policy = rulePolicy;
		}

		public string ValidateSignature(Match m)
		{
			if (HotlinkModule.IsValidSignature(host, policy, foundRule, m.Groups[2].Value))
			{
				return m.Groups[3].Value;
			}
			else
			{
				throw new ParseError("Incorrect signature");
			}
		}
	}
}
