/*
 * Resolves a regex match to the query-string value named by its first capture group; an absent
 * parameter gives null from the collection.
 */
using System.Text.RegularExpressions;
using Talvotra.Ape.Common;
using IRequestContext = Core.IRequestContext;

namespace Talvotra.Ape.Mod
{
	internal sealed class RequestGetArgsReplacer
	{
		private readonly IRequestContext _requestContext;

		public RequestGetArgsReplacer(IRequestContext requestContext)
		{
			_requestContext = requestContext;
		}

		public string ReplaceMatch(Match m)
		{
			var parameterName = m.Groups[1].Value;
			var parameterValue = Util.getRequest(_requestContext).QueryString[parameterName];
			return parameterValue;
		}
	}
}
