/*
 * Rewrites proxy directive strings by running DirectivePatterns regexes over a path or URI and
 * replacing each match through an evaluator object built from the request context; it also starts
 * a proxy request after logging it. The Replace helpers are independent, and only the
 * cookie-redirect one repeats its replacement.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Core;
using Balancer;
using Http;

namespace ApeModules
{
   internal partial class ProxyRewriter
   {
      /// <summary>
      /// Logs the URL, passes it with the flags to BalancerSettings.StartRequest, and returns 2
      /// whatever that call does.
      /// </summary>
      public static int StartProxyRequest(IRequestContext context, ScanFlags flags, string url)
      {
         info(context, 1, "go-ahead with proxy request {0} [OK]", new object[] { url });
         BalancerSettings.StartRequest(context, url, flags);

         return 2;
      }

      private static string ReplaceBalancerName(IRequestContext context, string path)
      {
         string result = DirectivePatterns.BalancerName.Replace(path, new MatchEvaluator(new CaptureReader(context).Evaluate));
         return result;
      }

      private static string ReplaceBalancerUrl(IRequestContext context, string path)
      {
         string result = DirectivePatterns.BalancerUrl.Replace(path, new MatchEvaluator(new ServerContextReader(context).Evaluate));
         return result;
      }

      private static string ReplaceCookieRedirects(IRequestContext context, List<RewriteMap> maps, string uri)
      {
         string result = uri;
         int count = 0;
         MapLookupChain lookup = new MapLookupChain(context, maps);

         // A replacement can yield text that matches again, so passes repeat with one shared
         // lookup; count is pre-incremented, allowing at most 99 passes before the loop stops even
         // if matches remain.
         while (DirectivePatterns.CookieRedirect.IsMatch(result) && (++count < 100))
         {
            result = DirectivePatterns.CookieRedirect.Replace(result,
               new MatchEvaluator(lookup.Evaluate));
         }

         return result;
      }

      private static string ReplaceAjpUrl(IRequestContext context, string path)
      {
         string result = DirectivePatterns.AjpUrl.Replace(path, new MatchEvaluator(new RegexGroupReader(context).Evaluate));
         return result;
      }
   }
}
