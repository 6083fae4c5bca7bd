/*
 * Partial IPolicy class whose Attach ignores the parent it is given.
 */
using Core;

namespace Ape.Web
{
	internal partial class BaseHandler : IPolicy
	{
		// Placeholders: their bodies are missing (they throw).
		public string Describe(bool html) { throw new System.NotImplementedException(); }
		public Core.Verdict Evaluate(Core.IRequestContext context) { throw new System.NotImplementedException(); }
		public void Attach(IPolicy parent)
		{
		}
	}
}
