/*
 * Waits until the buffered text is complete, then replaces every ContentRewriteRegex match with
 * one replacement string built from the request context, and writes the result back out.
 */
using Core;
using Http;

namespace ApeModules {
	internal class RewriteModule : TextBufferedStream {
		public RewriteModule(IRequestContext context, long resultOffset) : base(context, resultOffset) {}

		protected override void Finish() {
			// An empty buffer is neither read nor written, so empty output stays empty.
			if (buffer.Length == 0L)
				return;
			string msg = ReadText();
			msg = DirectivePatterns.ContentRewriteRegex.Replace(msg, ModuleStrings.GetRewriteReplacement(context));
			WriteText(msg);
		}

		public override string ModuleName {
			get { return ModuleStrings.RewriteModuleName; }
		}
		public override int ModuleVersion {
			get { return 5; }
		}
	}
}
