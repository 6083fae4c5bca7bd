/*
 * Holds one parsed rewrite rule (a regex pattern, a substitution and a comma-separated flag
 * string) and applies it to a request URL. The constructor stores the lowercased flags, Compile
 * parses them into private fields, and ApplyRule then strips the per-directory base, matches the
 * pattern, checks the attached RewriteCond conditions, builds the new URL and passes it to
 * ProcessFlags, which chooses the outcome code. The boolean and code properties write back into
 * the flag string through updateOptions, so Options and the text views show flags however they
 * were set. asString and GetTextView print the rule and its conditions as HTML or plain text.
 */
using Talvotra.Ape.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using IRequestContext = Core.IRequestContext;
using RewriteMap = ApeModules.RewriteMap;

namespace Talvotra.Ape.Mod
{
    [Serializable]
    internal class RewriteRule : IRewriteRule
    {
        #region fields
        /// <summary>
        /// Lowercased comma-separated flag text; Compile reads it and the property setters rewrite
        /// it through updateOptions.
        /// </summary>
        protected string _options;
        /// <summary>
        /// Set when the pattern was written with a leading '!', so IsMatch inverts the regex
        /// result.
        /// </summary>
        protected bool _isNonMatchingPattern;
        /// <summary>
        /// Null until the first condition is added; HasConds tests exactly that.
        /// </summary>
        protected List<RewriteCond> _conditions2;

        #region from flags
        private bool _isLast;
        private bool _isChain;
        private bool _isQsappend;
        private bool _isNoescape;
        private bool _isUnmangleLog;
        private bool _isCaseLower;
        private bool _isCaseUpper;
        /// <summary>
        /// Count taken from the skip flag; it is only stored here and returned by GetSkipRules.
        /// </summary>
        private int _skipRules;
        private string _cookieName;
        private string _cookieVal;
        private string _cookieDomain;
        /// <summary>
        /// Already converted from the minutes given in the cookie flag; zero leaves the cookie
        /// without an Expires value.
        /// </summary>
        private long _cookieLifetimeSeconds;
        private string _cookiePath;
        /// <summary>
        /// Variable name to raw value, filled from env flags; a repeated name keeps the last value.
        /// Values are substituted per request in ProcessFlags.
        /// </summary>
        private Dictionary<string, string> _envs;
        private bool _isNotForSubrequests;

        // init values
        private bool _isNormalize = true;
        #endregion

        #endregion

        #region property fields
        private bool _IsForbidden;
        private bool _IsGone;
        private bool _IsNeedProxy;
        private bool _IsNocase;
        private bool _IsNext;
        private bool _IsNextInSameRule;
        /// <summary>
        /// Zero means no redirect; a nonzero value makes ProcessFlags return it as the response
        /// code and turns off the cache handling gated by isNeedAffectCache.
        /// </summary>
        private int _RedirectCode;
        private int _StatusCode;
        #endregion

        public RewriteRule()
        {
        }

        public RewriteRule(string pattern, string substitution, string options)
        {
            Pattern = pattern;
            Substitution = substitution;
            // The flag text is lowercased here so the comparisons in CompliteFlags only need
            // lowercase names.
            _options = Util.RemoveBrackets(options).ToLowerInvariant();

            // A leading '!' is taken off the pattern and kept as a flag: "!^/old" becomes "^/old"
            // with _isNonMatchingPattern true, and GetTextView puts the '!' back.
            if (Pattern.Length > 0 && '!' == Pattern[0])
            {
                _isNonMatchingPattern = true;
                Pattern = Pattern.Substring(1);
            }
        }

        #region public properties
        public string Pattern
        {
            get;
            set;
        }

        public string Substitution
        {
            get;
            set;
        }

        private enum OptionAction { SET, UNSET };

        public string Options
        {
            get
            {
                return _options;
            }
        }

