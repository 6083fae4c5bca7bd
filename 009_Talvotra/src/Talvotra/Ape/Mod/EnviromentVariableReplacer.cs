/*
 * Maps a regex match's first capture group to a value from the request context's store; the cast
 * requires the context to be the concrete RequestContext.
 */
using System.Text.RegularExpressions;
using IRequestContext = Core.IRequestContext;


namespace Talvotra.Ape.Mod
{
	internal sealed class EnviromentVariableReplacer
	{
		private readonly IRequestContext _requestContext;

		public EnviromentVariableReplacer(IRequestContext requestContext)
		{
			_requestContext = requestContext;
		}

		public string ReplaceMatch(Match m)
		{
			string value;
			string variable = m.Groups[1].Value;
			((global::Ape.Web.RequestContext)_requestContext).Store.TryGet(variable, out value);
			return value;
		}
	}
}
