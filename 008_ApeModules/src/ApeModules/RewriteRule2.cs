/*
 * One SeoRule, made of a regex pattern, a substitution and bracketed flags. The constructor parses
 * these once into a compiled regex, a redirect status, a no-case switch and a set of link types.
 * RuleSet uses TryRewriteUrl on the raw request URL to redirect. RewriteHandler uses TryApplyRule
 * on each link found in the page. Both match the pattern first, then require the attached SeoCond
 * conditions through ApplyConditions. Both then build the result with
 * RewriteFlagResolver.SubstituteVariables from the rule's groups and the conditions' groups.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using Talvotra.Ape;

using Core;
using Http;
using App.Errors;

namespace ApeModules {
    internal class RewriteRule2 {
        public RewriteRule2(string pattern, string substitution, string flags) {
            mPattern = pattern;
            mSubstitution = substitution;
            // Flags are lowercased once, so "NC" and "nc" compare alike below, and Flags returns
            // the lowercased text.
            mFlags = ServerTools.StripBrackets(flags).ToLowerInvariant();

            // Each comma-separated flag is trimmed and tested. A flag that fits none of the three
            // forms is ignored.
            foreach(string parameter in mFlags.Split(',')) {
                string parameter2 = parameter.Trim();
                if( DirectivePatterns.RedirectFlag.IsMatch(parameter2) ) {
                    if(DirectivePatterns.RedirectFlag.Match(parameter2).Groups[1].Success) {
                        // short.Parse throws if the captured status isn't a number in short's
                        // range.
                        mRedirectStatus = short.Parse(DirectivePatterns.RedirectFlag.Match(parameter2).Groups[1].Value);
                    } else {
                        // A redirect flag without a status means 301. With no redirect flag the
                        // status stays 0, which RuleSet treats as not redirecting.
                        mRedirectStatus = (short)301;
                    }
                } else if("nc" == parameter2 || "nocase" == parameter2) {
                    mNoCase = true;
                } else if( DirectivePatterns.TypeFlag.IsMatch(parameter2) ) {
                    // A type flag replaces the default link type a with the union of its
                    // |-separated names; if several type flags are given, the last one wins.
                    // Example: a list of "form|iframe" gives form | iframe.
                    mType = ResponseOptionFlags.none;
                    string _typesParam = DirectivePatterns.TypeFlag.Match(parameter2).Groups[1].Value;
                    foreach(string _type in _typesParam.Split('|')) {
                        // An unknown name throws from Type_Parse, so the rule is never built.
                        mType |= Type_Parse(_type);
                    }
                }
            }

            try {
                // Singleline lets "." match newlines, and CultureInvariant keeps case-insensitive
                // matching independent of the current culture.
                mRe = new Regex(mPattern, (mNoCase ? RegexOptions.IgnoreCase : RegexOptions.None) | RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Singleline);
            } catch(ArgumentException ex) {
                // A bad pattern is reported with the original pattern text and the regex error as
                // the inner exception.
                throw new RegexCompileException(pattern, ex);
            }
        }

        /// <summary>
        /// Names are matched ignoring case. "base" maps to basehref and "embedded" to embedded, the
        /// same names RewriteHandler derives from the tags.
        /// </summary>
        private static ResponseOptionFlags Type_Parse(string value) {
            switch(value.ToLowerInvariant()) {
                case "none":
                    return ResponseOptionFlags.none;
                case "a":
                    return ResponseOptionFlags.a;
                case "area":
                    return ResponseOptionFlags.area;
                case "base":
                    return ResponseOptionFlags.basehref;
                case "form":
                    return ResponseOptionFlags.form;
                case "frame":
                    return ResponseOptionFlags.frame;
                case "iframe":
                    return ResponseOptionFlags.iframe;
                case "input":
                    return ResponseOptionFlags.input;
                case "link":
                    return ResponseOptionFlags.link;
                case "script":
                    return ResponseOptionFlags.script;
                case "embedded":
                    return ResponseOptionFlags.embedded;
                case "all":
                    return ResponseOptionFlags.all;
                default:
                    throw new UnsupportedStatementException("Unknown link's type: " + value);
            }
        }

        public int RedirectStatus {
            get {
                return mRedirectStatus;
            }
        }

        public string Pattern {
            get {
                return mPattern;
            }
        }

        public string Replacement {
            get {
                return mSubstitution;
            }
        }

        public string Flags {
            get {
                return mFlags;
            }
        }

        public ResponseOptionFlags LinkTypes {
            get {
                return mType;
            }
        }

        /// <summary>
        /// Matches the whole string given. On failure the input comes back unchanged, so callers
        /// can use resValue either way.
        /// </summary>
        public bool TryRewriteUrl(IRequestContext ctx, List<RewriteMap> vps, string linkValue, out string resValue) {
            Match matchLink = mRe.Match(linkValue);
            GroupList cv;
            if(matchLink.Success && ApplyConditions(ctx, matchLink, vps, out cv)) {
                GroupList mv = new GroupList(matchLink);
                resValue = RewriteFlagResolver.SubstituteVariables(ctx, mSubstitution, mv, cv, vps);
                return true;
            } else {
                resValue = linkValue;
                return false;
            }
        }

        /// <summary>
        /// matchExec comes from RewriteHandler.Links and spans the tag from "&lt;" to the end of
        /// the attribute value. The result is that whole span with the value rewritten. Any
        /// exception is logged and the rule counts as not applied.
        /// </summary>
        public bool TryApplyRule(IRequestContext ctx, IUrlContext htaccess, List<RewriteMap> vps, Match matchExec, out string resLinkValue) {
            try {
                ctx.Log((ELogLevel)8, SeoModule.ModuleTag, "link {0} Applying rule {1}", new object[] {
                    matchExec.Groups[0].Value,
                    mPattern });

                // This decoded value is also the text that is later swapped inside the full match.
                string decodedExec = UrlParser.GetMatchedValue(matchExec);
                // Decode & before comparing
                string decodedExec2 = decodedExec.Replace("&amp;", "&");
                // Patterns are written against plain "&". Example: the link "a.php?x=1&amp;y=2" is
                // tested as "a.php?x=1&y=2".
                Match matchExec2 = mRe.Match(decodedExec2);
                GroupList cv;
                if(matchExec2.Success && ApplyConditions(ctx, matchExec2, vps, out cv)) {
                    GroupList mv = new GroupList(matchExec2);
                    string linkValue2 = RewriteFlagResolver.SubstituteVariables(ctx, mSubstitution, mv, cv, vps);
                    // Re-encoded so the rewritten link stays valid inside the HTML attribute.
                    // Example: "a=1&b=2" becomes "a=1&amp;b=2".
                    linkValue2 = linkValue2.Replace("&", "&amp;");
                    ctx.Log((ELogLevel)7, SeoModule.ModuleTag, "{0} --> {1} [REWRITE_LINK]", new object[] { matchExec2.Groups[0].Value, linkValue2 });

                    // String.Replace swaps every occurrence of the original value inside the
                    // matched tag text.
                    resLinkValue = matchExec.Groups[0].Value.Replace(decodedExec, linkValue2);
                    return true;
                }
            } catch(Exception ex) {
                ctx.Log((ELogLevel)6, SeoModule.ModuleTag, "Exception while applying rule {0}", new object[] { ex });
            }

            // On failure the out value is empty, unlike in TryRewriteUrl; RewriteHandler then
            // keeps the original match text.
            resLinkValue = "";
            return false;
        }

        /// <summary>
        /// The rule's SeoCond lines.
        /// </summary>
        internal readonly List<Talvotra.Ape.Mod.RewriteCond> Conditions = new List<Talvotra.Ape.Mod.RewriteCond>();

        /// <summary>
        /// The SeoCond lines as RewriteCond chains them ([OR] members, the others all true); the
        /// last condition's groups are the %N of the substitution.
        /// </summary>
        private bool ApplyConditions(IRequestContext ctx, Match ruleMatch, List<RewriteMap> vps, out GroupList condGroups) {
            // The rule's groups are wrapped here so that conditions can refer back to them.
            var grRule = new Talvotra.Ape.Common.TalvotraGroupCollection(ruleMatch);
            var grCond = new Talvotra.Ape.Common.TalvotraGroupCollection();
            // Assigned before the loop so the out value exists on every return and is empty when
            // the conditions fail.
            condGroups = new GroupList();
            bool done = true;
            for(int i = 0; i < Conditions.Count; i++) {
                // done collects the result of the current chain. A plain condition that fails ends
                // the test at once.
                done &= Conditions[i].IsCond(ctx, false, grRule, grCond, vps);
                if(Conditions[i].IsOrNext()) {
                    // A failing [OR] member is forgotten and the next member decides. Example: if
                    // A[OR] and B[OR] are false and C is true, the conditions pass.
                    if(!done) {
                        done = true;
                        continue;
                    }
                    // A true [OR] member makes the rest of its chain unnecessary. FindIndex finds
                    // the chain's last member, the first one from here without [OR], and the
                    // loop's increment then steps past it.
                    i = Conditions.FindIndex(i, c => !c.IsOrNext());
                    if(i < 0) return false;
                } else if(!done) {
                    return false;
                }
            }
            // Whatever the IsCond calls left in grCond becomes the %N groups for the substitution.
            for(int i = 0; i < grCond.Size(); i++) condGroups.AddGroup(grCond[i]);
            return true;
        }

        private readonly string mPattern;
        private readonly string mSubstitution;
        private readonly string mFlags;

        private readonly Regex mRe;
        private readonly bool mNoCase;
        private readonly int mRedirectStatus;
        /// <summary>
        /// With no type flag, a rule rewrites only the links of &lt;a&gt; tags.
        /// </summary>
        private readonly ResponseOptionFlags mType = ResponseOptionFlags.a;
    }
}
