using System;
using System.Text.RegularExpressions;
using Core;
using Http;

namespace Modules
{
	internal partial class ContentTypeFilter : Core.IResolver
	{
		// Not in the first commit: written with the module.
		public Core.ModuleStream Resolve(Core.IRequestContext context, string name) { throw new System.NotImplementedException(); }
		public ContentTypeFilter()
		{
		}
	}

	internal partial class ResponseRewriter : Http.TextBufferedStream
	{
		public ResponseRewriter(IRequestContext context, long flags)
			: base(context, flags)
		{
		}

		public override string ModuleName
		{
			get { return HotlinkModule.BaseTag; }
		}

		public override int ModuleVersion
		{
			get { return 5; }
		}

		private string ReplaceMatch(Match match)
		{
			return RewriteMatch(match, context);
		}
	}

	internal class ContentRewriter : Http.TextBufferedStream
	{
		public ContentRewriter(IRequestContext context, long flags)
			: base(context, flags)
		{
		}

		public override string ModuleName
		{
			get { return HotlinkModule.SimpleTag; }
		}

		public override int ModuleVersion
		{
			get { return 5; }
		}

		protected override void Finish()
		{
			// Nothing is rewritten when this value is zero; the content is left as it is.
			if (buffer.Length == 0)
			{
				return;
			}
			string content = ReadText();
			// Every match of the pattern is replaced with the same text built from aio.
			content = Http.DirectivePatterns.ContentRewriteRegex.Replace(content, HotlinkModule.bnx(context));
			WriteText(content);
		}
	}
}
