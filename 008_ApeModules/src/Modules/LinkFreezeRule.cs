/*
 * Turns local links that carry a query string into "frozen" paths, and turns requests for such
 * paths back into the dynamic URL. FreezeConfig holds an on/off flag, a page size limit and an
 * ordered rule list. Its Evaluate lets the first rule that has requests enabled and whose Thaw
 * succeeds either rewrite a frozen request to a path plus query, or answer a matching dynamic
 * request with a 301 to its frozen form. FreezeRuleAdapter supplies a FreezeTagHandler, which
 * holds the page text and, in Finish, replaces each link with the first non-null FreezeLink
 * result. A rule must be compiled before either use, because Compile parses the options and builds
 * both regexes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
namespace Modules
{
	internal partial class LinkFreezeRule
	{
		/// <summary>
		/// Three characters: [0] separates the path from the frozen parameters, [1] stands for '='
		/// and [2] stands for '&amp;'. With "_-.", the link "/p.aspx?id=5&amp;q=2" freezes to
		/// "/p.aspx_id-5.q-2".
		/// </summary>
		private readonly string replacementChars;
		/// <summary>
		/// Raw option text. ParseOptions reads it during Compile, and Describe prints it unchanged.
		/// </summary>
		private readonly string options;
		/// <summary>
		/// Pattern tested case-insensitively, through urlRegex, against the link path in FreezeLink
		/// and against the request path in both branches of Thaw.
		/// </summary>
		private readonly string expression;
		private string prefix;
		private string suffix;
		private bool moveExtension;
		private bool absoluteLinks;
		/// <summary>
		/// When on, Thaw answers a dynamic request whose path matches and which has a query string
		/// with a 301 to the frozen URL.
		/// </summary>
		private bool redirect;
		/// <summary>
		/// Starts true. A frozen request is thawed only when the file at the mapped path exists.
		/// </summary>
		private bool checkFile = true;
		/// <summary>
		/// Ordinal sorting of the names makes "?q=2&amp;id=5" and "?id=5&amp;q=2" freeze to the
		/// same "id-5.q-2". Without it, parameter order would yield two frozen URLs for one page.
		/// </summary>
		private bool sortEnabled = true;
		private bool linksEnabled = true;
		private bool requestsEnabled = true;
		/// <summary>
		/// Lowercases only the path and the frozen part. Parameters left out by params= and the
		/// anchor keep their case.
		/// </summary>
		private bool lowerCase;
		/// <summary>
		/// Null until Compile runs. It splits thawed text into name, '=' mark, value and '&amp;'
		/// mark groups.
		/// </summary>
		private Regex contentRegex;
		private Regex urlRegex;
		/// <summary>
		/// Null means every parameter is frozen. Otherwise it holds lowercased names, and any
		/// parameter not listed stays in an ordinary "?name=value" query after the frozen part.
		/// </summary>
		private List < string > parameters;

		/// <summary>
		/// The values are only stored here. Options are parsed later by ParseOptions, so a bad
		/// option does not fail in this constructor.
		/// </summary>
		public LinkFreezeRule(string replacementChars, string options, string expression)
		{
			// replacementChars is not checked here. A string shorter than three characters fails
			// later, when Compile reads indexes 1 and 2.
			this.replacementChars = replacementChars;
			this.options = options;
			this.expression = expression;
		}

		public string Prefix
		{
			get
			{
				return prefix;
			}
			set
			{
				prefix = value;
			}
		}

		public string Suffix
		{
			get
			{
				return suffix;
			}
			set
			{
				suffix = value;
			}
		}

		/// <summary>
		/// Switched off only by the norequests option. FreezeConfig.Evaluate skips a rule whose
		/// value is false.
		/// </summary>
		public bool RequestsEnabled
		{
			get
			{
				return requestsEnabled;
			}
		}

		/// <summary>
		/// Switched off only by nolinks. FreezeTagHandler then never asks this rule to freeze a
		/// page link.
		/// </summary>
		public bool LinksEnabled
		{
			get
			{
				return linksEnabled;
			}
		}

		/// <summary>
		/// Switched off only by nosort. FreezeUrl then keeps the parameters in the order the query
		/// gave them.
		/// </summary>
		public bool SortEnabled
		{
			get
			{
				return sortEnabled;
			}
		}

		/// <summary>
		/// Runs first in Compile, before either regex is built. An unknown option therefore throws
		/// before contentRegex and urlRegex are assigned.
		/// </summary>
		private void ParseOptions()
		{
			// Options are a comma-separated list. Each entry is trimmed and lowercased invariantly
			// before matching, so " MoveExt " and "m" set the same flag.
			string optionText = Http.ServerTools.StripBrackets(options);
			{
				// Split keeps empty and untrimmed pieces. "nf, l" gives "nf" and " l", and the
				// trim below reduces the second piece to "l".
				string[] parts = Helpers.SplitText(optionText, new char[] {
					','
				});
				foreach(string option in parts)
				{
					// Empty entries are skipped, so a trailing or doubled comma ("m,,r,") is
					// accepted.
					if(string.IsNullOrEmpty(option) == false)
					{
						string key = Helpers.LowerInvariant(Helpers.TrimText(option));
						// Each switch has a short and a long spelling. Flags that start true
						// (checkFile, sort, links, requests) can only be switched off here, and
						// the others can only be switched on. Repeating an option has no further
						// effect.
						switch(key)
						{
						case "m":
						case "moveext":
							moveExtension = true;
							break;
						case "a":
						case "abslinks":
							absoluteLinks = true;
							break;
						case "r":
						case "redirect":
							redirect = true;
							break;
						case "nf":
						case "nocheckfile":
							checkFile = false;
							break;
						case "nl":
						case "nolinks":
							linksEnabled = false;
							break;
						case "l":
						case "lowercase":
							lowerCase = true;
							break;
						case "nr":
						case "norequests":
							requestsEnabled = false;
							break;
						case "ns":
						case "nosort":
							sortEnabled = false;
							break;
						default:
							// The key is already lowercased, so "Params=" is matched too. The
							// parameter names that follow are therefore lowercased as well.
							if(Helpers.StartsWithText(key, "params="))
							{
								// The number 7 is the length of "params=". For "params=id|page"
								// this leaves "id|page", which then splits into ["id", "page"].
								string parameterList = Helpers.ToLowerText(Helpers.SubstringFrom(key, 7));
								// Names are compared in FreezeUrl after ToLowerInvariant, so
								// "params=ID" matches a query name "id" or "Id". An empty piece
								// from "a||b" stays in the list as "".
								string[] names = Helpers.SplitOnChars(Http.ServerTools.TrimQuotes(parameterList), new char[] {
									'|'
								});
								// A later params= entry replaces the earlier list instead of
								// adding to it. If no params= entry is given, parameters stays
								// null.
								parameters = new List < string > (names);
								break;
							}
							// Any other entry stops parsing with an exception. Flags set by
							// earlier entries in the same list stay set.
							throw new App.Errors.ParseException(Helpers.ConcatText("unknown option: ", option));
						}
					}
				}
			}
		}

		/// <summary>
		/// Prints in the order chars, expression, options, while the constructor takes chars,
		/// options, expression.
		/// </summary>
		public string Describe()
		{
			// A null or empty options string is left out of the description. For example,
			// "LinkFreezeRule _-. expr" has no trailing brackets.
			if(Helpers.IsEmptyValue(options))
			{
				return Helpers.FormatPair("LinkFreezeRule {0} {1}", replacementChars, expression);
			}
			return Helpers.FormatTriple("LinkFreezeRule {0} {1} [{2}]", replacementChars, expression, options);
		}

		/// <summary>
		/// The target is resolved and frozen first, then passed through the config parser before
		/// the redirect is sent. Status 301 marks the redirect as permanent.
		/// </summary>
		private void RedirectPermanently(Http.UrlParser data, Core.IRequestContext context)
		{
			// FreezeUrl always places replacementChars[0] after the path, so the follow-up request
			// normally takes Thaw's thaw branch instead of being redirected again. The exception
			// is when lowercase changes that character.
			Http.UrlParser target = ResolveTarget(data);
			string url = this.FreezeUrl(target);
			url = Http.ServerTools.MakeAbsolute(context, url);
			context.EndWithError(301, url);
		}

		/// <summary>
		/// Every match of contentRegex in the content is rewritten by RebuildParameter. The whole
		/// result is then handed back to data.
		/// </summary>
		private void ReplaceInContent(Http.UrlParser data, string content)
		{
			// Traced with "_-.": the text "id-5.q-2" matches "id-5.", which becomes "id=5&", and
			// then "q-2", which becomes "q=2". Any empty match at the end rebuilds to "". The
			// result is "id=5&q=2".
			string result = Helpers.ReplaceMatches(contentRegex, content, new MatchEvaluator(LinkFreezeRule.RebuildParameter));
			data.SetQuery(result);
		}

		/// <summary>
		/// Both affixes must be non-null. An empty string still counts as set, so "" for both
		/// returns true.
		/// </summary>
		private bool HasAffixes()
		{
			if(prefix != null && suffix != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// This rebuilds one name/value pair from groups 1 to 4. The "=" is written only when group
		/// 2 matched, and the "&amp;" only when group 4 matched. For example, groups "id", "=", "5"
		/// and "&amp;" give "id=5&amp;". Name "flag" with no group 2 and no group 4 gives just
		/// "flag".
		/// </summary>
		private static string RebuildParameter(Match match)
		{
			string result = Helpers.FormatMany("{0}{1}{2}{3}", new object[] { Helpers.GetCaptureFirst(Helpers.GetGroupFirst(Helpers.GetMatchGroupsAlt(match), 1)), Helpers.IsGroupMatched(Helpers.GetGroupSecond(Helpers.GetMatchGroupsB(match), 2)) ? "=" : "", Helpers.GetCaptureThird(Helpers.GetGroupThird(Helpers.GetMatchGroupsC(match), 3)), Helpers.IsGroupSucceeded(Helpers.GetGroupFourth(Helpers.GetMatchGroupsD(match), 4)) ? "&" : "" });
			return result;
		}

		internal string ApplyAll(string text)
		{
			// Only the first three characters of replacementChars are used, one pass each, in
			// order. Each pass works on the output of the one before. A string shorter than three
			// characters throws IndexOutOfRangeException when the rule is applied.
			string result = this.ApplyReplacement(text, Helpers.CharAtZero(replacementChars, 0));
			// Each pass runs Uri.HexEscape, which writes "%" and two uppercase hex digits. With
			// "_-.", the value "a.b" becomes "a%2Eb", so it cannot be read as a separator when
			// thawed.
			result = this.ApplyReplacement(result, Helpers.CharAtOne(replacementChars, 1));
			result = this.ApplyReplacement(result, Helpers.CharAtTwo(replacementChars, 2));
			return result;
		}

		/// <summary>
		/// Each helper casts its object argument to the expected type. A wrong type throws
		/// InvalidCastException, and null throws NullReferenceException on instance calls.
		/// </summary>
		internal class Helpers
		{
			internal static char CharAt(object value, int index)
			{
				return ((string)value)[index];
			}

			internal static string EscapeRegex(string value)
			{
				return Regex.Escape(value);
			}

			internal static char PeekChar(object value, int index)
			{
				return ((string)value)[index];
			}

			internal static string EscapeRegexText(string value)
			{
				return Regex.Escape(value);
			}

			internal static string FormatText(string format, object first, object second)
			{
				return string.Format(format, first, second);
			}

			internal static string[] SplitText(object value, char[] separators)
			{
				// String.Split with a char array and no options keeps empty entries, so "m,,r"
				// gives "m", "", "r". ParseOptions skips the empty ones.
				return ((string)value).Split(separators);
			}

			internal static bool IsEmptyText(string value)
			{
				return string.IsNullOrEmpty(value);
			}

			internal static string TrimText(object value)
			{
				return ((string)value).Trim();
			}

			internal static string LowerInvariant(object value)
			{
				return ((string)value).ToLowerInvariant();
			}

			/// <summary>
			/// StartsWith(string) with no comparison argument is culture-sensitive.
			/// </summary>
			internal static bool StartsWithText(object value, string start)
			{
				return ((string)value).StartsWith(start);
			}

			internal static string SubstringFrom(object value, int index)
			{
				// Substring(index) throws ArgumentOutOfRangeException when index exceeds the
				// length. An index equal to the length gives "", so "params=" alone leaves an
				// empty list text.
				return ((string)value).Substring(index);
			}

			internal static string ToLowerText(object value)
			{
				return ((string)value).ToLowerInvariant();
			}

			internal static string[] SplitOnChars(object value, char[] separators)
			{
				return ((string)value).Split(separators);
			}

			internal static string ConcatText(string first, string second)
			{
				return first + second;
			}

			internal static bool IsEmptyValue(string value)
			{
				return string.IsNullOrEmpty(value);
			}

			internal static string FormatPair(string format, object first, object second)
			{
				return string.Format(format, first, second);
			}

			internal static string FormatTriple(string format, object first, object second, object third)
			{
				return string.Format(format, first, second, third);
			}

			internal static bool RegexMatches(object regex, string input)
			{
				return ((Regex)regex).IsMatch(input);
			}

			internal static bool EndsWithText(object value, string end, StringComparison comparison)
			{
				return ((string)value).EndsWith(end, comparison);
			}

			internal static int CompareText(string first, string second)
			{
				// string.Compare without a comparison argument is culture-sensitive and
				// case-sensitive. It returns a negative, zero or positive number.
				return string.Compare(first, second);
			}

			internal static HttpRequest GetRequest(object application)
			{
				return ((HttpApplication)application).Request;
			}

			internal static string GetRequestType(object request)
			{
				return ((HttpRequest)request).RequestType;
			}

			internal static int CompareWithMode(string first, string second, StringComparison comparison)
			{
				return string.Compare(first, second, comparison);
			}

			internal static int CompareWithModeAlt(string first, string second, StringComparison comparison)
			{
				return string.Compare(first, second, comparison);
			}

			internal static GroupCollection GetGroups(object match)
			{
				return ((Match)match).Groups;
			}

			internal static Group GetGroup(object groups, int index)
			{
				return ((GroupCollection)groups)[index];
			}

			internal static string GetCaptureValue(object capture)
			{
				return ((System.Text.RegularExpressions.Capture)capture).Value;
			}

			internal static bool IsEmptyString(string value)
			{
				return string.IsNullOrEmpty(value);
			}

			internal static bool EndsWithCulture(object value, string end, StringComparison comparison)
			{
				return ((string)value).EndsWith(end, comparison);
			}

			internal static bool RegexIsMatch(object regex, string input)
			{
				return ((Regex)regex).IsMatch(input);
			}

			internal static string ReplaceText(object value, string oldValue, string newValue)
			{
				// String.Replace substitutes every occurrence, compared ordinally. An empty
				// oldValue throws ArgumentException.
				return ((string)value).Replace(oldValue, newValue);
			}

			internal static string GetErrorMessage(object exception)
			{
				return ((Exception)exception).Message;
			}

			internal static string FormatWith(string format, object first, object second)
			{
				return string.Format(format, first, second);
			}

			internal static string[] GetAllKeys(object collection)
			{
				return ((NameValueCollection)collection).AllKeys;
			}

			internal static string LowerCaseText(object value)
			{
				return ((string)value).ToLowerInvariant();
			}

			internal static int GetBuilderLength(object builder)
			{
				return ((StringBuilder)builder).Length;
			}

			internal static char IndexChar(object value, int index)
			{
				return ((string)value)[index];
			}

			internal static StringBuilder AppendChar(object builder, char value)
			{
				return ((StringBuilder)builder).Append(value);
			}

			internal static StringBuilder AppendText(object builder, string value)
			{
				return ((StringBuilder)builder).Append(value);
			}

			internal static string GetValueByKey(object collection, string key)
			{
				// The NameValueCollection indexer returns null for a missing key and comma-joined
				// values for a key added more than once.
				return ((NameValueCollection)collection)[key];
			}

			internal static bool IsNullOrBlank(string value)
			{
				return string.IsNullOrEmpty(value);
			}

			internal static char CharAtOffset(object value, int index)
			{
				return ((string)value)[index];
			}

			internal static StringBuilder AppendCharAlt(object builder, char value)
			{
				return ((StringBuilder)builder).Append(value);
			}

			internal static StringBuilder AppendString(object builder, string value)
			{
				return ((StringBuilder)builder).Append(value);
			}

			internal static char CharAtPosition(object value, int index)
			{
				return ((string)value)[index];
			}

			internal static StringBuilder AppendCharacter(object builder, char value)
			{
				return ((StringBuilder)builder).Append(value);
			}

			internal static string GetHeaderValue(object collection, string key)
			{
				return ((NameValueCollection)collection)[key];
			}

			internal static void AddPair(object collection, string key, string value)
			{
				((NameValueCollection)collection).Add(key, value);
			}

			internal static string ToText(object value)
			{
				// Calls ToString on the object itself, so a null value throws
				// NullReferenceException.
				return value.ToString();
			}

			internal static bool IsEmptyCheck(string value)
			{
				return string.IsNullOrEmpty(value);
			}

			internal static int LengthOf(object value)
			{
				return ((string)value).Length;
			}

			internal static char CharAtSlot(object value, int index)
			{
				return ((string)value)[index];
			}

			internal static char CharAtCursor(object value, int index)
			{
				return ((string)value)[index];
			}

			internal static int LengthOfValue(object value)
			{
				return ((string)value).Length;
			}

			internal static string SubstringRange(object value, int start, int length)
			{
				return ((string)value).Substring(start, length);
			}

			internal static string LowerInvariantValue(object value)
			{
				return ((string)value).ToLowerInvariant();
			}

			internal static bool IsEmptyName(string value)
			{
				return string.IsNullOrEmpty(value);
			}

			internal static string JoinTextA(string first, string second)
			{
				return first + second;
			}

			internal static bool IsEmptyInput(string value)
			{
				return string.IsNullOrEmpty(value);
			}

			internal static string JoinTextB(string first, string second)
			{
				return first + second;
			}

			internal static bool IsEmptyTarget(string value)
			{
				return string.IsNullOrEmpty(value);
			}

			internal static bool IsEmptyOutput(string value)
			{
				return string.IsNullOrEmpty(value);
			}

			internal static string ReplaceAllText(object value, string oldValue, string newValue)
			{
				return ((string)value).Replace(oldValue, newValue);
			}

			internal static string LowerInvariantKey(object value)
			{
				return ((string)value).ToLowerInvariant();
			}

			internal static bool AreEqual(string first, string second)
			{
				// The == operator on strings compares ordinally and case-sensitively, and two
				// nulls count as equal.
				return first == second;
			}

			internal static string JoinTextC(string first, string second)
			{
				return first + second;
			}

			internal static string JoinTextD(string first, string second)
			{
				return first + second;
			}

			internal static bool IsEmptyBody(string value)
			{
				return string.IsNullOrEmpty(value);
			}

			internal static char CharAtMark(object value, int index)
			{
				return ((string)value)[index];
			}

			internal static string ConcatObjects(object first, object second, object third)
			{
				// string.Concat treats null arguments as empty strings, so (null, "a", null) gives
				// "a".
				return string.Concat(first, second, third);
			}

			internal static string JoinTextE(string first, string second)
			{
				return first + second;
			}

			internal static bool IsEmptyTitle(string value)
			{
				return string.IsNullOrEmpty(value);
			}

			internal static string ConcatTriple(string first, string second, string third)
			{
				// String + with a null operand treats it as empty, so this never returns null.
				return first + second + third;
			}

			internal static bool IsEmptyHeader(string value)
			{
				return string.IsNullOrEmpty(value);
			}

			internal static string ConcatTripleAlt(string first, string second, string third)
			{
				return first + second + third;
			}

			internal static bool IsEmptyFooter(string value)
			{
				return string.IsNullOrEmpty(value);
			}

			internal static bool IsEmptyLabel(string value)
			{
				return string.IsNullOrEmpty(value);
			}

			internal static bool EndsWithMode(object value, string end, StringComparison comparison)
			{
				return ((string)value).EndsWith(end, comparison);
			}

			internal static int IndexOfMode(object value, string search, StringComparison comparison)
			{
				return ((string)value).IndexOf(search, comparison);
			}

			internal static int LengthOfText(object value)
			{
				return ((string)value).Length;
			}

			internal static char CharAtBuffer(object value, int index)
			{
				return ((string)value)[index];
			}

			internal static int IndexOfCharFrom(object value, char search, int start)
			{
				// Returns -1 when the character is absent from start onward. A start beyond the
				// length throws.
				return ((string)value).IndexOf(search, start);
			}

			internal static int LengthOfBody(object value)
			{
				return ((string)value).Length;
			}

			internal static int LengthOfSource(object value)
			{
				return ((string)value).Length;
			}

			internal static string SubstringSpan(object value, int start, int length)
			{
				return ((string)value).Substring(start, length);
			}

			internal static string RemoveSpan(object value, int start, int count)
			{
				// Remove throws ArgumentOutOfRangeException when start plus count runs past the
				// end of the string.
				return ((string)value).Remove(start, count);
			}

			internal static bool IsEmptyContent(string value)
			{
				return string.IsNullOrEmpty(value);
			}

			internal static bool AreDifferent(string first, string second)
			{
				return first != second;
			}

			internal static int IndexOfWithMode(object value, string search, StringComparison comparison)
			{
				return ((string)value).IndexOf(search, comparison);
			}

			internal static int LengthOfPrefix(object value)
			{
				return ((string)value).Length;
			}

			internal static int LengthOfSuffix(object value)
			{
				return ((string)value).Length;
			}

			internal static int LengthOfQuery(object value)
			{
				return ((string)value).Length;
			}

			internal static int LengthOfPath(object value)
			{
				return ((string)value).Length;
			}

			internal static char CharAtFirst(object value, int index)
			{
				return ((string)value)[index];
			}

			internal static char CharAtSecond(object value, int index)
			{
				return ((string)value)[index];
			}

			internal static int LengthOfTarget(object value)
			{
				return ((string)value).Length;
			}

			internal static string SubstringSlice(object value, int start, int length)
			{
				return ((string)value).Substring(start, length);
			}

			internal static string RemoveSlice(object value, int start, int count)
			{
				return ((string)value).Remove(start, count);
			}

			internal static bool IsEmptyReplacement(string value)
			{
				return string.IsNullOrEmpty(value);
			}

			internal static bool AreNotEqual(string first, string second)
			{
				return first != second;
			}

			internal static char CharAtLast(object value, int index)
			{
				return ((string)value)[index];
			}

			internal static string FormatSingle(string format, object argument)
			{
				return string.Format(format, argument);
			}

			internal static Match MatchPattern(object regex, string input)
			{
				return ((Regex)regex).Match(input);
			}

			internal static bool IsGroupSuccess(object group)
			{
				return ((Group)group).Success;
			}

			internal static GroupCollection GetMatchGroups(object match)
			{
				return ((Match)match).Groups;
			}

			internal static Group GetGroupAt(object groups, int index)
			{
				return ((GroupCollection)groups)[index];
			}

			internal static string GetCaptureText(object capture)
			{
				return ((System.Text.RegularExpressions.Capture)capture).Value;
			}

			internal static string ReplaceMatches(object regex, string input, MatchEvaluator evaluator)
			{
				// Regex.Replace calls the evaluator once per match, left to right, empty matches
				// included, and joins the results with the unmatched text.
				return ((Regex)regex).Replace(input, evaluator);
			}

			internal static char CharAtNumber(object value, int index)
			{
				return ((string)value)[index];
			}

			internal static int IndexOfChar(object value, char search)
			{
				return ((string)value).IndexOf(search);
			}

			internal static int LengthOfAlpha(object value)
			{
				return ((string)value).Length;
			}

			internal static int LengthOfBeta(object value)
			{
				return ((string)value).Length;
			}

			internal static string SubstringWindow(object value, int start, int length)
			{
				return ((string)value).Substring(start, length);
			}

			internal static string ReplaceEvaluated(object regex, string input, MatchEvaluator evaluator)
			{
				return ((Regex)regex).Replace(input, evaluator);
			}

			internal static string RemoveWindow(object value, int start, int count)
			{
				return ((string)value).Remove(start, count);
			}

			internal static HttpRequest GetAppRequest(object application)
			{
				return ((HttpApplication)application).Request;
			}

			internal static string GetPhysicalPath(object request)
			{
				return ((HttpRequest)request).PhysicalPath;
			}

			internal static string GetExceptionText(object exception)
			{
				return ((Exception)exception).Message;
			}

			internal static string GetExceptionMessage(object exception)
			{
				return ((Exception)exception).Message;
			}

			internal static GroupCollection GetMatchGroupsAlt(object match)
			{
				return ((Match)match).Groups;
			}

			internal static Group GetGroupFirst(object groups, int index)
			{
				return ((GroupCollection)groups)[index];
			}

			internal static string GetCaptureFirst(object capture)
			{
				return ((System.Text.RegularExpressions.Capture)capture).Value;
			}

			internal static GroupCollection GetMatchGroupsB(object match)
			{
				return ((Match)match).Groups;
			}

			internal static Group GetGroupSecond(object groups, int index)
			{
				return ((GroupCollection)groups)[index];
			}

			internal static bool IsGroupMatched(object group)
			{
				return ((Group)group).Success;
			}

			internal static GroupCollection GetMatchGroupsC(object match)
			{
				return ((Match)match).Groups;
			}

			internal static Group GetGroupThird(object groups, int index)
			{
				return ((GroupCollection)groups)[index];
			}

			internal static string GetCaptureThird(object capture)
			{
				return ((System.Text.RegularExpressions.Capture)capture).Value;
			}

			internal static GroupCollection GetMatchGroupsD(object match)
			{
				return ((Match)match).Groups;
			}

			internal static Group GetGroupFourth(object groups, int index)
			{
				return ((GroupCollection)groups)[index];
			}

			internal static bool IsGroupSucceeded(object group)
			{
				return ((Group)group).Success;
			}

			internal static string FormatMany(string format, object[] arguments)
			{
				// The array is passed as the params argument list, so element 0 fills {0}, element
				// 1 fills {1}, and so on.
				return string.Format(format, arguments);
			}

			internal static char CharAtZero(object value, int index)
			{
				return ((string)value)[index];
			}

			internal static char CharAtOne(object value, int index)
			{
				return ((string)value)[index];
			}

			internal static char CharAtTwo(object value, int index)
			{
				return ((string)value)[index];
			}

			/// <summary>
			/// HttpUtility.UrlEncode turns spaces into "+" rather than "%20".
			/// </summary>
			internal static string UrlEncodeText(string value)
			{
				return HttpUtility.UrlEncode(value);
			}

			/// <summary>
			/// ToUpper and ToLower below follow the current culture. The ...Invariant helpers do
			/// not, so the results can differ, for example for the Turkish dotted i.
			/// </summary>
			internal static string ToUpperText(object value)
			{
				return ((string)value).ToUpper();
			}

			internal static string ReplaceFirstText(object value, string oldValue, string newValue)
			{
				// String.Replace swaps every occurrence, not only the first.
				return ((string)value).Replace(oldValue, newValue);
			}

			internal static string LowerText(object value)
			{
				return ((string)value).ToLower();
			}

			internal static string ReplaceSecondText(object value, string oldValue, string newValue)
			{
				return ((string)value).Replace(oldValue, newValue);
			}
		}
	}
	internal class FreezeRuleAdapter : Core.IResolver
	{
		/// <summary>
		/// The link filter for an HTML page that is not gzip-encoded, within the page size limit.
		/// </summary>
		public Core.ModuleStream Resolve(Core.IRequestContext context, string name)
		{
			// The config is fetched by ModuleKey on every call. The "as" cast yields null for a
			// node of another type, and no filter is returned then.
			FreezeConfig config = ((Ape.Web.RequestContext)context).Primary.GetNode(LinkFreezeModule.ModuleKey) as FreezeConfig;
			// Returns null, meaning no filter, when there is no config, the context is not valid
			// or HasBody is true. Otherwise the handler gets the config's size limit.
			return config == null || !context.IsValid() || context.HasBody() ? null : new FreezeTagHandler(context, config.MaxSize);
		}
	}
	internal class FreezeTagHandler:Http.TextBufferedStream
	{
		/// <summary>
		/// Only forwards the context and size limit to the buffered base stream. The config is
		/// looked up again in Finish rather than stored here.
		/// </summary>
		public FreezeTagHandler(Core.IRequestContext context, long size):base(context, size)
		{
		}

		public override string ModuleName
		{
			get
			{
				return LinkFreezeModule.ConfigPrefix;
			}
		}

		public override int ModuleVersion
		{
			get
			{
				// Priority is a fixed value of 5 for every instance.
				return 5;
			}
		}

		/// <summary>
		/// Each link of the held page that a rule freezes takes its frozen form.
		/// </summary>
		protected override void Finish()
		{
			// Looked up again here rather than kept from Resolve. With no config, or nothing
			// buffered, nothing is rewritten or written.
			FreezeConfig config = ((Ape.Web.RequestContext)context).Primary.GetNode(LinkFreezeModule.ModuleKey) as FreezeConfig;
			if (buffer.Length == 0L || config == null) return;
			// Each link match is handled separately. GetMatchedValue extracts the link text, which
			// the rules then try to freeze.
			string text = ApeModules.RewriteHandler.Links.Replace(ReadText(), match => {
				string value = Http.UrlParser.GetMatchedValue(match), frozen;
				foreach (LinkFreezeRule rule in config.Rules)
				{
					// Rules are tried in list order, and the first non-null result wins. Replace
					// swaps the link text everywhere inside the match, so `href="/p.aspx?id=5"`
					// becomes `href="/p.aspx_id-5"` under "_-.".
					if (rule.LinksEnabled && (frozen = rule.FreezeLink(value)) != null) return match.Value.Replace(value, frozen);
				}
				return match.Value;
			});
			// The whole rewritten page is written back in one call.
			WriteText(text);
		}
	}
	internal class FreezeConfig:ApeModules.LoggerBase, Core.IPolicy
	{
		public string Describe(bool html)
		{
			// The first line reads "LinkFreezeEngine On" or "LinkFreezeEngine Off", followed by
			// one line per rule in list order.
			StringBuilder text = new StringBuilder("LinkFreezeEngine " + (Enabled ? "On" : "Off") + "\n");
			foreach (LinkFreezeRule rule in rules) text.Append(rule.Describe()).Append("\n");
			// The size line appears only when maxSize reports IsSet, so the 2 MiB default alone
			// prints no limit line.
			if (maxSize.IsSet) text.Append("LinkFreezePageSizeLimit " + MaxSize + "\n");
			// HtmlEncode runs before the newline swap, so the inserted "<br/>" tags are not
			// themselves escaped.
			return html ? HttpUtility.HtmlEncode(text.ToString()).Replace("\n", "<br/>") : text.ToString();
		}

		/// <summary>
		/// At the start: a frozen (or, with redirect, dynamic) request is handled by the first rule
		/// that takes it; pages get the link filter.
		/// </summary>
		public Core.Verdict Evaluate(Core.IRequestContext context)
		{
			// A disabled config lets no rule thaw or redirect and goes straight on.
			if (!Enabled) return Core.Verdict.Continue;
			foreach (LinkFreezeRule rule in rules)
			{
				// The loop stops at the first rule whose Thaw returns true, so at most one rule
				// rewrites or redirects a request. Rules with requests disabled are passed over.
				if (rule.RequestsEnabled && rule.Thaw(context)) break;
			}
			if (rules.Exists(rule => rule.LinksEnabled)) ((Ape.Web.RequestContext)context).Session.Exists(LinkFreezeModule.ConfigPrefix);
			// Continue is returned on every path. Whatever a rule does happens inside Thaw.
			return Core.Verdict.Continue;
		}
		private readonly Http.BoolBox enabled = new Http.BoolBox(true);
		/// <summary>
		/// List order is precedence, both here in Evaluate and for links in
		/// FreezeTagHandler.Finish. The field is not readonly because Attach may swap in another
		/// config's list.
		/// </summary>
		private List < LinkFreezeRule > rules = new List < LinkFreezeRule >();
		/// <summary>
		/// 2097152 is 2 * 1024 * 1024, so the default limit is 2 MiB.
		/// </summary>
		private readonly Http.LongBox maxSize = new Http.LongBox(2097152L);
		public bool Enabled
		{
			get
			{
				return ((bool)enabled);
			}
			set
			{
				enabled.Value = value;
			}
		}

		/// <summary>
		/// Hands out the live list, so callers that add or remove rules change this config
		/// directly.
		/// </summary>
		public List < LinkFreezeRule > Rules
		{
			get
			{
				return rules;
			}
		}

		public long MaxSize
		{
			get
			{
				return ((long)maxSize);
			}
			set
			{
				maxSize.Value = value;
			}
		}

		/// <summary>
		/// The source must be a FreezeConfig, or the cast throws InvalidCastException. The rule
		/// list is shared by reference, so later changes to either config's Rules are seen by both.
		/// </summary>
		public void Attach(Core.IPolicy source)
		{
			FreezeConfig other = (FreezeConfig)source;
			enabled.CopyFrom(other.enabled);
			maxSize.CopyFrom(other.maxSize);
			// A context without rules keeps those it has (a size limit alone kept no rule).
			if (other.rules.Count > 0) rules = other.rules;
		}

		internal class Helpers
		{
			internal static string GetFailureMessage(object exception)
			{
				return ((Exception)exception).Message;
			}

			internal static StringBuilder AppendFormatted(object builder, string format, object argument)
			{
				// AppendFormat with one argument fills {0} in the format and returns the same
				// builder, so calls can be chained.
				return ((StringBuilder)builder).AppendFormat(format, argument);
			}

			internal static StringBuilder AppendFormattedAlt(object builder, string format, object argument)
			{
				return ((StringBuilder)builder).AppendFormat(format, argument);
			}

			internal static StringBuilder AppendFormattedB(object builder, string format, object argument)
			{
				return ((StringBuilder)builder).AppendFormat(format, argument);
			}

			internal static string ToStringValue(object value)
			{
				return value.ToString();
			}
		}
	}
	internal class FreezeException:
		App.Errors.ParseException
	{
		/// <summary>
		/// Passes only the message to the ParseException base.
		/// </summary>
		public FreezeException(string message)
			:
			base(message)
		{
		}
	}
	internal enum FreezeStage
	{
		Initial = 0,
		Parsed = 1,
		Matched = 2,
		Replaced = 3,
		Saved = 4,
		Finished = 5,
	}

	internal enum JobState
	{
		/// <summary>
		/// The default value of a JobState field is Idle, since it is 0.
		/// </summary>
		Idle = 0,
		Scanning = 1,
		Queued = 2,
		Fetching = 3,
		Checking = 4,
		Rewriting = 5,
		Writing = 6,
		Committed = 7,
		Skipped = 8,
		Failed = 9,
		Retrying = 10,
		Cancelled = 11,
		Completed = 12,
	}

	internal enum Severity
	{
		/// <summary>
		/// The default value of a Severity field is None, since it is 0.
		/// </summary>
		None = 0,
		Warning = 1,
		Error = 2,
		Fatal = 3,
	}

	internal static class FilterOperators
	{
		/// <summary>
		/// Some operators are prefixes of others: "&lt;" of "&lt;=", "&gt;" of "&gt;=", "." of ".-"
		/// and "-" of "-.". Text matched against them has to try the longer form first to tell them
		/// apart.
		/// </summary>
		public const string And = "and";
		public const string Or = "or";
		public const string Equal = "=";
		public const string NotEqual = "!=";
		public const string LessThan = "<";
		public const string LessThanOrEqual = "<=";
		public const string GreaterThan = ">";
		public const string GreaterThanOrEqual = ">=";
		public const string Like = "~";
		public const string NotLike = "!~";
		public const string DotMinus = ".-";
		public const string MinusDot = "-.";
		public const string Dot = ".";
		public const string Minus = "-";
	}

	internal interface IFreezeFilter
	{
		/// <summary>
		/// handled is passed by ref, so an implementation can set the caller's variable as well as
		/// return a result.
		/// </summary>
		bool TryApply(Core.IRequestContext context, ref bool handled);
		bool IsActive();
		string GetDescription();
	}

	internal enum Urgency
	{
		Low = 0,
		Normal = 1,
		High = 2,
		Critical = 3,
		/// <summary>
		/// URI has no explicit value, so it takes 4, one more than Critical.
		/// </summary>
		URI,
	}

	internal interface IFreezeHandler
	{
		void Prepare(Core.IRequestContext context);
		bool Handle(Core.IRequestContext context, int status, string source, string target, long length);
		void Protect(Core.IRequestContext context);
	}

	internal interface IFreezeRegistrar
	{
		void Register(Core.IRequestContext context, ClientRecord record);
	}

	internal interface IPageOptions
	{
		bool IsEnabled { get; set; }
		string Title { get; set; }
		string Summary { get; set; }
	}

	internal enum ResponseCode
	{
		Ok = 0,
		Created = 1,
		Accepted = 2,
		/// <summary>
		/// The first three members are small ordinals, and the last two equal their HTTP status
		/// numbers. Do not assume the values are all HTTP codes.
		/// </summary>
		Forbidden = 403,
		Gone = 410,
	}

	internal enum MatchMode
	{
		Exact = 0,
		PrefixMatch = 1,
		RegexMatch = 2,
	}

	internal enum RefreshMode
	{
		Always = 0,
		OnlyIfChanged = 1,
		Never = 2,
		/// <summary>
		/// On and Off take the implicit values 3 and 4, following Never = 2.
		/// </summary>
		On,
		Off,
	}

	internal interface IRuleSettings
	{
		double Delta { get; set; }
		MatchMode Kind { get; set; }
		Regex Pattern2 { get; set; }
	}

	internal enum PositionKind
	{
		First = 0,
		Second = 1,
		Third = 2,
	}

	internal enum Anchor
	{
		Start = 0,
		Middle = 1,
		End = 2,
	}

	/// <summary>
	/// The values are bit flags and can be combined. Moved | Redirected equals 3.
	/// </summary>
	[Flags()]
	internal enum FreezeFlags
	{
		None = 0,
		Moved = 1,
		Redirected = 2,
		/// <summary>
		/// -1 has every bit set, so (NotSet &amp; Moved) equals Moved and NotSet.HasFlag(Moved) is
		/// true.
		/// </summary>
		NotSet = -1,
		/// <summary>
		/// 6 is Redirected (2) plus bit 4, which has no member of its own. Moderate &amp; Moved is
		/// 0.
		/// </summary>
		Moderate = 6,
	}

	internal enum ErrorKind
	{
		Unknown = 0,
		Syntax = 1,
		Network = 2,
		Permission = 3,
		Timeout = 4,
		Internal = 5,
		/// <summary>
		/// The members without values continue from Internal = 5: RequestHeader is 6, Uri 7, File
		/// 8, Mime 9 and ResponseHeader 10.
		/// </summary>
		RequestHeader,
		Uri,
		File,
		Mime,
		ResponseHeader,
	}

	internal struct ErrorInfo
	{
		/// <summary>
		/// A default ErrorInfo has Kind Unknown (0) and Detail null.
		/// </summary>
		public ErrorKind Kind;
		public string Detail;
	}

	internal struct WideHash
	{
		/// <summary>
		/// Two 64-bit fields, 128 bits in all. The default struct Equals compares both fields.
		/// </summary>
		public ulong High;
		public ulong Low;
	}
}
