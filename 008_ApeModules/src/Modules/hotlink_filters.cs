/*
 * Supplies the hotlink response filters. Resolve picks one by name, and each filter buffers the
 * response text and, on Finish, rewrites every ContentRewriteRegex match in it. ResponseRewriter
 * signs only links whose path falls under a protection rule of the request's HotlinkContext.
 * ContentRewriter applies HotlinkModule.SignedLinkReplacement to every match.
 */
using System;
using System.Text.RegularExpressions;
using Core;
using Http;

namespace Modules
{
	internal partial class ContentTypeFilter : Core.IResolver
	{
		/// <summary>
		/// The link filter of the name (hotlink: per protected location; hotlinksimple: every
		/// link), for HTML responses only.
		/// </summary>
		public Core.ModuleStream Resolve(Core.IRequestContext context, string name)
		{
			if (!context.IsValid()) return null;
			// Names are compared case-insensitively, and an unknown name or an invalid context
			// yields null.
			if (string.Compare(name, HotlinkModule.SimpleTag, true) == 0) return new ContentRewriter(context, 0);
			if (string.Compare(name, HotlinkModule.BaseTag, true) == 0) return new ResponseRewriter(context, 0);
			return null;
		}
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

		protected override void Finish()
		{
			// An empty buffer is left as it is, so nothing is written.
			if (buffer.Length == 0)
			{
				return;
			}
			WriteText(Http.DirectivePatterns.ContentRewriteRegex.Replace(ReadText(), ReplaceMatch));
		}

		/// <summary>
		/// A link to a protected location gets that rule's signature.
		/// </summary>
		private string RewriteMatch(Match match, IRequestContext context)
		{
			HotlinkContext config = HotlinkContext.Of(context);
			string link = match.Groups[2].Value;
			if (config == null) return match.Value;
			string path = link;
			// The query string is cut off only for matching: /img/a.png?x=1 is tested as
			// /img/a.png, but the full link is signed.
			int query = path.IndexOf('?');
			if (query >= 0) path = path.Substring(0, query);
			// The first rule that matches wins, and group 1, the text before the link, is kept in
			// front of the signed link.
			foreach (ProtectRule protection in config.Protections)
			{
				if (protection.Matches(path)) return match.Groups[1].Value + protection.SignLink(context, link);
			}
			return match.Value;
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
			if (buffer.Length == 0)
			{
				return;
			}
			string content = ReadText();
			content = Http.DirectivePatterns.ContentRewriteRegex.Replace(content, HotlinkModule.SignedLinkReplacement(context));
			WriteText(content);
		}
	}
}
