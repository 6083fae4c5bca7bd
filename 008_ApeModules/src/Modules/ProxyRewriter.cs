/*
 * Rewrites proxied HTML text by running one of the DirectivePatterns expressions over it, with a
 * per-call evaluator object built from the request. HandleProxy logs the target and passes it on
 * to a.kt.clh.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Core;
using Http;

namespace Modules
{
	partial class ProxyRewriter
	{
		public static int HandleProxy(IRequestContext cfg, a.nk r, string s)
		{
			revLog(cfg, 1, "go-ahead with proxy request {0} [OK]", new object[] { s });
			a.kt.clh(cfg, s, r);
			return 2;
		}

		#region Link translation
		private static string revTranslateHTMLLink(IRequestContext cfg, bool isHTTPS, string document)
		{
			HeaderMatcher evaluator = new HeaderMatcher(cfg, isHTTPS);
			return Http.DirectivePatterns.cgl.Replace(document, new MatchEvaluator(evaluator.cot));
		}

		private static string revTranslateHTMLMeta(IRequestContext cfg, bool isHTTPS, string document)
		{
			RequestValueResolver evaluator = new RequestValueResolver(cfg, isHTTPS);
			return Http.DirectivePatterns.cgr.Replace(document, new MatchEvaluator(evaluator.ResolveRequestValue));
		}

		private static string revTranslateHTMLcss(IRequestContext cfg, List<RewriteMapEntry> regs, string document)
		{
			string s = document;
			int count = 0;
			PatternRuleMatcher evaluator = new PatternRuleMatcher(cfg, regs);
			// Replacing repeats while the pattern still matches, because a pass can leave new
			// matches. count is raised only after a successful match check, so at most 99 passes
			// run (count 1 to 99 pass, 100 stops), and input with no match is returned as given.
			while (Http.DirectivePatterns.cgs.IsMatch(s) && (count = count + 1) < 100)
			{
				s = Http.DirectivePatterns.cgs.Replace(s, new MatchEvaluator(evaluator.cpk));
			}

			return s;
		}
		#endregion

		private static string revTranslateHREF(IRequestContext cfg, string s)
		{
			return Http.DirectivePatterns.cgm.Replace(s, new MatchEvaluator(new GroupValueProvider(cfg).cov));
		}
		private static string revTranslateSRC(IRequestContext cfg, string s)
		{
			return Http.DirectivePatterns.cgn.Replace(s, new MatchEvaluator(new CookieVariableResolver(cfg).ResolveCookie));
		}

	}
}
