using System;
using System.Collections.Generic;

namespace ApeModules {
  /// <summary>
  /// Evaluates a condition (2+ expressions) in boolean algebra terms.
  /// </summary>
  internal sealed class ExpressionEvaluator {
    /// <summary>
    /// Class constructor
    /// </summary>
    /// <param name="p_tokens">Parameter condition tokens to evaluate</param>
    /// <param name="p_context">Request the conditions are evaluated against</param>
    public ExpressionEvaluator(ICollection<ICondition> p_tokens, Core.IRequestContext p_context) {
      // The collection must be an IList with at least one token; the setter reads element 0
      // immediately.
      Items = (IList<ICondition>)p_tokens;
      context = p_context;
    }
    /// <summary>
    /// Sets the list of tokens making up this condition.
    /// </summary>
    public IList<ICondition> Items {
      set {
        tokens = value;
        position = 0;
        current = tokens[0];
      }
    }

    /// <summary>
    /// Evaluates the condition to a true or false value.
    /// </summary>
    /// <returns>True if the parameter condition was met,
    /// otherwise false.</returns>
    public bool Evaluate() {
      return EvaluateExpression(false);
    }

    /// <summary>
    /// Evaluates a primary expression within the current condition
    /// </summary>
    /// <param name="p_next">Indicates whether to move to the next token
    /// before evaluation.</param>
    /// <returns>True if primary expression was met, otherwise false.</returns>
    private bool EvaluatePrimary(bool p_next) {
      if (p_next) {
        NextToken();
      }

      // Grammar: primary is a predicate operand or a parenthesized expression; anything else
      // throws.
      switch (current.Kind) {
        case ComparisonKind.Operand:
          ComparisonCondition predicate = current as ComparisonCondition;
          if (predicate != null) {
            bool matched = predicate.Evaluate(context);
            NextToken();
            return matched;
          }

          break;
        case ComparisonKind.OpenParen:
          bool inner = EvaluateExpression(true);
          if (ComparisonKind.CloseParen != current.Kind) {
            throw new ArgumentException(string.Format("')' was expected but '{0}' found", current.Kind));
          }

          NextToken();
          return inner;
      }

      throw new ArgumentException("Primary expression was expected");
    }

    /// <summary>
    /// And and Or share one precedence level and apply left to right, so "a or b and c" is (a or b)
    /// and c. Both sides are always evaluated; there is no short circuit.
    /// </summary>
    private bool EvaluateExpression(bool p_next) {
      bool result = EvaluatePrimary(p_next);
      while (true) {
        switch (current.Kind) {
          case ComparisonKind.And:
            result &= EvaluatePrimary(true);
            break;
          case ComparisonKind.Or:
            result |= EvaluatePrimary(true);
            break;
          default:
            return result;
        }
      }
    }

    /// <summary>
    /// Advances to the next token in the list.
    /// </summary>
    private void NextToken() {
      // Reading past the end yields a None token, which ends the expression loop instead of
      // throwing.
      try {
        current = tokens[position = position + 1];
      } catch (ArgumentOutOfRangeException) {
        current = new ConditionBase(ComparisonKind.None);
      }
    }

    /// <summary>
    /// List of condition tokens to evaluate
    /// </summary>
    private IList<ICondition> tokens;

    /// <summary>
    /// Index of the current token to evaluate
    /// </summary>
    private int position;

    /// <summary>
    /// Current condition token to evaluate
    /// </summary>
    private ICondition current;

    /// <summary>
    /// Request the condition predicates are evaluated against
    /// </summary>
    private readonly Core.IRequestContext context;
  }
}
