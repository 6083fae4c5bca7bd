/*
 * Resolves a regex match to the value of the request cookie named by its first capture group, in
 * the shape of a MatchEvaluator.
 */
using System.Text.RegularExpressions;
using Talvotra.Ape.Common;
using IRequestContext = Core.IRequestContext;

namespace Talvotra.Ape.Mod
{
	internal sealed class CookiesVariableReplacer
	{
		private readonly IRequestContext _requestContext;

		public CookiesVariableReplacer(IRequestContext requestContext)
		{
			_requestContext = requestContext;
		}

		public string ReplaceMatch(Match m)
		{
			var cookieValue = "";
			var cookieName = m.Groups[1].Value;
			var cookie = Util.getRequest(_requestContext).Cookies[cookieName];
			// A missing cookie yields an empty string, not null.
			if (cookie != null)
			{
				cookieValue = cookie.Value;
			}
			return cookieValue;
		}
	}
}
