/*
 * Resolves a regex match to the request header named by its first capture group, upper-cased
 * before lookup.
 */
using System;
using System.Web;
using System.Text.RegularExpressions;
using Talvotra.Ape.Common;
using IRequestContext = Core.IRequestContext;

namespace Talvotra.Ape.Mod
{
	internal sealed class HeaderVariableReplacer
	{
		private readonly IRequestContext _requestContext;
		private readonly bool _affectCache;

		public HeaderVariableReplacer(IRequestContext requestContext, bool affectCache)
		{
			_requestContext = requestContext;
			_affectCache = affectCache;
		}

		public string ReplaceMatch(Match m)
		{
			string headerName = m.Groups[1].Value.ToUpperInvariant();
			// When enabled, the response cache is told to vary by this header, so cached output
			// differs per header value.
			if(_affectCache)
			{
				Util.getResponse(_requestContext).Cache.VaryByHeaders[headerName] = true;
			}
			HttpRequest request = Util.getRequest(_requestContext);
			return request.Headers[headerName];
		}
	}
}
