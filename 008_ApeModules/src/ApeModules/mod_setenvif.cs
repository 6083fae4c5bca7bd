/*
 * Defines the conditions that SetEnvIf-style rules test against a request. ComparisonCondition
 * stores a variable name, operator and operand, and builds a regex only for the two regex
 * operators. Its Evaluate reads a value through the virtual ReadValue and compares it with the
 * operand. Subclasses override ReadValue to pull that value from the current ASP.NET request,
 * response or server variables. RequestVariableCondition adds a Rank, which the response-based
 * conditions raise, so a ConditionSet holding them takes a higher rank.
 */
using System;
using System.Web;
using System.Text.RegularExpressions;
using App.Errors;
using Core;

namespace ApeModules
{
	class ConditionBase : ICondition
	{
		protected ComparisonKind phase;

		public ConditionBase(ComparisonKind phase)
		{
			this.phase = phase;
		}

		#region ICondition Members

		public ComparisonKind Kind
		{
			get { return phase; }
		}

		#endregion ICondition Members
	}

	class ComparisonCondition : ConditionBase
	{
		protected Match matchResult = null;
		protected string variableName;
		protected Regex pattern;
		protected SourceKind operatorKind;
		private string operand;
		private long longPatternValue;

		public ComparisonCondition() : base(ComparisonKind.Operand)
		{
		}

		/// <summary>
		/// The operand is also parsed as a long for the numeric operators. Non-numeric text becomes
		/// 0, so "&lt;" with operand "abc" compares against 0.
		/// </summary>
		public void Initialize(string variableName, string operand, SourceKind operatorKind, RegexOptions regexOptions)
		{
			this.variableName = variableName;
			this.operatorKind = operatorKind;
			this.operand = operand;
			if (!Int64.TryParse(this.operand, out longPatternValue))
			{
				longPatternValue = 0;
			}
			
			try
			{
				// For the other operators pattern stays null. An invalid regex is rethrown as
				// RegexCompileException carrying the operand.
				if (SourceKind.RegExpMatch == operatorKind || SourceKind.RegExpMismatch == operatorKind)
				{
					pattern = new Regex(operand, regexOptions);
				}
			}
			catch (ArgumentException e)
			{
				throw new RegexCompileException(operand, e);
			}
		}

		public Match Match2
		{
			get { return matchResult; }
		}

		public string Operand
		{
			get { return operand; }
		}

		public string VariableName
		{
			get { return variableName; }
		}

		public string OperatorText
		{
			get
			{
				switch (operatorKind)
				{
					case SourceKind.EqualityMatch: return "=";
					case SourceKind.EqualityMismatch: return "!=";
					case SourceKind.LessMatch: return "<";
					case SourceKind.LessOrEqualMatch: return "<=";
					case SourceKind.GreaterMatch: return ">";
					case SourceKind.GreaterOrEqualMatch: return ">=";
					case SourceKind.RegExpMatch: return "~";
					case SourceKind.RegExpMismatch: return "!~";
					case SourceKind.StartWithMatch: return ".-";
					case SourceKind.EndWithMatch: return "-.";
					case SourceKind.ContainMatch: return ".";
					case SourceKind.ContainMismatch: return "-";
				}
				return "undefined";
			}
		}

