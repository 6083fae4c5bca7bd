/*
 * Holds one rewrite condition: a test string with variable references, a pattern with an optional
 * operator prefix, and bracketed flags. Compile must run before IsCond, because it parses the
 * flags and picks the match function from the pattern's first character, stripping '=', '<' or '>'
 * from the stored pattern. IsCond then expands the test string against the rule's and condition's
 * capture groups and the maps, and applies the match function. It inverts the result for a '!'
 * pattern and logs the outcome. IsOrNext tells the caller whether to combine this result with the
 * next condition by OR instead of AND.
 */
using System;

using System.Collections.Generic;





using Talvotra.Ape.Common;
using IRequestContext = Core.IRequestContext;
using RewriteMap = ApeModules.RewriteMap;



namespace Talvotra.Ape.Mod
{
    internal sealed class RewriteCond
    {
        private readonly string _testString;

        /// <summary>
        /// This is not readonly because both the constructor and Compile strip prefixes from it.
        /// </summary>
        private string _condPattern;

        private readonly string _options;
        private readonly bool _isNonMatchingPattern;

        // Flags for options.
        private bool _isIgnoreCase;       // Ignore case?
        private bool _isORnext;               // Or to next condtion, if false means and.

        private bool _isNormalize;

        private ICondFunctcion _pfCondFunction;

        /// <summary>
        /// A leading '!' on the pattern is removed and kept as the inverted-match flag; options are
        /// stored lowercase without brackets, as RewriteRule does.
        /// </summary>
        public RewriteCond(string testString, string condPattern, string options)
        {
            _testString = testString;
            _condPattern = condPattern;
            _options = Util.RemoveBrackets(options).ToLowerInvariant();
            if (_condPattern.Length > 0 && '!' == _condPattern[0])
            {
                _isNonMatchingPattern = true;
                _condPattern = _condPattern.Substring(1);
            }
        }

        // Compile condition pattern and options.
        public bool Compile()
        {
            // Check condition options.
            string[] options = _options.Split(new char[] { ',' });
            // Flags are compared after trimming, and unknown ones are ignored, so an empty option
            // string sets nothing.
            foreach (string option in options)
            {
                string op = option.Trim();
                if ("nc" == op || "nocase" == op)
                {
                    _isIgnoreCase = true;
                }
                else if ("or" == op || "ornext" == op)
                {
                    _isORnext = true;
                }
                else if ("o" == op)
                {
                    _isNormalize = true;
                }
            }

            // Optimize dispatch.
            if (_condPattern.Length > 0)
            {
                switch (_condPattern[0])
                {
                    case '=':
                        // The operator cases read _isIgnoreCase, so the flags loop above has to
                        // finish before this switch runs.
                        _pfCondFunction = _isIgnoreCase ? Cond.COND_EQUAL_NO_CASE : Cond.COND_EQUAL_WITH_CASE;
                        _condPattern = _condPattern.Substring(1);
                        break;
                    case '<':
                        _pfCondFunction = _isIgnoreCase ? Cond.COND_LESS_NO_CASE : Cond.COND_LESS_WITH_CASE;
                        _condPattern = _condPattern.Substring(1);
                        break;
                    case '>':
                        _pfCondFunction = _isIgnoreCase ? Cond.COND_GREATER_NO_CASE : Cond.COND_GREATER_WITH_CASE;
                        _condPattern = _condPattern.Substring(1);
                        break;
                    // For "-d", "-f" and "-s" the pattern keeps its text; "-s" is "-f" with a size
                    // above zero, and any other letter never matches.
                    case '-':
                        if (_condPattern.Length > 1)
                        {
                            switch (_condPattern[1])
                            {
                                case 'd':
                                    _pfCondFunction = Cond.COND_DIRECTORY;
                                    break;
                                case 'f':
                                    _pfCondFunction = Cond.COND_FILE;
                                    break;
                                case 's':
                                    _pfCondFunction = new CondFile(true);
                                    break;
                                default:
                                    _pfCondFunction = Cond.COND_FALSE;
                                    break;
                            }
                        }
                        break;
                    default:
                        _pfCondFunction = _isIgnoreCase ? Cond.COND_REGEX_NO_CASE : Cond.COND_REGEX_WITH_CASE;
                        // Regex patterns keep their text, except that an escaped underscore (a
                        // backslash followed by an underscore) becomes a plain underscore.
                        _condPattern = _condPattern.Replace("\\_", "_");
                        break;
                }
            }
            return true;
        }

        public bool IsOrNext()
        {
            return _isORnext;
        }

        // Run a condition.
        public bool IsCond(IRequestContext requestContext, bool affectCache, TalvotraGroupCollection grRule, TalvotraGroupCollection grCond, List<RewriteMap> maps)
        {
            // Variables are expanded on every call, and affectCache is passed through to the
            // substitution.
            string testStr = RewriteHelper.SubstituteVariables(requestContext, affectCache, _testString, grRule, grCond, maps);
            // With the "o" flag, the expanded text is used as a header name and that header's
            // value becomes the input.
            if (_isNormalize)
            {
                testStr = requestContext.GetHeader(testStr);
            }
            // XOR applies the inversion. With a '!' pattern, a match (true) gives false and a
            // non-match gives true. Without '!', the match result passes through unchanged.
            bool ret = _isNonMatchingPattern ^ _pfCondFunction.IsMatch(testStr, _condPattern, grCond);

            // Log the condition for debugging.
            RewriteHelper.WriteLog(requestContext, 4, "RewriteCond: input='{0}' pattern='{1}' => {2}", testStr, _isNonMatchingPattern ? "!" + _condPattern : _condPattern, ret ? "matched" : "not-matched");
            return ret;
        }

        /// <summary>
        /// Uses the stored pattern, so the '!' never appears, and after Compile any '=', '&lt;' or
        /// '&gt;' prefix is gone as well. Flags are shown in uppercase inside brackets.
        /// </summary>
        public string ToHtml()
        {
            return string.Format("<code>RewriteCond {0} {1}{2}</code>",
                                 _testString,
                                 _condPattern,
                                 !string.IsNullOrEmpty(_options) ? " [" + _options.ToUpperInvariant() + "]" : "");
        }

        /// <summary>
        /// Rebuilds the '!' from the stored flag, and rebuilds the '=', '&lt;' or '&gt;' prefix
        /// from whether the match function is a CondEqual, CondLess or CondGreater. For example, a
        /// compiled "!=abc" with flags "nc" prints "RewriteCond X !=abc [NC]", where X is the test
        /// string. Without flags, the output ends in a trailing space.
        /// </summary>
        public string GetTextView()
        {
            bool hasOption = !string.IsNullOrEmpty(_options);
            string op = _pfCondFunction is CondEqual ? "=" : _pfCondFunction is CondLess ? "<" : _pfCondFunction is CondGreater ? ">" : "";
            return string.Format("RewriteCond {0} {1}{2} {3}{4}{5}", _testString,
                                                           (_isNonMatchingPattern ? "!" : "") + op, _condPattern,
                                                           hasOption ? "[" : "", (_options ?? "").ToUpper(), hasOption ? "]" : "");
        }
    }
}
