using System.Text.RegularExpressions;

namespace Http
{
	/// <summary>
	/// The regular expressions that parse Apache-style directive syntax, written from what their
	/// callers match and capture.
	/// </summary>
	internal static class DirectivePatterns
	{
		const RegexOptions Options = RegexOptions.Compiled | RegexOptions.CultureInvariant;
		const RegexOptions NoCase = Options | RegexOptions.IgnoreCase;

		// Configuration files: Include <path>; <VirtualHost> entries.
		public static readonly Regex Include = new Regex(@"^\s*Include\s+(.+?)\s*$", NoCase);
		public static readonly Regex HostSeparator = new Regex(@"\s+", Options);
		/// <summary>1: selector (id#N, site name, apppool#name or path), 2: optional query after '?'.</summary>
		public static readonly Regex HostEntry = new Regex(@"^([^?]*)(?:\?(.*))?$", Options);
		public static readonly Regex SiteSelector = new Regex(@"^(?!apppool#)[^/*][^/]*$", NoCase);
		public static readonly Regex AppPoolSelector = new Regex(@"^apppool#.+$", NoCase);

		// Quoted arguments: 1 double-quoted, 2 single-quoted, 3 bare word (backslash escapes kept).
		public static readonly Regex QuotedArgument = new Regex(@"\G\s*(?:""((?:\\.|[^""\\])*)""|'((?:\\.|[^'\\])*)'|((?:\\.|[^\s""'\\])(?:\\.|[^\s\\])*))", Options);

		// Rewrite flags: [R=code], [SC=code], [E=name:value], [S=n], [CO=name:value:domain:minutes:path].
		public static readonly Regex RedirectFlag = new Regex(@"^(?:r|redirect)(?:=(\d{3}))?$", NoCase);
		public static readonly Regex StatusCodeFlag = new Regex(@"^(?:sc|statuscode)=(\d+)$", NoCase);
		public static readonly Regex EnvFlag = new Regex(@"^(?:e|env)=([^:]+):(.*)$", NoCase);
		public static readonly Regex SkipFlag = new Regex(@"^(?:s|skip)=(\d+)$", NoCase);
		public static readonly Regex CookieFlag = new Regex(@"^(?:co|cookie)=([^:]+):([^:]*)(?::([^:]*)(?::(\d+)(?::([^:]*))?)?)?$", NoCase);
		/// <summary>Flags that end a RewriteProxy rule.</summary>
		public static readonly Regex TerminatingFlag = new Regex(@"^(?:(?:r|redirect)(?:=\d+)?|f|forbidden|g|gone)$", NoCase);
		/// <summary>SeoRule link types: type=a|img|...</summary>
		public static readonly Regex TypeFlag = new Regex(@"^(?:t|type)=(.+)$", NoCase);
		/// <summary>SeoRule line: 1 pattern, 2 substitution, 3 flags inside [ ].</summary>
		public static readonly Regex Re = new Regex(@"^\s*(\S+)\s+(\S+)(?:\s+\[([^\]]*)\])?\s*$", Options);

		// RewriteMap: definition type:source; map file lines "key value"; rnd alternatives a|b.
		public static readonly Regex MapDefinition = new Regex(@"^(\w+):(.*)$", Options);
		public static readonly Regex MapEntry = new Regex(@"^\s*(\S+)\s+(.*?)\s*$", Options);
		public static readonly Regex CommentLine = new Regex(@"^\s*#", Options);
		public static readonly Regex EmptyLine = new Regex(@"^\s*$", Options);
		public static readonly Regex AlternativesSeparator = new Regex(@"\|", Options);

		// Substitution references: $N, %N, %{VAR}, ${map:key|default}.
		public static readonly Regex BalancerName = new Regex(@"\$(\d)", Options);
		public static readonly Regex AjpUrl = new Regex(@"%(\d)", Options);
		public static readonly Regex BalancerUrl = new Regex(@"%\{([^}]+)\}", Options);
		public static readonly Regex CookieRedirect = new Regex(@"\$\{([^:}]+):([^|}]*)(?:\|([^}]*))?\}", Options);
		/// <summary>\N back references in a replacement, turned into $N.</summary>
		public static readonly Regex BackslashReference = new Regex(@"\\(\d)", Options);
		/// <summary>Template items %x, %&gt;x, %{name}x: 1 name, 2 letter.</summary>
		public static readonly Regex TemplateItem = new Regex(@"%[<>]?(?:\{([^}]*)\})?([a-zA-Z])", Options);
		/// <summary>Regular-expression metacharacters.</summary>
		public static readonly Regex RegexMetacharacter = new Regex(@"[\^$.*+?()\[\]{}|\\]", Options);

