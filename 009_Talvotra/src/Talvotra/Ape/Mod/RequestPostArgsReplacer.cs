/*
 * Resolves a regex match to the posted form field named by its first capture group and marks the
 * request context as needing a subrequest.
 */
using System.Text.RegularExpressions;
using Talvotra.Ape.Common;
using IRequestContext = Core.IRequestContext;

namespace Talvotra.Ape.Mod
{
	internal sealed class RequestPostArgsReplacer
	{
		private readonly IRequestContext _requestContext;

		public RequestPostArgsReplacer(IRequestContext requestContext)
		{
			_requestContext = requestContext;
		}

		public string ReplaceMatch(Match m)
		{
			var argument = m.Groups[1].Value;
			var argumentValue = Util.getRequest(_requestContext).Form[argument];
			_requestContext.IsSubrequestRequired = true;
			return argumentValue;
		}
	}
}
