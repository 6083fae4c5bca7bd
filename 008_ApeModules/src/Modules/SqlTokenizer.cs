/*
 * Splits a condition string into condition and operator tokens with a three-state machine: a name,
 * then an optional relational operator and a value, then 'and' or 'or', then the next name. Tokens
 * close only at whitespace or parentheses, and each completed condition or boolean operator is
 * built through the sink. The out position is the index of the last separator handled, or -1 if
 * there was none.
 */
namespace Modules {
	using System;
	using System.Collections.Generic;
	internal sealed class SqlTokenizer {

		public static ICollection<TokenItem> Tokenize(string text, ParsedTokenSink sink, out int position) {
			ICollection<TokenItem> result = new List<TokenItem>();

			string buffer = string.Empty;
			Severity state = Severity.Name;
			string name = string.Empty;
			JobState op = JobState.Matches;
			position = -1;

			int openCount = 0;
			int closeCount = 0;
			for (int i = 0; i < text.Length; i++) {
				char ch = text[i];
				// Quotes are dropped rather than grouping text, so a quoted value with a space
				// still splits at that space.
				if (-1 == "( \t\n\r)".IndexOf(ch)) {
					if ('\'' != ch && '"' != ch) {
						buffer += ch;
					}
				} else {
					// While a value is expected, parentheses stay part of the value as long as
					// they balance, so f(x) remains one token; only a surplus ')' closes the
					// group.
					if (Severity.Op == state) {
						switch (ch) {
							case '(':
								openCount++;
								buffer += ch;
								continue;
							case ')':
								closeCount++;
								if (closeCount <= openCount) {
									buffer += ch;
									continue;
								}
								break;
						}
					}
					if (!string.IsNullOrEmpty(buffer)) {
						string token = buffer.Replace(" ", string.Empty).Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("\r", string.Empty);
						switch (state) {
							case Severity.Name:
								name = token;
								state = Severity.Op;
								break;
							case Severity.Op:
								JobState parsed = ParseRelationalOperator(token);
								// An operator only sets op and skips the parenthesis step; a value
								// with no operator before it uses Matches. For "a = 5 " the name
								// is a, then = sets EQ, then 5 yields the condition (a, 5, EQ).
								if (JobState.None != parsed) {
									op = parsed;
									buffer = string.Empty;
									continue;
								}
								result.Add(sink.CreateCondition(name, token, op));
								state = Severity.And;

								closeCount = 0;
								openCount = 0;
								op = JobState.Matches;
								break;
							case Severity.And:
								FreezeStage boolOp = ParseBooleanOperator(token);
								if (FreezeStage.None == boolOp) {
									// A word other than a lower-case and/or ends tokenizing early
									// and returns the conditions so far; position then marks the
									// last separator before that word.
									return result;
								}
								result.Add(sink.CreateOperator(boolOp));
								state = Severity.Name;
								break;
							default:
								throw new System.NotSupportedException();
						}
						buffer = string.Empty;
					}

					AddParenthesis(ch, sink, result);
					position = i;
				}
			}
			// Characters after the final separator never form a token.
			return result;
		}

		private static FreezeStage ParseBooleanOperator(string text) {
			switch (text) {
				case "and": return FreezeStage.And;
				case "or": return FreezeStage.Or;
				default: return FreezeStage.None;
			}
		}

		private static void AddParenthesis(char ch, ParsedTokenSink sink, ICollection<TokenItem> result) {
			switch (ch) {
				case '(':
					result.Add(sink.CreateOperator(FreezeStage.BeginParan));
					break;
				case ')':
					result.Add(sink.CreateOperator(FreezeStage.EndParan));
					break;
			}
		}

		private static JobState ParseRelationalOperator(string text) {
			switch (text) {
				case "=": return JobState.EQ;
				case "!=": return JobState.NE;
				case "<": return JobState.LT;
				case "<=": return JobState.LE;
				case ">": return JobState.GT;
				case ">=": return JobState.GE;
				case "~": return JobState.Matches;
				case "!~": return JobState.NotMatches;
				case ".-": return JobState.StartsWith;
				case "-.": return JobState.EndsWith;
				case ".": return JobState.Contains;
				case "-": return JobState.ExcludeContains;
				default: return JobState.None;
			}
		}
	}
}
