/*
 * Holds one link-freeze rule built from a target string, an option list and an optional redirect
 * pattern. Compile must be called before use: it parses the options into flags and builds the
 * regular expressions, and ConvertLinks depends on the separator regex it creates. Requests, Links
 * and Sort expose the parsed flags. ParameterName and ParameterValue hold a name/value pair that
 * hasTransformRule checks.
 */
using App.Errors;
using Core;
using Http;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ApeModules
{
    internal partial class FreezeRule
    {
        /// <summary>
        /// Only its first three characters are read. Compile uses indexes 1 and 2, and
        /// ApplyAllParams uses indexes 0 to 2, so it needs at least three characters.
        /// </summary>
        private readonly string _targetUrl;
        private readonly string _options;
        private readonly string _redirect;
        private string _from;
        private string _to;
        private bool _canMoveExt;
        private bool _canAbsLinks;
        private bool _canRedirect;
        private bool _convertToLowerCase;
        private Regex _regex;
        /// <summary>
        /// Built from _redirect in Compile; it stays null when no redirect pattern was given.
        /// </summary>
        private Regex _fileExists;
        /// <summary>
        /// Null until a params= option is parsed; a later params= option replaces the earlier list.
        /// </summary>
        private List<string> _params;
        /// <summary>
        /// These four flags start true and options can only clear them; the flags above start false
        /// and options can only set them.
        /// </summary>
        private bool _doCheckFile = true;
        private bool _doSort = true;
        private bool _doConvertLinks = true;
        private bool _doCheckRequestType = true;

        public FreezeRule(string regex, string options, string redirect)
        {
            this._targetUrl = regex;
            this._options = options;
            this._redirect = redirect;
        }

        public string ParameterName
        {
            get
            {
                return this._from;
            }
            set
            {
                this._from = value;
            }
        }

        public string ParameterValue
        {
            get
            {
                return this._to;
            }
            set
            {
                this._to = value;
            }
        }

        public bool Requests
        {
            get
            {
                return this._doCheckRequestType;
            }
        }

        public bool Links
        {
            get
            {
                return this._doConvertLinks;
            }
        }

        public bool Sort
        {
            get
            {
                return this._doSort;
            }
        }

        /// <summary>
        /// Options are parsed first, so an unknown option throws ParseException before any regex is
        /// built. The second and third target characters go into negated classes: with '-' and '/'
        /// the pattern is ([^-]*)(-)?([^/]*)(/)?. Returns true or throws.
        /// </summary>
        public virtual bool Compile()
        {
            this.ParseOptions();
            try
            {
                this._regex = new Regex(string.Format("([^{0}]*)({0})?([^{1}]*)({1})?", (object)this._targetUrl[1], (object)this._targetUrl[2]), RegexOptions.Compiled);
            }
            catch (ArgumentException ex)
            {
                // A pattern the regex engine rejects is reported with the whole target string.
                throw new ArgumentFormatException(this._targetUrl);
            }
            try
            {
                if (this._redirect != null)
                    this._fileExists = new Regex(this._redirect, RegexOptions.Compiled);
            }
            catch (ArgumentException ex)
            {
                throw new RegexCompileException(this._redirect, (Exception)ex);
            }
            return true;
        }

        /// <summary>
        /// Entries split on commas are skipped when empty, then trimmed and lower-cased, so ' NF'
        /// and 'nocheckfile' both clear _doCheckFile. Inside the switch, continue moves on to the
        /// next entry, while break reaches the throw below.
        /// </summary>
        private void ParseOptions()
        {
            string options = ServerTools.StripBrackets(this._options);
            foreach (string str1 in options.Split(','))
            {
                if (!string.IsNullOrEmpty(str1))
                {
                    string str2 = str1.Trim().ToLowerInvariant();
                    switch (str2)
                    {
                        case "m":
                        case "moveext":
                            this._canMoveExt = true;
                            continue;
                        case "a":
                        case "abslinks":
                            this._canAbsLinks = true;
                            continue;
                        case "r":
                        case "redirect":
                            this._canRedirect = true;
                            continue;
                        case "nf":
                        case "nocheckfile":
                            this._doCheckFile = false;
                            continue;
                        case "nl":
                        case "nolinks":
                            this._doConvertLinks = false;
                            continue;
                        case "l":
                        case "lowercase":
                            this._convertToLowerCase = true;
                            continue;
                        case "nr":
                        case "norequests":
                            this._doCheckRequestType = false;
                            continue;
                        case "ns":
                        case "nosort":
                            this._doSort = false;
                            continue;
                        default:
                            if (str2.StartsWith("params="))
                            {
                                // The result of ServerTools.TrimQuotes on the text after 'params='
                                // is split on '|', so a result of 'a|b' gives the list a, b.
                                string[] strArray = ServerTools.TrimQuotes(str2.Substring(7).ToLowerInvariant()).Split('|');
                                this._params = new List<string>((IEnumerable<string>)strArray);
                                continue;
                            }
                            break;
                    }
                    throw new ParseException("unknown option: " + str1);
                }
            }
        }

        public string Describe()
        {
            // Null or empty options give the two-part form; otherwise the raw option text is
            // appended in brackets.
            if (string.IsNullOrEmpty(this._options))
                return string.Format("LinkFreezeRule {0} {1}", (object)this._targetUrl, (object)this._redirect);
            return string.Format("LinkFreezeRule {0} {1} [{2}]", (object)this._targetUrl, (object)this._redirect, (object)this._options);
        }

        /// <summary>
        /// Passes the request through few and then yz, and passes that result with the response to
        /// ServerTools.cmh. It then ends the response with status 301 and the string that comes
        /// back.
        /// </summary>
        private void MovePermanently(UrlParser request, IRequestContext response)
        {
            UrlParser ihttpRequest = this.few(request);
            string urlToRedirect = this.yz(ihttpRequest);
            string absoluteHttpRefHref = ServerTools.cmh(response, urlToRedirect);
            response.EndWithError(301, absoluteHttpRefHref);
        }

        private void ConvertLinks(UrlParser request, string html)
        {
            // Each match is rebuilt by the static ConvertLinks overload and the result is handed
            // to the request's anw; _regex is null until Compile has run.
            string input = this._regex.Replace(html, new MatchEvaluator(FreezeRule.ConvertLinks));
            request.anw(input);
        }

        private bool hasTransformRule()
        {
            // Both halves must be non-null; empty strings still count as set.
            if (this._from != null && this._to != null)
                return true;
            return false;
        }

        private static string ConvertLinks(Match match)
        {
            // Captured text is kept and each found separator becomes '=' or '&': with separators
            // '-' and '/', 'a-b/' becomes 'a=b&'.
            string str = string.Format("{0}{1}{2}{3}", (object)match.Groups[1].Value, match.Groups[2].Success ? (object)"=" : (object)"", (object)match.Groups[3].Value, match.Groups[4].Success ? (object)"&" : (object)"");
            return str;
        }

        internal string ApplyAllParams(string html)
        {
            // Each call's output feeds the next, using the target's characters at index 0, 1 and 2
            // in that order.
            string html1 = this.yz(html, this._targetUrl[0]);
            string html2 = this.yz(html1, this._targetUrl[1]);
            string html3 = this.yz(html2, this._targetUrl[2]);
            return html3;
        }
    }
}
