using System.Collections.Generic;
using Core;

namespace ApeModules
{
	class ConditionSet : IConditionSet
	{
		private readonly Dictionary<string, INamedValue> env = new Dictionary<string, INamedValue>();
		private readonly ICollection<ICondition> patterns;
		/// <summary>
		/// The rank starts at limit.
		/// </summary>
		private CachePolicyFlags minHTTPVersion = CachePolicyFlags.limit;

		public ConditionSet(ICollection<ICondition> patterns)
		{
			this.patterns = patterns;
			// The rank is the highest of the conditions' ranks, so the set runs at the stage that
			// its last requirement needs.
			foreach (ICondition p in patterns)
			{
				RequestVariableCondition pp = p as RequestVariableCondition;
				if (pp != null && minHTTPVersion < pp.Rank)
				{
					minHTTPVersion = pp.Rank;
				}
			}
		}

		public Dictionary<string, INamedValue> NamedConditions
		{
			get { return env; }
		}

		public ICollection<ICondition> Conditions2
		{
			get { return patterns; }
		}

		/// <summary>
		/// True when the conditions hold; results gets the groups of the regex matches ($1...).
		/// </summary>
		public bool TryEvaluate(IRequestContext context, out IList<string> results)
		{
			results = new List<string>();
			if (!new ExpressionEvaluator(patterns, context).Evaluate()) return false;
			foreach (ICondition p in patterns)
			{
				ComparisonCondition condition = p as ComparisonCondition;
				if (condition == null || condition.Match2 == null || !condition.Match2.Success) continue;
				for (int i = 1; i < condition.Match2.Groups.Count; i++) results.Add(condition.Match2.Groups[i].Value);
			}
			return true;
		}

		public CachePolicyFlags Rank
		{
			get { return minHTTPVersion; }
			set { minHTTPVersion = value; }
		}
	}
}
