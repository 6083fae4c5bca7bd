/*
 * A text-buffered stream module that reports its name and version 5, and passes each regex match,
 * with the request context, to ReplaceMatch to get the replacement text.
 */
using System.Text.RegularExpressions;
using Core;
using Http;

namespace ApeModules {
	internal partial class ReplacementModule : TextBufferedStream {
		public ReplacementModule(IRequestContext context, long resultOffset) : base(context, resultOffset) {}

		public override string ModuleName { get { return ModuleStrings.ReplacementModuleName; } }
		public override int ModuleVersion { get { return 5; } }

		private string EvaluateMatch(Match match) {
			return ReplaceMatch(match, context);
		}
	}
}
