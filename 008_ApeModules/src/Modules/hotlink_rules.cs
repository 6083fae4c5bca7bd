/*
 * Holds the request-time parts of hotlink protection. HotlinkRule gives an allow or deny verdict
 * for client addresses matching its mask. RequestPathRewriter checks a signature carried in a path
 * segment, QueryStringMatcher checks one carried in a query parameter, and NoOpDirective never
 * accepts. Every Protect ends the request with status 403.
 */
using Core;
using Http;

namespace Modules
{
	internal class HotlinkRule : IFreezeFilter
	{
		private readonly bool allow;
		private readonly IMatcher matcher;

		public HotlinkRule(bool allow, string mask)
		{
			this.allow = allow;
			matcher = MatcherFactory.Create(mask);
		}

		public bool TryApply(IRequestContext context, ref bool result)
		{
			// On a match, the rule's verdict is written to result and true reports that the
			// decision is made. Otherwise result is left untouched for a later rule.
			if (matcher.__n6165dd9a1c6d7d9033a056ca(context))
			{
				result = allow;
				return true;
			}
			return false;
		}

		public bool IsActive()
		{
			return true;
		}

		public string GetDescription()
		{
			return string.Format("{0} IP {1}", allow ? "HotlinkAllow" : "HotlinkDeny", matcher);
		}
	}

	internal partial class NoOpDirective : IFreezeHandler
	{
		public void Prepare(IRequestContext context)
		{
		}

		public bool Handle(IRequestContext context, int status, string name, string value, long flags)
		{
			return false;
		}
	}

	internal partial class RequestPathRewriter : IFreezeHandler
	{
		public RequestPathRewriter()
		{
		}

		private const string MatchKey = "HOTLINKBLOCKER_PATH";
		private static readonly System.Text.RegularExpressions.Regex SignedPath = new System.Text.RegularExpressions.Regex(@"^(?<folder>.*)/([^/=]+)=([0-9a-f]+)(/[^/]*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

		/// <summary>
		/// A path signed as /folder/name=signature/file is served as /folder/file; the match is kept for Handle.
		/// </summary>
		public void Prepare(IRequestContext context)
		{
			System.Web.HttpContext http = System.Web.HttpContext.Current;
			// The match is stored even when it fails, so Prepare does its work only once per
			// request.
			if (http.Items.Contains(MatchKey)) return;
			System.Text.RegularExpressions.Match match = SignedPath.Match(context.Request.Path);
			http.Items[MatchKey] = match;
			// For example, /pics/key=ab12/cat.jpg gives folder /pics, group 1 key, group 2 ab12
			// and group 3 /cat.jpg, and is served as /pics/cat.jpg with the query string kept.
			if (match.Success) http.RewritePath(match.Groups["folder"].Value + match.Groups[3].Value, "", context.Request.QueryString.ToString(), false);
		}

		/// <summary>
		/// True when the path carried a valid signature of the given parameter name.
		/// </summary>
		public bool Handle(IRequestContext context, int status, string name, string value, long flags)
		{
			System.Text.RegularExpressions.Match match = System.Web.HttpContext.Current.Items[MatchKey] as System.Text.RegularExpressions.Match;
			// Handle fails when Prepare stored no successful match, or when the segment's name
			// differs from value.
			if (match == null || !match.Success || match.Groups[1].Value != value) return false;
			try
			{
				// status, name and flags become the validator's rule, host and policy. An invalid
				// signature throws ParseError, which is turned into false.
				new SignatureValidator(context, status, name, flags).ValidateSignature(match);
				return true;
			}
			catch (ParseError)
			{
				return false;
			}
		}

		public void Protect(IRequestContext context)
		{
			context.EndWithError(403, "");
		}
	}

	internal partial class QueryStringMatcher : IFreezeHandler
	{
		public void Prepare(IRequestContext context)
		{
		}

		public QueryStringMatcher()
		{
		}

		/// <summary>
		/// True when the query's signature parameter is valid.
		/// </summary>
		public bool Handle(IRequestContext context, int status, string name, string value, long flags)
		{
			// value names the query parameter that holds the signature, which is checked with the
			// same host, policy and rule order as SignatureValidator.
			return HotlinkModule.IsValidSignature(name, flags, status, context.Request.QueryString[value]);
		}

		public void Protect(IRequestContext context)
		{
			context.EndWithError(403, "");
		}
	}

	internal partial class NoOpDirective
	{
		public void Protect(IRequestContext context)
		{
			context.EndWithError(403, "");
		}
	}

	/// <summary>
	/// Matchers of HotlinkAllow/HotlinkDeny IP: the client address against an address form.
	/// </summary>
	internal static class MatcherFactory
	{
		public static IMatcher Create(string mask)
		{
			return new AddressMatcher(HandlerFactory.Create(mask));
		}

		private class AddressMatcher : IMatcher
		{
			private readonly IPatternMatcher matcher;

			public AddressMatcher(IPatternMatcher matcher)
			{
				this.matcher = matcher;
			}

			public bool __n6165dd9a1c6d7d9033a056ca(IRequestContext context)
			{
				return matcher.Matches(context.Request.UserHostAddress);
			}

			public override string ToString()
			{
				// Delegating here lets HotlinkRule.GetDescription show the pattern matcher's own
				// form of the mask.
				return matcher.ToString();
			}
		}
	}
}
