/*
 * Evaluates a token list, as built by SqlTokenizer, to one bool by recursive descent.
 * ParseExpression reads a primary and folds any following And/Or tokens into it. ParsePrimary
 * either evaluates an ExpressionNode against the request context or recurses into a parenthesised
 * group. Both share the cursor (index, current), which moves only through MoveNext.
 */
namespace Modules {
	using System.Collections.Generic;

    internal sealed class ExpressionEvaluator {
		private IList<TokenItem> tokens;
		private int index;
		private TokenItem current;
		private readonly Core.IRequestContext context;

		public ExpressionEvaluator(ICollection<TokenItem> items, Core.IRequestContext requestContext) {
			// The collection must really be an IList, or the cast throws; going through the Tokens
			// setter also rewinds the cursor.
			Tokens = (IList<TokenItem>)items;
			
			context = requestContext;
		}

		public IList<TokenItem> Tokens {
			set {
				tokens = value;
				index = 0;
				// An empty list throws here, so a caller must pass at least one token.
				current = tokens[0];
			}
		}

		public bool Evaluate() {
			return ParseExpression(false);
		}

		private bool ParsePrimary(bool advance) {
			if (advance) {
				MoveNext();
			}

			switch (current.OperatorType) {
				case FreezeStage.Expression: {
						ExpressionNode node = current as ExpressionNode;
						if (node != null) {
							bool value = node.Evaluate(context);
							MoveNext();

							return value;
						}
						break;
					}
				case FreezeStage.BeginParan: {
						bool result = ParseExpression(true);
						if (FreezeStage.EndParan != current.OperatorType)
							throw new System.ArgumentException(string.Format("')' was expected but '{0}' found", current.OperatorType));

						MoveNext();
						return result;
					}
			}
			
			throw new System.ArgumentException("Primary expression was expected");
		}

		private bool ParseExpression(bool advance) {
			bool result = ParsePrimary(advance);
			// And and Or bind equally and fold left to right, and both sides are always evaluated:
			// [true, Or, false, And, false] gives (true | false) & false = false.
			while (true) {
				switch (current.OperatorType) {
					case FreezeStage.And:
						result &= ParsePrimary(true);
						continue;
					case FreezeStage.Or:
						result |= ParsePrimary(true);
						continue;
					default:
						return result;
				}
			}
		}

		private void MoveNext() {
			if (index + 1 < tokens.Count) {
				current = tokens[index=index+1];
			} else {
				// Past the end the cursor rests on a None token, which ends the loop in
				// ParseExpression and fails the ')' check in ParsePrimary.
				current = new EmptyToken(FreezeStage.None);
			}
		}
	}
}
