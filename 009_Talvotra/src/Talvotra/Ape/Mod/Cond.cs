/*
 * Keeps one read-only instance of each condition test in both case modes, and every user of a
 * field shares that instance. CondEqual, the only test defined here, compares the whole test
 * string with the pattern.
 */
using System;
using Talvotra.Ape.Common;

namespace Talvotra.Ape.Mod
{
	/// <summary>
	/// The condition tests RewriteCond.Compile picks by the pattern's leading operator.
	/// </summary>
	internal static class Cond
	{
		/// <summary>
		/// The constructor flag means ignore case, so the WITH_CASE fields pass false and the
		/// NO_CASE ones pass true.
		/// </summary>
		public static readonly ICondFunctcion COND_EQUAL_WITH_CASE = new CondEqual(false);
		public static readonly ICondFunctcion COND_EQUAL_NO_CASE = new CondEqual(true);
		public static readonly ICondFunctcion COND_LESS_WITH_CASE = new CondLess(false);
		public static readonly ICondFunctcion COND_LESS_NO_CASE = new CondLess(true);
		public static readonly ICondFunctcion COND_GREATER_WITH_CASE = new CondGreater(false);
		public static readonly ICondFunctcion COND_GREATER_NO_CASE = new CondGreater(true);
		public static readonly ICondFunctcion COND_REGEX_WITH_CASE = new CondRegexp(false);
		public static readonly ICondFunctcion COND_REGEX_NO_CASE = new CondRegexp(true);
		public static readonly ICondFunctcion COND_DIRECTORY = new CondDirectory();
		public static readonly ICondFunctcion COND_FILE = new CondFile();
		public static readonly ICondFunctcion COND_FALSE = new CondFALSE();
	}

	/// <summary>
	/// "=pattern": the test string equals the pattern.
	/// </summary>
	internal class CondEqual : ICondFunctcion
	{
		private readonly bool _ignoreCase;

		public CondEqual(bool ignoreCase) {
			_ignoreCase = ignoreCase;
		}

		public bool IsMatch(string lhs, string rhs, TalvotraGroupCollection grMatch) {
			// String.Compare returns 0 only for strings equal under the current culture, so "Foo"
			// and "foo" match only through COND_EQUAL_NO_CASE; two nulls count as equal.
			return 0 == String.Compare(lhs, rhs, _ignoreCase);
		}
	}
}