        /// <summary>
        /// Each of these setters also edits the flag string, so a flag set in code appears in
        /// Options and the text views; adding uses the case given here, while removal matches any
        /// case.
        /// </summary>
        public bool IsForbidden
        {
            get { return _IsForbidden; }
            set
            {
                _IsForbidden = value;
                updateOptions("F", value);
            }
        }

        public bool IsGone
        {

            get { return _IsGone; }
            set
            {
                _IsGone = value;
                updateOptions("G", value);
            }
        }
        public bool IsNeedProxy
        {
            get { return _IsNeedProxy; }
            set
            {
                _IsNeedProxy = value;
                updateOptions("P", value);
            }
        }
        public bool IsNocase
        {
            get { return _IsNocase; }
            set
            {
                _IsNocase = value;
                updateOptions("nc", value);
            }
        }
        public bool IsNext
        {
            get { return _IsNext; }
            set
            {
                _IsNext = value;
                updateOptions("n", value);
            }
        }
        public bool IsNextInSameRule
        {
            get { return _IsNextInSameRule; }
            set
            {
                _IsNextInSameRule = value;
                updateOptions("lp", value);
            }
        }

        /// <summary>
        /// Zero removes any "R" or "R=..." entry from the flag string; a nonzero value adds "R="
        /// plus the number, so 301 adds "R=301".
        /// </summary>
        public int RedirectCode
        {
            get { return _RedirectCode; }
            set
            {
                _RedirectCode = value;
                updateOptions("R", value == 0 ? OptionAction.UNSET : OptionAction.SET, value);
            }
        }

        public int StatusCode
        {
            get { return _StatusCode; }
            set
            {
                _StatusCode = value;
                updateOptions("SC", value == 0 ? OptionAction.UNSET : OptionAction.SET, value);
            }
        }

        /// <summary>
        /// True once a list exists, even an empty one, as after AddRewriteConds with a rule that
        /// has no conditions.
        /// </summary>
        public bool HasConds()
        {
            return (_conditions2 != null);
        }
        public bool IsChain
        {
            get
            {
                return _isChain;
            }
        }

        #endregion

        public void AddRewriteCond(RewriteCond cond)
        {
            if (!HasConds())
                _conditions2 = new List<RewriteCond>();

            _conditions2.Add(cond);
        }

        /// <summary>
        /// Appends the other rule's condition objects after any this rule already holds; AddRange
        /// copies the references, so both rules share the same condition objects.
        /// </summary>
        public void AddRewriteConds(RewriteRule rhs)
        {
            if (!HasConds())
                _conditions2 = new List<RewriteCond>();

            if (rhs.HasConds())
                _conditions2.AddRange(rhs._conditions2);
        }

        public int GetSkipRules()
        {
            return _skipRules;
        }

        /// <summary>
        /// Reports only the L flag (also set by a status-code flag), unlike IsLast, which also
        /// counts F, G and P.
        /// </summary>
        public bool getIsLast()
        {
            return _isLast;
        }

        public void setIsLast(bool value)
        {
            this._isLast = value;
            updateOptions("l", value);

        }

        /// <returns>true if any flags [L], [F], [G] or [P] is set</returns>
        public bool IsLast()
        {
            return _isLast || IsForbidden || IsGone || IsNeedProxy;
        }

        /// <summary>
        /// Conditions come first, each through its ToHtml output even for TEXT; HTML adds a line
        /// break after each and wraps the rule in code tags. The pattern is printed without its '!'
        /// and the flags are uppercased in brackets.
        /// </summary>
        public string asString(Format format)
        {
            StringBuilder str = new StringBuilder();

            if (HasConds())
            {
                foreach (RewriteCond cond in _conditions2)
                {
                    str.Append(cond.ToHtml());
                    if (format == Format.HTML)
                    {
                        str.Append("<br/>");
                    }
                }
            }
            if (format == Format.HTML)
            {
                str.Append("<code>");
            }

            str.AppendFormat("RewriteRule {0} {1} {2}",
                Pattern,
                Substitution,
                (!string.IsNullOrEmpty(_options) ? " [" + _options.ToUpperInvariant() + "]" : ""));

            if (format == Format.HTML)
            {
                str.Append("</code>");
            }
            return str.ToString();
        }

