/*
 * Gives each client without one a tracking cookie. UserTrackModule checks the five Cookie*
 * directives through the CookieSettings parsers and stores the results in a CookieTrackingConfig.
 * Attach merges another config into it. Evaluate does nothing when tracking is off or when the
 * request's Cookie header already carries the configured name. Otherwise it builds a cookie and
 * appends a Set-Cookie or Set-Cookie2 header. The name-matching regex is rebuilt whenever
 * CookieName is set, so it always follows the current name.
 */
using System;
using System.Text.RegularExpressions;
using App.Errors;
using Core;
using Http;

namespace ApeModules {
	internal sealed class UserTrackModule : LoggerBase, IRuleSet {
		public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit) {
			// The policy must be the CookieTrackingConfig returned by Build, or the cast throws.
			CookieTrackingConfig config = (CookieTrackingConfig)policy;
			// Every directive needs at least one argument, and only the first is used.
			if (arguments.Count == 0) return false;
			switch (directive) {
				// Invalid values throw from CookieSettings instead of returning false.
				case CookieExpiresDirective: config.Seconds = CookieSettings.ParseExpiry(arguments[0]); return true;
				case CookieDomainDirective: config.Domain = CookieSettings.ValidateDomain(arguments[0]); return true;
				case CookieStyleDirective: config.Format = CookieSettings.ParseCookieFormat(arguments[0]); return true;
				// Only "on", in any case, enables tracking. Any other word turns it off.
				case CookieTrackingDirective: config.Tracking = string.Equals(arguments[0], "on", StringComparison.OrdinalIgnoreCase); return true;
				case CookieNameDirective: config.CookieName = CookieSettings.ValidateName(arguments[0]); return true;
			}
			return false;
		}
		internal const string CookieExpiresDirective = "cookieexpires";
		internal const string CookieDomainDirective = "cookiedomain";
		internal const string CookieStyleDirective = "cookiestyle";
		internal const string CookieTrackingDirective = "cookietracking";
		internal const string CookieNameDirective = "cookiename";
		internal const string ApeName = "Ape";
		/// <summary>
		/// {0} is replaced by the cookie name. The pattern matches the name at the start of the
		/// header or after ";" and whitespace, and captures its value up to the next ";". For
		/// example, "a=1; Ape=x" matches for the name Ape.
		/// </summary>
		internal const string CookiePattern = "^{0}=([^;]+)|;[\\s\\t]+{0}=([^;]+)";

		internal static readonly string ModuleName = "usertrack_module";