		// URLs.
		/// <summary>Links with a scheme other than http(s).</summary>
		public static readonly Regex OtherScheme = new Regex(@"^(?!https?:)[a-z][a-z0-9+.-]*:", NoCase);
		public static readonly Regex LinkParts = new Regex(@"^(?:(?<protocol>[a-z][a-z0-9+.-]*)://(?:(?<user>[^:@/]*)(?::(?<password>[^@/]*))?@)?(?<host>[^/?#]*))?(?<path>[^?#]*)(?<querystring>\?[^#]*)?(?<ancor>#.*)?$", NoCase);
		/// <summary>1 scheme, 2 user, 3 password, 4 host, 5 port, 6 path, 7 query, 8 fragment.</summary>
		public static readonly Regex UrlParts = new Regex(@"^([a-z][a-z0-9+.-]*)://(?:([^:@/]*)(?::([^@/]*))?@)?([^:/?#]*)(?::(\d+))?([^?#]*)(?:\?([^#]*))?(?:#(.*))?$", NoCase);

		// Allow/Deny from: full IPv4, IPv4 prefix, IPv4/netmask, IPv4/bits, IPv6, IPv6/bits.
		public static readonly Regex Ipv4Address = new Regex(@"^\d{1,3}(?:\.\d{1,3}){3}$", Options);
		public static readonly Regex PartialIpv4Address = new Regex(@"^\d{1,3}(?:\.\d{1,3}){0,2}\.?$", Options);
		public static readonly Regex Ipv4WithNetmask = new Regex(@"^\d{1,3}(?:\.\d{1,3}){3}/\d{1,3}(?:\.\d{1,3}){3}$", Options);
		public static readonly Regex Ipv4WithPrefixLength = new Regex(@"^\d{1,3}(?:\.\d{1,3}){3}/\d{1,2}$", Options);
		public static readonly Regex Ipv6Address = new Regex(@"^[0-9a-f]*:[0-9a-f:.]*$", NoCase);
		public static readonly Regex Ipv6WithPrefixLength = new Regex(@"^[0-9a-f]*:[0-9a-f:.]*/\d{1,3}$", NoCase);
		public static readonly Regex RxIpAndSubnetMask = new Regex(@"^(\d{1,3}(?:\.\d{1,3}){3})/(\d{1,3}(?:\.\d{1,3}){3})$", Options);
		public static readonly Regex RxIpAndMask = new Regex(@"^(\d{1,3}(?:\.\d{1,3}){3})/(\d{1,2})$", Options);
		public static readonly Regex RxIpNetwork = new Regex(@"^([0-9a-f:.]+)/(\d{1,3})$", NoCase);
		public static readonly Regex RxIEAgent = new Regex(@"MSIE\s+[\d.]+", Options);
		public static readonly Regex RxChromeAgent = new Regex(@"Chrome/[\d.]+", Options);

		// Module arguments.
		/// <summary>Durations such as "2 weeks 3 days": Number and Measure.</summary>
		public static readonly Regex DurationRegex = new Regex(@"(?<Number>\d+(?:\.\d+)?)\s*(?<Measure>[a-z]+)", NoCase);
		public static readonly Regex CookieNameRegex = new Regex(@"^[A-Za-z0-9_-]+$", Options);
		/// <summary>Link targets in a page: 1 attribute and opening quote, 2 URL.</summary>
		public static readonly Regex ContentRewriteRegex = new Regex(@"(\b(?:src|href)\s*=\s*[""']?)([^""'\s>]+)", NoCase);

		// Antibot: AntibotCond TestString CondPattern [flags]; AntibotRule pattern count "period" [flags];
		// rule flags timeout=<time>, action=<reaction>.
		public static readonly Regex AntibotCondCheck = new Regex(@"^\s*\S+\s+\S+(?:\s+\[[^\]]*\])?\s*$", Options);
		public static readonly Regex AntibotCondParser = new Regex(@"^\s*(\S+)\s+(\S+)(?:\s+(\[[^\]]*\]))?\s*$", Options);
		public static readonly Regex AntibotRuleParser = new Regex(@"^\s*(\S+)\s+(\d+)\s+""?([^""\[]+?)""?(?:\s+(\[[^\]]*\]))?\s*$", Options);
		public static readonly Regex TimeoutOption = new Regex(@"^(?:timeout|t)=(.+)$", NoCase);
		public static readonly Regex ActionOption = new Regex(@"^(?:action|a)=(.+)$", NoCase);
	}
}