        public enum Format
        {
            TEXT, HTML
        };

        /// <summary>
        /// ToString uses the HTML form, so its text carries the br and code markup.
        /// </summary>
        public override string ToString()
        {
            return asString(Format.HTML);
        }

        /// <summary>
        /// Compile must run before ApplyRule; until then the flag fields keep their defaults and no
        /// flag in the option text takes effect.
        /// </summary>
        public virtual bool Compile()
        {
            return CompliteFlags();
        }

        /// <summary>
        /// Returns 0 when the rule does not apply (no match, failed conditions, or the NS flag
        /// inside a subrequest); otherwise it returns the code chosen by ProcessFlags. The caller's
        /// resultUrl is read as the input URL and is overwritten only when the rule applies.
        /// </summary>
        public virtual int ApplyRule(IRequestContext requestContext, string rewriteBase, List<RewriteMap> maps, ref string resultUrl)
        {
            // Matching runs on the URL with the per-directory base removed; AppendRewriteBase adds
            // the base back after substitution.
            string urlForReplace = CutRewriteBase(requestContext, rewriteBase, resultUrl);

            // With NS, the rule is passed over in any subrequest and returns 0, as if it had not
            // matched.
            if (_isNotForSubrequests && Util.SubrequestLevel(requestContext) > 0)
            {
                RewriteHelper.WriteLog(requestContext, 3, "rule skip {0} due to NS flag", urlForReplace);
                return 0;
            }

            if (_isNormalize)
                urlForReplace = requestContext.GetHeader(urlForReplace);

            RewriteHelper.WriteLog(requestContext, 3, "applying pattern {0} to uri {1}", Pattern, urlForReplace);

            TalvotraGroupCollection grRule = new TalvotraGroupCollection();
            TalvotraGroupCollection grCond = new TalvotraGroupCollection();

            // For a '!' pattern IsMatch succeeds when the regex fails, and grRule then stays
            // empty, so the substitution has no rule captures to refer to.
            if (IsMatch(urlForReplace, grRule))
            {
                // Commit is called only when the rule neither redirects nor proxies, the same test
                // that is passed to substitutions and conditions.
                if (isNeedAffectCache())
                    requestContext.Commit();

                if (IsCond(requestContext, grRule, grCond, maps))
                {
                    // A substitution of "-" keeps the matched URL, so flags such as cookies, env
                    // or F can act without changing the path.
                    if ("-" != Substitution)
                        resultUrl = RewriteHelper.SubstituteVariables(requestContext, isNeedAffectCache(), Substitution, grRule, grCond, maps);
                    else
                        resultUrl = urlForReplace;

                    // Proxy targets are left as substituted; other results get the per-directory
                    // base back when they are relative.
                    if (!IsNeedProxy)
                        resultUrl = AppendRewriteBase(requestContext, rewriteBase, resultUrl);

                    int result = ProcessFlags(requestContext, ref resultUrl, grRule, grCond, maps);

                    return result;
                }
            }
            return 0;
        }

        /// <summary>
        /// True for rules that neither redirect nor proxy; the value is passed to every
        /// substitution and condition check and also gates the Commit call and the Vary header set
        /// in DoRewrite.
        /// </summary>
        internal bool isNeedAffectCache()
        {
            return RedirectCode == 0 && !IsNeedProxy;
        }