		/// <summary>
		/// Example: with GreaterMatch and operand "400", a value of "404" parses to 404 and returns
		/// true, while "abc" parses to 0 and returns false.
		/// </summary>
		public bool Evaluate(IRequestContext context)
		{
			// Clearing the previous match first keeps Match2 from reporting groups from an earlier
			// call when this call uses a non-regex operator.
			matchResult = null;
			// A null value is treated as an empty string, so StartsWith, EndsWith and Contains
			// never receive null.
			string s = ReadValue(context) ?? "";
			long longValue;
			if (! Int64.TryParse(s, out longValue))
			{
				longValue = 0;
			}

			switch (operatorKind)
			{
				case SourceKind.EqualityMatch:
					return operand == s;
				case SourceKind.EqualityMismatch:
					return operand != s;
				case SourceKind.LessMatch:
					return longValue < longPatternValue;
				case SourceKind.LessOrEqualMatch:
					return longValue <= longPatternValue;
				case SourceKind.GreaterMatch:
					return longValue > longPatternValue;
				case SourceKind.GreaterOrEqualMatch:
					return longValue >= longPatternValue;
				case SourceKind.StartWithMatch:
					return s.StartsWith(operand);
				case SourceKind.EndWithMatch:
					return s.EndsWith(operand);
				case SourceKind.ContainMatch:
					return s.Contains(operand);
				case SourceKind.ContainMismatch:
					return ! s.Contains(operand);
			}


			//REGEXP
			if (matchResult == null)
			{
				// The regex operators reach this point. The match is stored so that ConditionSet
				// can copy its groups ($1...) after a successful evaluation.
				matchResult = pattern.Match(s);
			}
			if (SourceKind.RegExpMatch == operatorKind)
			{
				return matchResult.Success;
			}
			return ! matchResult.Success;
		}

		/// <summary>
		/// The base returns the variable name itself, so RequestDurationCondition, which does not
		/// override this, compares the literal name text.
		/// </summary>
		protected virtual string ReadValue(IRequestContext context)
		{
			return variableName;
		}
	}

	class RequestVariableCondition : ComparisonCondition
	{
		/// <summary>
		/// This holds the enum's zero value unless a constructor sets it; ConditionSet keeps the
		/// highest rank among its conditions.
		/// </summary>
		protected CachePolicyFlags defaultRank;

		public CachePolicyFlags Rank
		{
			get { return defaultRank; }
		}
	}

	class RemoteHostCondition : RequestVariableCondition
	{
		protected override string ReadValue(IRequestContext context)
		{
			return HttpContext.Current.Request.UserHostName;
		}
	}

	class RemoteAddrCondition : RequestVariableCondition
	{
		protected override string ReadValue(IRequestContext context)
		{
			return HttpContext.Current.Request.UserHostAddress;
		}
	}

	class ServerAddrCondition : RequestVariableCondition
	{
		protected override string ReadValue(IRequestContext context)
		{
			return context.GetServerVariable("LOCAL_ADDR");
		}
	}

	class RequestMethodCondition : RequestVariableCondition
	{
		protected override string ReadValue(IRequestContext context)
		{
			return HttpContext.Current.Request.HttpMethod;
		}
	}

	class RequestProtocolCondition : RequestVariableCondition
	{
		protected override string ReadValue(IRequestContext context)
		{
			// Substring(5) drops the first five characters, turning "HTTP/1.1" into "1.1".
			return HttpContext.Current.Request.ServerVariables["SERVER_PROTOCOL"].Substring(5);
		}
	}

	class RequestUriCondition : RequestVariableCondition
	{
		protected override string ReadValue(IRequestContext context)
		{
			return HttpContext.Current.Request.Path;
		}
	}

	class MimeTypeCondition : RequestVariableCondition
	{
		public MimeTypeCondition()
		{
			this.defaultRank = CachePolicyFlags.filter;
		}
		protected override string ReadValue(IRequestContext context)
		{
			return HttpContext.Current.Response.ContentType;
		}
	}

	class StatusCodeCondition : RequestVariableCondition
	{
		public StatusCodeCondition()
		{
			this.defaultRank = CachePolicyFlags.output;
		}

		protected override string ReadValue(IRequestContext context)
		{
			return HttpContext.Current.Response.StatusCode.ToString();
		}
	}

	class RequestDurationCondition : RequestVariableCondition
	{
		public RequestDurationCondition()
		{
			this.defaultRank = CachePolicyFlags.output;
		}
	}

	/// <summary>
	/// Derives from ComparisonCondition directly, so it has no Rank and ConditionSet skips it when
	/// computing the set's rank.
	/// </summary>
	class UserAgentCondition : ComparisonCondition
	{
		protected override string ReadValue(IRequestContext context)
		{
			return HttpContext.Current.Request.UserAgent;
		}
	}
}
