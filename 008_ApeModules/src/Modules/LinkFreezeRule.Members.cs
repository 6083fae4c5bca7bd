using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Modules
{
	/// <summary>
	/// LinkFreezeRule chars expression [options]: the first of the three characters stands for '?'
	/// before the frozen parameters, the second for '=' and the third for '&amp;'; the expression
	/// picks the paths the rule applies to.
	/// </summary>
	internal partial class LinkFreezeRule
	{
		internal void Compile()
		{
			ParseOptions();
			contentRegex = new Regex(string.Format("([^{0}]*)({0})?([^{1}]*)({1})?", Helpers.EscapeRegex(replacementChars[1].ToString()), Helpers.EscapeRegex(replacementChars[2].ToString())));
			urlRegex = new Regex(expression, RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// The frozen form of a local link with parameters whose path the rule takes, else null.
		/// </summary>
		internal string FreezeLink(string link)
		{
			Http.UrlParser data;
			try
			{
				data = new Http.UrlParser(link, true);
			}
			catch (ApeModules.ReplaceException)
			{
				return null;
			}
			if (data.HasHost || data.QueryParameters.Count == 0 || !urlRegex.IsMatch(data.Path)) return null;
			return FreezeUrl(ResolveTarget(data));
		}

		/// <summary>
		/// A request for a frozen URL is served by its dynamic URL (when the file is there, unless
		/// nocheckfile); with redirect, a dynamic URL is sent to its frozen one.
		/// </summary>
		internal bool Thaw(Core.IRequestContext context)
		{
			string path = context.Request.RawUrl.Split('?')[0];
			int at = path.IndexOf(replacementChars[0]);
			if (at < 0)
			{
				if (!redirect || context.Request.QueryString.Count == 0 || !urlRegex.IsMatch(path)) return false;
				RedirectPermanently(new Http.UrlParser(context.Request.RawUrl, true), context);
				return true;
			}
			Http.UrlParser data = new Http.UrlParser(path.Substring(0, at), true);
			if (!urlRegex.IsMatch(data.Path) || (checkFile && !System.IO.File.Exists(context.Request.MapPath(data.Path)))) return false;
			ReplaceInContent(data, path.Substring(at + 1));
			string query = context.Request.Url.Query;
			((Ape.Web.RequestContext)context).Application2.Context.RewritePath(data.Path, "", data.Query + (query.Length > 1 ? "&" + query.Substring(1) : ""), false);
			return true;
		}

		/// <summary>
		/// Extension mapping (moveext, abslinks) is not in the code: the link stays as it is.
		/// </summary>
		private Http.UrlParser ResolveTarget(Http.UrlParser data)
		{
			return data;
		}

		private string FreezeUrl(Http.UrlParser target)
		{
			List<string> names = new List<string>(target.QueryParameters.AllKeys);
			if (sortEnabled) names.Sort(StringComparer.Ordinal);
			StringBuilder frozen = new StringBuilder(), rest = new StringBuilder();
			foreach (string name in names)
			{
				string value = target.QueryParameters[name] ?? "";
				if (parameters != null && !parameters.Contains(name.ToLowerInvariant()))
				{
					rest.Append(rest.Length == 0 ? "?" : "&").Append(name).Append('=').Append(value);
					continue;
				}
				if (frozen.Length > 0) frozen.Append(replacementChars[2]);
				frozen.Append(ApplyAll(name)).Append(replacementChars[1]).Append(ApplyAll(value));
			}
			string url = target.Path + replacementChars[0] + frozen;
			if (lowerCase) url = url.ToLowerInvariant();
			return url + rest + (string.IsNullOrEmpty(target.Anchor) ? "" : "#" + target.Anchor);
		}

		/// <summary>
		/// Escapes the character where it stands in a name or value (%XX).
		/// </summary>
		private string ApplyReplacement(string text, char replacement)
		{
			return text.Replace(replacement.ToString(), Uri.HexEscape(replacement));
		}
	}
}
