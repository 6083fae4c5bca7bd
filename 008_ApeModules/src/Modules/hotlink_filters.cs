using System;
using System.Text.RegularExpressions;
using Core;
using Http;

namespace Modules
{
	internal partial class ContentTypeFilter : Core.IResolver
	{
		public ContentTypeFilter()
		{
		}
	}

	internal partial class ResponseRewriter : g.bn
	{
		public ResponseRewriter(IRequestContext context, long flags)
			: base(context, flags)
		{
		}

		public override string ModuleName
		{
			get { return HotlinkModule.BaseTag; }
		}

		public override int Order
		{
			get { return 5; }
		}

		private string ReplaceMatch(Match match)
		{
			return RewriteMatch(match, aio);
		}
	}

	internal class ContentRewriter : g.bn
	{
		public ContentRewriter(IRequestContext context, long flags)
			: base(context, flags)
		{
		}

		public override string ModuleName
		{
			get { return HotlinkModule.SimpleTag; }
		}

		public override int Order
		{
			get { return 5; }
		}

		protected override void ApplyRewrite()
		{
			// Nothing is rewritten when this value is zero; the content is left as it is.
			if (aiq.etj == 0)
			{
				return;
			}
			string content = aix();
			// Every match of the pattern is replaced with the same text built from aio.
			content = Http.DirectivePatterns.chq.Replace(content, HotlinkModule.bnx(aio));
			aiw(content);
		}
	}
}
