/*
 * Turns filter text into a flat token list of parenthesis tokens, one condition per name, operator
 * and value, and and/or tokens between them. A three-state loop reads a name, then an optional
 * operator and a value, then a logical word. A token is taken only when a delimiter follows it,
 * and lastIndex reports the last delimiter consumed, so a caller can tell where the filter
 * stopped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ApeModules {
  // Splits a filter condition string into condition tokens.
  internal sealed class FilterParser {
    // Parses a parameter condition string and builds a list of
    // condition and logical operator tokens in place
    // of the referenced parameter and operator symbols.
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    public static ICollection<ICondition> Parse(string text, IConditionFactory factory, out int lastIndex) {
      ICollection<ICondition> result = new List<ICondition>();
      string buffer = string.Empty;
      ResultState state = ResultState.Name;
      string name = string.Empty;
      // Contains is used when no operator token comes before the value, and it is reset after each
      // condition.
      SourceKind comparison = SourceKind.Contains;
      // Stays -1 when no delimiter was processed.
      lastIndex = -1;
      int opened = 0;
      int closed = 0;
      for (int i = 0; i < text.Length; i++) {
        char current = text[i];
        // Space, tab, CR, LF and both parentheses end a token, and quote characters are dropped,
        // so quotes cannot keep spaces inside a value.
        if (-1 == "( \t\n\r)".IndexOf(current)) {
          if ('\'' != current && '"' != current) {
            buffer += current;
          }
        } else {
          // Inside a value, balanced parentheses belong to the value: in x(y) the '(' counts 1
          // opened and the ')' counts 1 closed, so both stay in the buffer. A ')' with no matching
          // '(' ends the value and is emitted as a close token.
          if (ResultState.Value == state) {
            switch (current) {
              case '(':
                opened++;
                buffer += current;
                continue;
              case ')':
                closed++;
                if (closed <= opened) {
                  buffer += current;
                  continue;
                }
                break;
            }
          }

          if (buffer != string.Empty) {
            string token = buffer.Replace(" ", "").Replace("\n", "").Replace("\t", "").Replace("\r", "");
            switch (state) {
              case ResultState.Name:
                name = token;
                state = ResultState.Value;
                break;
              case ResultState.Value:
                SourceKind operation = ParseOperator(token);
                if (operation != SourceKind.None) {
                  comparison = operation;
                  buffer = string.Empty;
                  // An operator only sets the comparison, and continue skips the parenthesis check
                  // and the lastIndex update for the delimiter that ended it.
                  continue;
                }
                result.Add(factory.CreateConditionFor(name, token, comparison));
                state = ResultState.Logical;
                closed = 0;
                opened = 0;
                comparison = SourceKind.Contains;
                break;
              case ResultState.Logical:
                ComparisonKind logical = ParseLogical(token);
                if (logical == ComparisonKind.None) {
                  // A word other than and/or ends parsing early, and lastIndex still points at the
                  // delimiter before that word.
                  return result;
                }
                result.Add(factory.CreateCondition(logical));
                state = ResultState.Name;
                break;
              default:
                throw new System.NotSupportedException();
            }

            buffer = string.Empty;
          }

          // Example "(a = 1)": '(' gives OpenParen, '=' sets Equal, and the closing ')' first
          // yields the condition for a and 1, then CloseParen, and lastIndex becomes 6.
          AddParenthesis(current, factory, result);
          lastIndex = i;
        }
      }

      return result;
    }

    private static ComparisonKind ParseLogical(string token) {
      switch (token) {
        case "and":
          return ComparisonKind.And;
        case "or":
          return ComparisonKind.Or;
        default:
          return ComparisonKind.None;
      }
    }

    private static void AddParenthesis(char symbol, IConditionFactory factory, ICollection<ICondition> result) {
      switch (symbol) {
        case '(':
          result.Add(factory.CreateCondition(ComparisonKind.OpenParen));
          break;
        case ')':
          result.Add(factory.CreateCondition(ComparisonKind.CloseParen));
          break;
      }
    }

    private static SourceKind ParseOperator(string token) {
      switch (token) {
        case "=":
          return SourceKind.Equal;
        case "!=":
          return SourceKind.NotEqual;
        case "<":
          return SourceKind.Less;
        case "<=":
          return SourceKind.LessOrEqual;
        case ">":
          return SourceKind.Greater;
        case ">=":
          return SourceKind.GreaterOrEqual;
        case "~":
          return SourceKind.Contains;
        case "!~":
          return SourceKind.NotContains;
        case ".-":
          return SourceKind.StartsWith;
        case "-.":
          return SourceKind.EndsWith;
        case ".":
          return SourceKind.EndsWithShort;
        case "-":
          return SourceKind.StartsWithShort;
        default:
          return SourceKind.None;
      }
    }
  }
}
