/*
 * Replaces a regex match with the request's whole form collection as a string, ignoring the match
 * itself, and flags the context as needing a subrequest.
 */
using System.Text.RegularExpressions;
using Talvotra.Ape.Common;
using IRequestContext = Core.IRequestContext;

namespace Talvotra.Ape.Mod
{
	internal sealed class RequestBodyReplacer
	{
		private readonly IRequestContext _requestContext;

		public RequestBodyReplacer(IRequestContext requestContext)
		{
			_requestContext = requestContext;
		}

		public string ReplaceMatch(Match m)
		{
			var body = Util.getRequest(_requestContext).Form.ToString();
			_requestContext.IsSubrequestRequired = true;
			return body;
		}
	}
}