        /// <summary>
        /// Writes each unsafe character as '%' plus two uppercase hex digits for each of its UTF-8
        /// bytes. For example, ' ' becomes "%20", '\t' becomes "%09" and 'Ä' becomes "%C3%84".
        /// </summary>
        private static String EscapeUrl(String resultUrl)
        {
            StringBuilder sb = new StringBuilder(resultUrl.Length);
            Encoder utf8 = Encoding.UTF8.GetEncoder();
            byte[] bytes = new byte[4];
            foreach (char ch in resultUrl)
            {
                if (IsUnsafeUrlChar(ch))
                {
                    // Half a surrogate pair gives no bytes yet; the second half gives the pair's four.
                    int count = utf8.GetBytes(new[] { ch }, 0, 1, bytes, 0, false);
                    for (int i = 0; i < count; i++)
                    {
                        sb.Append('%');
                        sb.Append(bytes[i].ToString("X2"));
                    }
                }
                else
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }

        private static bool IsUnsafeUrlChar(char ch)
        {
            // '%' is in the list, so an existing escape is escaped again: "%20" becomes "%2520".
            switch (ch)
            {
                case ' ':
                case '"':
                case '#':
                case '$':
                case '%':
                case ';':
                case '<':
                case '>':
                case '@':
                case '[':
                case '\\':
                case ']':
                case '^':
                case '`':
                case '{':
                case '|':
                case '}':
                    return true;
                default:
                    // Control characters and every character from 127 up count as unsafe.
                    return ch < '!' || ch > '~';
            }
        }

        /// <summary>
        /// Predicate used with List.FindIndex in IsCond to find the first condition that lacks the
        /// OR flag.
        /// </summary>
        private static bool NotOrNext(RewriteCond rhs)
        {
            return !rhs.IsOrNext();
        }

        /// <summary>
        /// Merges the request's query string into url. With QSA, "/a?x=1" plus a request query
        /// "y=2" gives "/a?x=1&amp;y=2", and "/a" gives "/a?y=2". Without QSA, a url with no '?'
        /// receives the request query, a url with its own query keeps only that query, and a bare
        /// trailing '?' is dropped, so "/b?" becomes "/b".
        /// </summary>
        private string AppendQS(IRequestContext requestContext, string url)
        {
            string result = url;
            bool foundQS = url.IndexOf('?') != -1;

            string qs = mod_rewrite.extractQuery(requestContext);
            // The extracted text loses its first character only when it is longer than one
            // character, so "?y=2" would become "y=2".
            if (qs.Length > 1)
                qs = qs.Substring(1);

            if (_isQsappend)
            {
                if (!string.IsNullOrEmpty(qs))
                {
                    if (foundQS)
                    {
                        // A url already ending in '?' needs no separator, so "/a?" becomes
                        // "/a?y=2" with no '&'.
                        if (!url.EndsWith("?"))
                            result += "&";
                    }
                    else
                        result += "?";
                    result += qs;
                }
            }
            else
            {
                if (!foundQS && !string.IsNullOrEmpty(qs))
                {
                    result += "?";
                    result += qs;
                }
                if (result.EndsWith("?"))
                    result = result.Substring(0, result.Length - 1);
            }
            return result;
        }

        /// <summary>
        /// Rebuilds _options with one flag added or removed. The HashSet collapses duplicate
        /// entries, and the joined order follows the set's enumeration rather than the original
        /// text.
        /// </summary>
        private void updateOptions(string flag, bool doSet)
        {

            string[] options = _options.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            HashSet<string> opts = new HashSet<string>(options);

            if (doSet)
            {
                opts.Add(flag);
            }
            else
            {
                opts.RemoveWhere(o => string.Equals(o, flag, StringComparison.OrdinalIgnoreCase));
            }
            _options = Util.Join(",", opts);
        }
        /// <summary>
        /// Same as above for valued flags such as "R=301" or "SC=404"; UNSET removes both the bare
        /// name and any "name=value" entry, ignoring case.
        /// </summary>
        private void updateOptions(string flag, OptionAction action, int value)
        {

            string[] options = _options.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            HashSet<string> opts = new HashSet<string>(options);

            switch (action)
            {
                case OptionAction.SET:
                    opts.Add(flag + "=" + value.ToString());
                    break;
                case OptionAction.UNSET:
                    opts.RemoveWhere(o => string.Equals(o, flag, StringComparison.OrdinalIgnoreCase)
                        || o.StartsWith(flag + "=", StringComparison.OrdinalIgnoreCase));
                    break;
                default:
                    throw new Exception("Unknown action " + action.ToString());
            }
            _options = Util.Join(",", opts);
        }

        /// <summary>
        /// Parses each comma-separated flag into the fields; unknown flags are ignored, and the
        /// method returns true whenever it completes. Flags handled through property setters (R,
        /// SC, F, G, P, N, NC, LP) also edit _options while this loop runs, which does not disturb
        /// the loop because it walks the array split beforehand.
        /// </summary>
        protected virtual bool CompliteFlags()
        {
            string allFlags = _options;

            foreach (string flag in allFlags.Split(','))
            {
                string f = flag.Trim();/*remove spaces*/
                int iii;

                // A redirect flag without a number defaults to 302. The number is read through
                // Convert.ToInt16, which throws OverflowException above 32767.
                if (Http.DirectivePatterns.RedirectFlag.IsMatch(f))
                {
                    if (Http.DirectivePatterns.RedirectFlag.Match(f).Groups[1].Success)
                        RedirectCode = Convert.ToInt16(Http.DirectivePatterns.RedirectFlag.Match(f).Groups[1].Value);
                    else
                        RedirectCode = 302;
                }
                else if (Http.DirectivePatterns.StatusCodeFlag.IsMatch(f)
                    && int.TryParse(Http.DirectivePatterns.StatusCodeFlag.Match(f).Groups[1].Value, out iii))
                {
                    // A status-code flag also ends processing the way L does, so IsLast and
                    // getIsLast report it.
                    StatusCode = iii;
                    _isLast = true;
                }
                else
                {

                    if ("f" == f || "forbidden" == f)
                        IsForbidden = true;
                    else if ("g" == f || "gone" == f)
                        IsGone = true;
                    else if ("p" == f || "proxy" == f)
                        IsNeedProxy = true;
                    else if ("l" == f || "last" == f)
                        _isLast = true;
                    else if ("n" == f || "next" == f)
                        IsNext = true;
                    else if ("c" == f || "chain" == f)
                        _isChain = true;
                    else if ("ns" == f || "nosubreq" == f)
                        _isNotForSubrequests = true;
                    else if ("nc" == f || "nocase" == f)
                        IsNocase = true;
                    else if ("qsa" == f || "qsappend" == f)
                        _isQsappend = true;
                    else if ("ne" == f || "noescape" == f)
                        _isNoescape = true;
                    else if (Http.DirectivePatterns.EnvFlag.IsMatch(f))
                    {
                        if (_envs == null)
                            _envs = new Dictionary<string, string>();
                        // Group 1 is the variable name and group 2 its raw value; the value is
                        // substituted only later, in ProcessFlags.
                        System.Text.RegularExpressions.GroupCollection groups = Http.DirectivePatterns.EnvFlag.Match(f).Groups;
                        _envs[groups[1].Value] = groups[2].Value;
                    }
                    else if (Http.DirectivePatterns.SkipFlag.IsMatch(f))
                    {
                        // Convert.ToInt16 limits the skip count to 32767 and throws above that.
                        this._skipRules = Convert.ToInt16(Http.DirectivePatterns.SkipFlag.Match(f).Groups[1].Value);
                    }
                    else if (Http.DirectivePatterns.CookieFlag.IsMatch(f))
                    {
                        System.Text.RegularExpressions.GroupCollection groups = Http.DirectivePatterns.CookieFlag.Match(f).Groups;
                        _cookieName = groups[1].Value;
                        _cookieVal = groups[2].Value;
                        if (groups[3].Success)
                            _cookieDomain = groups[3].Value; //cookie domain
                        // The lifetime group is given in minutes and stored in seconds, so 10
                        // becomes 600.
                        if (groups[4].Success)
                            _cookieLifetimeSeconds = Convert.ToInt64(groups[4].Value) * 60; /*cookie lifetime, minutes*/
                        if (groups[5].Success)
                            _cookiePath = groups[5].Value; //cookie path
                    }
                    else if ("lp" == f || "loop" == f)
                        IsNextInSameRule = true;
                    else if ("u" == f)
                        _isUnmangleLog = true;
                    else if ("o" == f)
                        _isNormalize = false;
                    else if ("cl" == f)
                        _isCaseLower = true;
                    else if ("cu" == f)
                        _isCaseUpper = true;

                }
            }
            return true;
        }
        /// <summary>
        /// Conditions are checked in order and all must hold, except that a run of conditions with
        /// the OR flag plus the first condition after it form one group that needs only one true
        /// member. For A[OR], B[OR], C: if A holds, the search from A finds C at index 2, the
        /// loop's ++i moves past it, and the group passes without checking B or C; if A fails, B is
        /// tried next, and if both fail, C decides as a plain condition.
        /// </summary>
        protected bool IsCond(IRequestContext requestContext, TalvotraGroupCollection grRule, TalvotraGroupCollection grCond, List<RewriteMap> maps)
        {
            if (!HasConds())
                return true;

            /*iterate all conditions*/
            bool applyCondition = true;
            for (int i = 0; i < _conditions2.Count; ++i)
            {
                RewriteCond rewriteCond = _conditions2[i];

                if (rewriteCond.IsOrNext())
                {
                    applyCondition &= rewriteCond.IsCond(requestContext, isNeedAffectCache(), grRule, grCond, maps);
                    if (applyCondition)
                    {
                        try
                        {
                            // Jumps to the group's closing condition so that ++i skips it. If no
                            // condition without OR follows, the request gets status 500 and the
                            // rule does not apply.
                            i = _conditions2.FindIndex(i, new Predicate<RewriteCond>(NotOrNext));
                        }
                        catch (ArgumentNullException)
                        {
                            i = -1;
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            i = -1;
                        }
                        if (-1 == i)
                        {
                            requestContext.Log(ELogLevel.debug, mod_rewrite.IDENTIFIER, "Error RewriteCond expected after [OR] flag");
                            requestContext.SetStatus(500);
                            return false;
                        }
                    }
                    else
                    {
                        // A failed OR member does not fail the rule; the flag is reset so the next
                        // member is judged on its own.
                        applyCondition = true;
                        continue/* skip condition with OR flag*/;
                    }

                }
                else
                {
                    /*detect general flags*/
                    applyCondition &= rewriteCond.IsCond(requestContext, isNeedAffectCache(), grRule, grCond, maps);
                    /*if condition is false -> url doesn't match current rule*/
                    if (!applyCondition)
                        return false;
                }
            }
            return true/*we 'll process the URL*/;
        }

        /// <summary>
        /// Runs the pattern against the URL, ignoring case with NC, and records the match's groups
        /// in grRule for back-references. The XOR inverts the result for a '!' pattern. An invalid
        /// pattern makes Regex throw ArgumentException, which is rethrown with the URL in the
        /// message.
        /// </summary>
        public bool IsMatch(string urlForReplace, TalvotraGroupCollection grRule)
        {
            try
            {
                Match match = Regex.Match(urlForReplace, Pattern, IsNocase ? RegexOptions.IgnoreCase : RegexOptions.None);
                bool result = match.Success;
                if (result)
                    grRule.Add(match);
                return _isNonMatchingPattern ^ result;
            }
            catch (ArgumentException e)
            {
                throw new Exception("urlForReplace='" + urlForReplace + "' throws", e);
            }
        }

        /// <summary>
        /// Side effects run first: the U log header (top-level requests only), the cookie and the
        /// env variables, all substituted per request. They happen even when F or G then returns
        /// 403 or 410. Case conversion and query-string handling follow, then the outcome in fixed
        /// priority: proxy, redirect code, status code, an absolute URL as an implicit 302, and
        /// finally an internal rewrite that returns 1.
        /// </summary>
        protected int ProcessFlags(IRequestContext requestContext, ref string resultUrl, TalvotraGroupCollection grRule,
                TalvotraGroupCollection grCond, List<RewriteMap> maps)
        {
            if (_isUnmangleLog && 0 == Util.SubrequestLevel(requestContext))
            {
                string origUrl = Util.getRequest(requestContext).RawUrl;
                // Stores the raw incoming URL under the log header name before any rewrite takes
                // effect.
                Util.getRequest(requestContext).Headers[mod_rewrite.LOGHEADERNAME] = origUrl;
            }


            if (!string.IsNullOrEmpty(_cookieName))
            {/*set cookie. _cookieName, _cookieVal*/

                string cookieName = RewriteHelper.SubstituteVariables(requestContext, isNeedAffectCache(), _cookieName, grRule, grCond, maps);
                string cookieVal = RewriteHelper.SubstituteVariables(requestContext, isNeedAffectCache(), _cookieVal, grRule, grCond, maps);

                System.Web.HttpCookie newCookie = new System.Web.HttpCookie(cookieName, cookieVal);

                if (!string.IsNullOrEmpty(_cookieDomain))
                    newCookie.Domain = RewriteHelper.SubstituteVariables(requestContext, isNeedAffectCache(), _cookieDomain, grRule, grCond, maps);

                if (!string.IsNullOrEmpty(_cookiePath))
                    newCookie.Path = RewriteHelper.SubstituteVariables(requestContext, isNeedAffectCache(), _cookiePath, grRule, grCond, maps);

                if (0 != _cookieLifetimeSeconds)
                    newCookie.Expires = System.DateTime.Now.AddSeconds(_cookieLifetimeSeconds);

                Util.getResponse(requestContext).Cookies.Set(newCookie);
            }

            if (null != _envs)
            {
                foreach (KeyValuePair<string, string> env in _envs)
                {
                    string name = env.Key;
                    string value = RewriteHelper.SubstituteVariables(requestContext, isNeedAffectCache(), env.Value, grRule, grCond, maps);
                    ((global::Ape.Web.RequestContext)requestContext).Store.TrySet(name, value);
                }
            }

            if (IsForbidden)
            {
                RewriteHelper.WriteLog(requestContext, 2, "forcing responsecode {0} for {1}", 403, resultUrl);
                return 403;
            }

            if (IsGone)
            {
                RewriteHelper.WriteLog(requestContext, 2, "forcing responsecode {0} for {1}", 410, resultUrl);
                return 410;
            }

            /*lower/upper case handle here*/
            if (_isCaseLower)
                resultUrl = resultUrl.ToLowerInvariant();
            else if (_isCaseUpper)
                resultUrl = resultUrl.ToUpperInvariant();


            /*append query string if QSAPPEND option is set*/
            resultUrl = AppendQS(requestContext, resultUrl);


            // Proxy targets are made absolute but skip the escaping that redirects get.
            if (IsNeedProxy)
            {
                resultUrl = Util.FullyQualifyUri(requestContext, resultUrl);
                return DoProxy(requestContext, resultUrl);
            }

            if (0 != RedirectCode)
            {
                // Unless NE is set, unsafe characters are percent-encoded before the URL is made
                // absolute, so "/a b" becomes "/a%20b".
                if (!_isNoescape)
                {
                    RewriteHelper.WriteLog(requestContext, 2, "escaping {0}", resultUrl);
                    resultUrl = EscapeUrl(resultUrl);
                }
                resultUrl = Util.FullyQualifyUri(requestContext, resultUrl);
                RewriteHelper.WriteLog(requestContext, 2, "forcing responsecode {0} for {1}", RedirectCode, resultUrl);
                return RedirectCode;
            }

            if (0 != StatusCode)
            {
                return StatusCode;
            }

            // If the URL is still absolute after ReduceURI, the request is redirected with 302
            // instead of rewritten.
            resultUrl = RewriteHelper.ReduceURI(requestContext, resultUrl);
            if (Util.IsAbsoluteUri(resultUrl))
            {
                RewriteHelper.WriteLog(requestContext, 2, "explicitly forcing redirect with {0}", resultUrl);
                return 302;
            }
            return DoRewrite(requestContext, resultUrl);
        }

        /// <summary>
        /// Overridable proxy step; the default forwards to RewriteHelper with no extra proxy
        /// options.
        /// </summary>
        protected virtual int DoProxy(IRequestContext requestContext, string location)
        {
            /* doproxy */
            return RewriteHelper.DoRewriteProxy(requestContext, EProxyOptions.NONE, location);
        }

        /// <summary>
        /// Rewrites the current request path in place unless the substitution is "-", and returns 1
        /// in either case. When isNeedAffectCache holds, the response cache also varies by the
        /// "Original-Url" header.
        /// </summary>
        protected virtual int DoRewrite(IRequestContext requestContext, string resultUrl)
        {
            if ("-" != Substitution)
            {
                if (isNeedAffectCache())
                    Util.getResponse(requestContext).Cache.VaryByHeaders["Original-Url"] = true;

                System.Web.HttpContext.Current.RewritePath(resultUrl);
                RewriteHelper.WriteLog(requestContext, 1, "Rewrite URL to >> {0} [REWRITE]", resultUrl);

            }
            return 1;
        }

        /// <summary>
        /// Predicate over rules that is true for a rule without the C flag.
        /// </summary>
        internal static bool NotChain(RewriteRule rhs)
        {
            return !rhs.IsChain;
        }

        /// <summary>
        /// The prefix test ignores case: base "/app/" and URL "/APP/page" give "page". A URL
        /// outside the base is matched unchanged.
        /// </summary>
        private static string CutRewriteBase(IRequestContext requestContext, string rewriteBase, string urlForReplace)
        {
            if (!string.IsNullOrEmpty(rewriteBase)
               && urlForReplace.StartsWith(rewriteBase, StringComparison.OrdinalIgnoreCase))
            {
                string result = urlForReplace.Substring(rewriteBase.Length);
                RewriteHelper.WriteLog(requestContext, 5, "strip matching prefix: {0} -> {1}", urlForReplace, result);
                return result;
            }
            return urlForReplace;
        }

        /// <summary>
        /// Adds the base only to relative results: with base "/app/", "page" becomes "/app/page",
        /// while "/x" and anything starting with "http" are left as they are. Because &amp;&amp;
        /// binds tighter than ||, an empty result becomes the base itself.
        /// </summary>
        private static string AppendRewriteBase(IRequestContext requestContext, string rewriteBase, string urlForReplace)
        {
            if (string.IsNullOrEmpty(rewriteBase)
                || !string.IsNullOrEmpty(urlForReplace)
                && (urlForReplace[0] == '/'
                || urlForReplace.StartsWith("http"))
                )
                return urlForReplace;


            string resultUrl = rewriteBase + urlForReplace;
            RewriteHelper.WriteLog(requestContext, 5, "add per-dir prefix: {0} -> {1}", urlForReplace, resultUrl);
            return resultUrl;
        }

        /// <summary>
        /// Plain-text form: conditions one per line ending in CRLF, then the rule with its '!'
        /// restored and its flags uppercased in brackets. A rule with conditions gets an extra
        /// blank line before and after.
        /// </summary>
        public virtual string GetTextView()
        {
            bool isFlagExists = !string.IsNullOrEmpty(_options);
            StringBuilder result = new StringBuilder();
            if (HasConds())
                result.AppendLine();
            result.Append(GetTextViewOfRewriteConds());

            result.AppendFormat("RewriteRule {1}{0} {2} {3}{4}{5}",
                Pattern,
                _isNonMatchingPattern ? "!" : "",
                Substitution,
                isFlagExists ? "[" : "",
                (_options ?? "").ToUpper(),
                isFlagExists ? "]" : "");

            if (HasConds())
                result.AppendLine();

            result.AppendLine();

            return result.ToString();
        }

        protected string GetTextViewOfRewriteConds()
        {
            if (!HasConds())
                return "";
            StringBuilder sb = new StringBuilder();

            foreach (RewriteCond cond in _conditions2)
                sb.AppendFormat("{0}\r\n", cond.GetTextView());
            return sb.ToString();

        }

    }
}
