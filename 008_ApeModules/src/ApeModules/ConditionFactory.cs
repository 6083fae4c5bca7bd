/*
 * Builds condition objects from parsed directives. It makes either a plain ConditionBase for a
 * comparison kind, or a ComparisonCondition subclass picked by variable name and initialised with
 * the operand, operator and the factory's shared regex options.
 */
using System.Text.RegularExpressions;

namespace ApeModules
{
	class ConditionFactory : IConditionFactory
	{
		readonly RegexOptions regexOptions;

		public ConditionFactory(RegexOptions regexOptions)
		{
			this.regexOptions = regexOptions;
		}

		#region IConditionFactory Members

		public ICondition CreateCondition(ComparisonKind phase)
		{
			return new ConditionBase(phase);
		}

		/// <summary>
		/// The name is lowered with the invariant culture, so "REMOTE_ADDR" and "Remote_Addr" both
		/// pick RemoteAddrCondition. Any unlisted name falls to UndefinedToken, which is still
		/// initialised below.
		/// </summary>
		public ICondition CreateConditionFor(string variableName, string operand, SourceKind operatorKind)
		{
			ComparisonCondition m;
			switch (variableName.ToLowerInvariant())
			{
				case "remote_host":
					m = new RemoteHostCondition();
					break;
				case "remote_addr":
					m = new RemoteAddrCondition();
					break;
				case "server_addr":
					m = new ServerAddrCondition();
					break;
				case "request_method":
					m = new RequestMethodCondition();
					break;
				case "request_protocol":
					m = new RequestProtocolCondition();
					break;
				case "request_uri":
					m = new RequestUriCondition();
					break;
				case "user-agent":
					m = new UserAgentCondition();
					break;
				case "mime":
					m = new MimeTypeCondition();
					break;
				case "status_code":
					m = new StatusCodeCondition();
					break;
				case "request_duration":
					m = new RequestDurationCondition();
					break;
				default:
					m = new UndefinedToken();
					break;
			}
			// For a regex operator with an invalid pattern, Initialize throws
			// RegexCompileException.
			m.Initialize(variableName, operand, operatorKind, this.regexOptions);
			return m;
		}

		#endregion IConditionFactory Members

	}
}