		private readonly ApeOption[] directives = new ApeOption[] {
			new ApeOption(CookieExpiresDirective, ContentCategory.Single, FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Sets expiry time for the tracking cookie"),
			new ApeOption(CookieDomainDirective, ContentCategory.Single, FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Adjusts the Domain string in Set-Cookie headers from a reverse- proxied server"),
			new ApeOption(CookieStyleDirective, ContentCategory.Single, FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Defines the format of the cookie header field"),
			new ApeOption(CookieTrackingDirective, ContentCategory.Boolean, FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Enables tracking cookie"),
			new ApeOption(CookieNameDirective, ContentCategory.Single, FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Sets the name of tracking cookie")
		};

		public ApeOption[] Directives {
			get { return directives; }
		}

		string IRuleSet.ModuleName {
			get { return ModuleName; }
		}

		public string SourceFile {
			get { return "modules/mod_usertrack.c"; }
		}

		public CachePolicyFlags Kind {
			get { return CachePolicyFlags.Response; }
		}

		public IPolicy Build(IUrlContext context) {
			return new CookieTrackingConfig();
		}

		public override string ToString() {
			return ModuleName;
		}
	}

	internal sealed class CookieSettings : LoggerBase {
		/// <summary>
		/// A plain number is taken as seconds. Otherwise every DurationRegex match adds its Number
		/// converted by its Measure.
		/// </summary>
		public static double ParseExpiry(string value) {
			double seconds;
			if (double.TryParse(value, out seconds)) {
				return seconds;
			}
			// The failed TryParse has left seconds at 0, so the sum starts from zero.
			Match match = DirectivePatterns.DurationRegex.Match(value);
			if (!match.Success) {
				throw new ArgumentFormatException(value);
			}
			// The delegate moves to the next match and returns whether there is one.
			RepeatWhile(delegate {
				string measure = match.Groups["Measure"].Value;
				double number = TimeUnits.ParseNumber(match.Groups["Number"].Value);
				seconds += TimeUnits.ToSeconds(measure, number);
				match = match.NextMatch();
				return match.Success;
			});
			return seconds;
		}

		public static string ValidateDomain(string value) {
			// For example, ".example.com" passes, "example.com" fails this check, and ".com" fails
			// the next one because its only dot is at index 0.
			if ('.' != value[0]) {
				throw new ParseException("CookieDomain values must begin with a dot");
			}
			if (value.LastIndexOf('.') == 0) {
				throw new ParseException("CookieDomain values must contain at least one embedded dot");
			}
			return value;
		}

		/// <summary>
		/// The match is case-sensitive, "cookie" and "rfc2109" are aliases, and any other value
		/// throws.
		/// </summary>
		public static ErrorLevel ParseCookieFormat(string value) {
			switch (value) {
				case "netscape":
					return ErrorLevel.Netscape;
				case "cookie":
				case "rfc2109":
					return ErrorLevel.Rfc2109;
				case "cookie2":
				case "rfc2965":
					return ErrorLevel.Rfc2965;
			}
			throw new ArgumentFormatException(value);
		}

		public static string ValidateName(string value) {
			// A name that fails CookieNameRegex throws ParseException.
			if (DirectivePatterns.CookieNameRegex.Match(value).Success) {
				return value;
			}
			throw new ParseException("CookieName should contain only these symbols: A-Z, a-z, 0-9, '_', and '-'");
		}
	}

	internal sealed class CookieTrackingConfig : LoggerBase, IPolicy {
		public string Describe(bool html) {
			string separator = html ? "<br/>" : "\n";
			return "CookieTracking " + (Tracking ? "On" : "Off") + separator + "CookieName " + CookieName + separator + "CookieExpires " + Seconds + separator + "CookieDomain " + Domain + separator + "CookieStyle " + Format;
		}

		/// <summary>
		/// A request without the tracking cookie gets one (client address and the time in
		/// microseconds), in the Netscape form (expires=) or the RFC 2109/2965 one (max-age=,
		/// Set-Cookie2 for 2965).
		/// </summary>
		public Core.Verdict Evaluate(Core.IRequestContext context) {
			string cookies = context.Request.Headers["Cookie"];
			// The cookie is added only when tracking is on and no cookie of that name was sent.
			if (!Tracking || (cookies != null && namePattern.IsMatch(cookies))) return Verdict.Continue;
			DateTime now = DateTime.UtcNow;
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			// The value is the client address, a dot, and microseconds since 1970-01-01 (ticks
			// divided by 10).
			text.AppendFormat("{0}={1}.{2}; path=/", CookieName, context.Request.UserHostAddress, (now.Ticks - new DateTime(1970, 1, 1).Ticks) / 10);
			// Zero or negative Seconds adds no lifetime attribute, which leaves a session cookie.
			if (Seconds > 0) {
				// Max-age drops fractions, so 90.7 becomes 90.
				if (Format == ErrorLevel.Rfc2109 || Format == ErrorLevel.Rfc2965) text.AppendFormat("; max-age={0}", (long)Seconds);
				else text.Append(now.AddSeconds(Seconds).ToString("'; expires='ddd, dd-MMM-yy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));
			}
			if (!string.IsNullOrEmpty(Domain)) text.AppendFormat("; domain={0}", Domain);
			if (Format == ErrorLevel.Rfc2965) text.Append("; version=1");
			// Only RFC 2965 uses Set-Cookie2, with version=1 added above.
			context.Response.AppendHeader(Format == ErrorLevel.Rfc2965 ? "Set-Cookie2" : "Set-Cookie", text.ToString());
			return Verdict.Continue;
		}
		/// <summary>
		/// Kept in step with cookieName by BuildNamePattern.
		/// </summary>
		private Regex namePattern;
		private readonly DoubleBox seconds = new DoubleBox();
		private readonly StringBox domain = new StringBox();
		private readonly ObjectBox format = new ObjectBox(ErrorLevel.None);
		private readonly BoolBox tracking = new BoolBox();
		/// <summary>
		/// The name defaults to "Ape".
		/// </summary>
		private readonly StringBox cookieName = new StringBox(UserTrackModule.ApeName);

		public CookieTrackingConfig() {
			// Builds the pattern for the default name, so Evaluate has one even if CookieName is
			// never set.
			BuildNamePattern();
		}

		public double Seconds {
			get { return seconds.Value; }
			set { seconds.Value = value; }
		}

		public string Domain {
			get { return domain.Value; }
			set { domain.Value = value; }
		}

		public ErrorLevel Format {
			get { return (ErrorLevel)format.Value; }
			set { format.Value = value; }
		}

		public bool Tracking {
			get { return tracking.Value; }
			set { tracking.Value = value; }
		}

		public string CookieName {
			get { return cookieName.Value; }
			set {
				cookieName.Value = value;
				// Each new name rebuilds the pattern.
				BuildNamePattern();
			}
		}

		public Regex NamePattern {
			get { return namePattern; }
			set { namePattern = value; }
		}

		public void Attach(IPolicy policy) {
			// Unlike DigestAuthContext, a policy of another type makes this cast throw.
			CookieTrackingConfig other = (CookieTrackingConfig)policy;
			seconds.CopyFrom(other.seconds);
			domain.CopyFrom(other.domain);
			format.CopyFrom(other.format);
			tracking.CopyFrom(other.tracking);
			cookieName.CopyFrom(other.cookieName);
			// The pattern is taken from the other config only when that config set a name.
			if (other.cookieName.IsSet) {
				namePattern = other.namePattern;
			}
		}

		public override string ToString() {
			return UserTrackModule.ModuleName;
		}

		private void BuildNamePattern() {
			string pattern = string.Format(UserTrackModule.CookiePattern, cookieName);
			try {
				// An invalid pattern surfaces as RegexCompileException, which carries the pattern
				// text.
				namePattern = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			} catch (ArgumentException e) {
				throw new RegexCompileException(pattern, e);
			}
		}
	}
}
