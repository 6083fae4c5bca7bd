/*
 * Protects locations against hotlinking by means of signed links. Directives fill a HotlinkContext
 * for each location. On each request, HotlinkContext.Evaluate stores that context in
 * HttpContext.Items, prepares the handlers and hands the request to the first ProtectRule whose
 * pattern matches the path. The rule's handler checks the signature; when that check fails, the
 * allow/deny rules decide whether the handler's protection runs. The output filters registered in
 * the HotlinkModule constructor read the stored context back to sign links; a signature is the hex
 * expiry time followed by the MD5 of secret, time and client address.
 */
namespace Modules {
		using System;
		using System.Collections.Generic;
        using System.Net;
        using System.Security.Cryptography;
        using System.Text;
        using System.Text.RegularExpressions;
        using Talvotra.Ape;

        /// <summary>
		/// hotlink_module - hotlinking protection module
		///
		/// These are the configuration directives:
		/// 
		/// HotlinkProtect
		/// HotlinkAllow Referer "<regexp of allowed referers>"
		/// HotlinkAllow Agent "<regexp of allowed user-agents>"
		/// HotlinkDeny Referer "<regexp of banned referers>"
		/// HotlinkDeny Agent "<regexp of banned user-agents>"
		/// HotlinkSignature <signature string>
		/// HotlinkExpires <number of seconds>
		/// HotlinkInvolveIP On|Off
		///  </summary>
		internal partial class HotlinkModule : Core.IRuleSet {
			/// <summary>
			/// Registers the link-signing output filters (hotlink, hotlinksimple).
			/// </summary>
			public HotlinkModule(Ape.Web.RequestContext2 owner) {
				// Both tags map to the one shared static ContentTypeFilter.
				owner.SetEntry(BaseTag, defaultHandler);
				owner.SetEntry(SimpleTag, defaultHandler);
			}

			/// <summary>
			/// HotlinkProtect location-regex [Param|Path|None]; HotlinkAllow/HotlinkDeny Referer|Agent|IP value.
			/// </summary>
			public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit) {
				// The policy is one built by Build, so the cast holds; names are matched in lower
				// case, and false comes back for unknown names or bad arguments.
				HotlinkContext config = (HotlinkContext)policy;
				switch (directive) {
					case "hotlinkprotect":
						// The method defaults to param. The rule takes the signature, expiry and
						// IP settings current at this point, so HotlinkSignature, HotlinkExpires
						// and HotlinkInvolveIP must come before HotlinkProtect to affect it.
						return config.AddProtection(arguments[0], arguments.Count > 1 ? arguments[1] : "param");
					case "hotlinkallow":
					case "hotlinkdeny":
						if (arguments.Count != 2) return false;
						bool allow = directive == "hotlinkallow";
						IFreezeFilter rule;
						switch (arguments[0].ToLowerInvariant()) {
							case "referer": rule = new RefererRule(allow, arguments[1]); break;
							case "agent": rule = new AgentRule(allow, arguments[1]); break;
							case "ip": rule = new HotlinkRule(allow, arguments[1]); break;
							default: return false;
						}
						// For Referer and Agent rules IsActive compiles the pattern; a rule that
						// fails it is not added and the directive is rejected.
						if (!rule.IsActive()) return false;
						config.Rules.Add(rule);
						return true;
					case "hotlinksignature":
						config.Signature = arguments[0];
						return true;
					case "hotlinkexpires":
						// int.Parse throws on a non-numeric value rather than returning false.
						config.Expiration = int.Parse(arguments[0]);
						return true;
					case "hotlinkinvolveip":
						// Any value other than On, in any letter case, leaves the address out.
						config.InvolveIp = string.Compare(arguments[0], "on", true) == 0;
						return true;
				}
				return false;
			}

			/// <summary>
			/// A signature valid for the given seconds: the expiry time (hex) and the MD5 of the
			/// secret, the expiry and the client address.
			/// </summary>
			internal static string Sign(string secret, int expires, long address) {
				// Seconds since the Unix epoch plus the lifetime, written as lower-case hex: with
				// now at 1000 and expires 3600 the time is 4600, written 11f8.
				string time = ((long)(DateTime.UtcNow - Epoch).TotalSeconds + expires).ToString("x");
				return time + Hash(secret, time, address);
			}

			private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

			private static string Hash(string secret, string time, long address) {
				// MD5 gives 16 bytes, so the result is always 32 lower-case hex characters. The
				// address is appended as decimal text, for example secret + "11f8" + "0" when the
				// IP is not involved.
				return BitConverter.ToString(ComputeHash2(secret + time + address)).Replace("-", "").ToLowerInvariant();
			}

			/// <summary>
			/// The replacement of the simple filter: every link gets the request's signature parameter.
			/// </summary>
			internal static string SignedLinkReplacement(Core.IRequestContext context) {
				HotlinkContext config = HotlinkContext.Of(context);
				// $0 replaces a match with itself, which leaves links untouched when Evaluate has
				// stored no configuration for this request.
				if (config == null) return "$0";
				// Groups 1 and 2 of the match are kept, and the LogPrefix parameter is added after
				// a '?'.
				return "$1$2?" + LogPrefix + "=" + Sign(config.Signature, config.Expiration, ClientAddressOf(context, config.InvolveIp));
			}

			/// <summary>
			/// True for a signature of the secret and address that has not expired.
			/// </summary>
			internal static bool IsValidSignature(string host, long policy, int rule, string value) {
				// The last 32 characters are the hash, so a value of 32 characters or fewer has no
				// room for a time. For 11f8 followed by 32 hex characters, time is 11f8 and the
				// expiry is 4600.
				if (string.IsNullOrEmpty(value) || value.Length <= 32) return false;
				string time = value.Substring(0, value.Length - 32);
				long expiry;
				if (!long.TryParse(time, System.Globalization.NumberStyles.HexNumber, null, out expiry)) return false;
				// The hash is rebuilt from host as the secret, the time text as given and policy
				// as the address; rule is not read. An expiry equal to the current second still
				// passes.
				return expiry >= (long)(DateTime.UtcNow - Epoch).TotalSeconds && Hash(host, time, policy) == value.Substring(time.Length);
			}

			/// <summary>
			/// Key under which Evaluate stores the HotlinkContext in HttpContext.Items and Of reads
			/// it back.
			/// </summary>
			internal const string SignatureKey = "HOTLINKBLOCKER_SIGNATURE";
			internal const string ModuleName = "HotlinkBlocker";
			/// <summary>
			/// 3600 sec = 1 hour
			/// </summary>
			internal const int SignatureLifetime = 3600;

			/// <summary>
			/// Each entry gives the directive name, its argument shape, where it may appear, its
			/// override class and its help text.
			/// </summary>
			private readonly Core.ApeOption[] directives = {
				// Directive Name			Directive Args	Location					Description
				// ------------------------ --------------- ------------------------ --------------
				new Core.ApeOption("HotlinkProtect", Core.ContentCategory.String2, Core.FileAccessFlags.All, EAllowOverride.FileInfo, "Enables protection for specific location with specific method"),
				new Core.ApeOption("HotlinkAllow", Core.ContentCategory.String1, Core.FileAccessFlags.All, EAllowOverride.FileInfo, "White lists requests based on different criteria, like Referrer, User-Agent or IP"),
				new Core.ApeOption("HotlinkDeny", Core.ContentCategory.String1, Core.FileAccessFlags.All, EAllowOverride.FileInfo, "Black lists requests based on different criteria, like Referrer, User-Agent or IP"),
				new Core.ApeOption("HotlinkSignature", Core.ContentCategory.String, Core.FileAccessFlags.All, EAllowOverride.FileInfo, "Specifies the secret phrase or password to be used for signature encryption"),
				new Core.ApeOption("HotlinkExpires", Core.ContentCategory.String, Core.FileAccessFlags.All, EAllowOverride.FileInfo, "Sets the time of signature validity"),
				new Core.ApeOption("HotlinkInvolveIP", Core.ContentCategory.Boolean, Core.FileAccessFlags.All, EAllowOverride.FileInfo, "Enables usage of client IP for signature generation"),
			};

			public Core.ApeOption[] Directives { get { return directives; } }
			/// <summary>
			/// The interface name is ModuleTag, while the ModuleName constant is the source name
			/// written in log entries.
			/// </summary>
			string Core.IRuleSet.ModuleName { get { return ModuleTag; } }
			public string SourceFile { get { return "mudules/mod_hotlink.c"; } }
			public Core.CachePolicyFlags Kind { get { return Core.CachePolicyFlags.Connection; } }

			public static IFreezeHandler ProtectHandler { get { return protectHandler; } }
			public static IFreezeHandler AllowHandler { get { return allowHandler; } }
			public static IFreezeHandler DenyHandler { get { return denyHandler; } }

			/// <summary>
			/// A fresh context with the defaults; Attach later merges a parent's settings into it.
			/// </summary>
			public Core.IPolicy Build(Core.IUrlContext context) {
				return new HotlinkContext();
			}


			public static string ModuleTag = "hotlink_module";
			public static string SimpleTag = "hotlinksimple";
			public static string BaseTag = "hotlink";
			public static string ModTag = "mod_hotlink";
			public static string SimpleModTag = "mod_hotlink_simple";
			public static string MimeModTag = "mod_hotlink_mime";
			/// <summary>
			/// Abbreviated parameter signature
			/// </summary>
			public static string LogPrefix = "HLB";

			private static string signature;
			/// <summary>
			/// Default secret for contexts without HotlinkSignature: a random GUID made on first
			/// use and kept for the whole process, so signatures made with it do not survive a
			/// restart.
			/// </summary>
			public static string GetSignature() {
				if (null == signature)
					signature = Guid.NewGuid().ToString();
				return signature;
			}

			/// <summary>
			/// Configure maps param to protectHandler, path to denyHandler and none to
			/// allowHandler; SignLink tells the methods apart by comparing these instances.
			/// </summary>
			private static readonly IFreezeHandler protectHandler = new QueryStringMatcher();
			private static readonly IFreezeHandler allowHandler = new NoOpDirective();
			private static readonly IFreezeHandler denyHandler = new RequestPathRewriter();

			/// <summary>
			/// Takes the first four bytes of the parsed address in machine byte order, which is all
			/// of an IPv4 address; IPAddress.Parse throws on text that is not an address.
			/// </summary>
			private static int AddressToInt32(string address) {
				IPAddress ip = IPAddress.Parse(address);
				byte[] bytes = ip.GetAddressBytes();
				return BitConverter.ToInt32(bytes, 0);
			}

			/// <summary>
			/// Returns zero when the IP is not involved, so the signature then depends only on
			/// secret and time.
			/// </summary>
			public static long ClientAddressOf(Core.IRequestContext context, bool involveIp) {
				if (involveIp) {
					string address = context.GetServerVariable("REMOTE_ADDR");

					long value = AddressToInt32(address);
					return value;
				}
				return 0;
			}

			/// <summary>
			/// Characters outside ASCII become '?' before hashing.
			/// </summary>
			public static byte[] ComputeHash2(string text) {
				MD5 md5 = new MD5CryptoServiceProvider();
				byte[] hash = md5.ComputeHash(Encoding.ASCII.GetBytes(text));

				return hash;
			}
			
			public static readonly ContentTypeFilter defaultHandler = new ContentTypeFilter();
		} 


		internal partial class HotlinkContext : Core.IPolicy {
			/// <summary>
			/// Lists the protections, then the rules, then the expiry and IP settings; the secret
			/// is not printed.
			/// </summary>
			public string Describe(bool html) {
				StringBuilder text = new StringBuilder();
				foreach (ProtectRule protection in protections) text.AppendLine(protection.Describe());
				foreach (IFreezeFilter rule in rules) text.AppendLine(rule.GetDescription());
				text.AppendLine("HotlinkExpires " + Expiration);
				text.AppendLine("HotlinkInvolveIP " + (InvolveIp ? "On" : "Off"));
				return html ? System.Web.HttpUtility.HtmlEncode(text.ToString()).Replace("\n", "<br/>") : text.ToString();
			}

			/// <summary>
			/// Leaves this configuration for the link filter and asks for it; a request for a
			/// protected location must carry a valid signature or pass the allow/deny rules.
			/// </summary>
			public Core.Verdict Evaluate(Core.IRequestContext context) {
				// Stored before any early return, so the link filters find the configuration even
				// where nothing is protected.
				System.Web.HttpContext.Current.Items[HotlinkModule.SignatureKey] = this;
				if (protections.Count == 0) return Core.Verdict.Continue;
				((Ape.Web.RequestContext)context).Session.Exists(HotlinkModule.BaseTag);
				// Every protection's handler is prepared, not only the one that will match.
				foreach (ProtectRule protection in protections) protection.Handler.Prepare(context);
				string path = context.Request.Path;
				// Only the first matching protection decides, so the order of HotlinkProtect
				// directives matters.
				foreach (ProtectRule protection in protections) {
					if (protection.Matches(path)) return protection.Execute(context, rules);
				}
				return Core.Verdict.Continue;
			}

			/// <summary>
			/// The configuration Evaluate left for the request, or null.
			/// </summary>
			internal static HotlinkContext Of(Core.IRequestContext context) {
				// Null outside an HTTP request, or when Evaluate has not run for it.
				return System.Web.HttpContext.Current == null ? null : System.Web.HttpContext.Current.Items[HotlinkModule.SignatureKey] as HotlinkContext;
			}

			/// <summary>
			/// HotlinkProtect: the rule takes the signature settings made so far.
			/// </summary>
			public bool AddProtection(string location, string method) {
				ProtectRule protection = new ProtectRule(signature, expiration, involveIp);
				if (!protection.Configure(location, method)) return false;
				protections.Add(protection);
				return true;
			}

			private readonly List<IFreezeFilter> rules = new List<IFreezeFilter>();
			public List<IFreezeFilter> Rules { get { return rules; } }
			private readonly List<ProtectRule> protections = new List<ProtectRule>();
			public List<ProtectRule> Protections { get { return protections; } }

			/// <summary>
			/// Defaults: the process-wide GUID secret, a 3600-second lifetime, and the client
			/// address included.
			/// </summary>
			private readonly Http.StringBox signature = new Http.StringBox(HotlinkModule.GetSignature());
			public string Signature { get { return ((string)signature); } set { signature.Value = value; } }
			private readonly Http.IntBox expiration = new Http.IntBox(HotlinkModule.SignatureLifetime);
			public int Expiration { get { return ((int)expiration); } set { expiration.Value = value; } }
			private readonly Http.BoolBox involveIp = new Http.BoolBox(true);
			public bool InvolveIp { get { return ((bool)involveIp); } set { involveIp.Value = value; } }


			/// <summary>
			/// The parent's rules and protections are appended after this context's own, so its own
			/// come first both in ShouldProtect and in the path match. The three settings are
			/// passed to CopyFrom on this context's boxes.
			/// </summary>
			public void Attach(Core.IPolicy parent) {
				HotlinkContext other = (HotlinkContext)parent;
				if (0 != other.rules.Count) {
					rules.AddRange(other.rules);
				}
				if (0 != other.protections.Count) {
					protections.AddRange(other.protections);
				}

				signature.CopyFrom(other.signature);
				expiration.CopyFrom(other.expiration);
				involveIp.CopyFrom(other.involveIp);
			}
		} 

		internal partial class ProtectRule {
			/// <summary>
			/// Protected value
			/// </summary>
			private string location;
			/// <summary>
			/// Protected category
			/// </summary>
			private Urgency mode = Urgency.URI;

			/// <summary>
			/// One of the three shared handlers from HotlinkModule, or null until Configure
			/// succeeds.
			/// </summary>
			private IFreezeHandler handler;

			private string parameter;

			/// <summary>
			/// Name of the signature parameter or path segment; it is LogPrefix unless changed.
			/// </summary>
			private Http.StringBox signatureName = new Http.StringBox(HotlinkModule.LogPrefix);

			private readonly Http.StringBox secret = new Http.StringBox();

			/// <summary>
			/// Expires duration in seconds.
			/// </summary>
			private readonly Http.IntBox expires = new Http.IntBox();

			/// <summary>
			/// Determines whether client IP is included in signature or not.
			/// </summary>
			private readonly Http.BoolBox involveIp = new Http.BoolBox();

			private readonly string arguments;

			/// <summary>
			/// The casts unwrap the given boxes and new boxes hold those values, so later changes
			/// to the context's settings leave this rule as it is.
			/// </summary>
			public ProtectRule(Http.StringBox signatureValue, Http.IntBox expiresValue, Http.BoolBox involveIpValue) {
				secret = new Http.StringBox(((string)signatureValue));
				expires = new Http.IntBox(((int)expiresValue));
				involveIp = new Http.BoolBox(((bool)involveIpValue));
			}

			/// <summary>
			/// Copies the location, handler, mode and parameter, and passes each box to CopyFrom on
			/// this rule's own boxes.
			/// </summary>
			public void CopyFrom(ProtectRule other) {
				location = other.location;
				handler = other.handler;
				mode = other.mode;
				parameter = other.parameter;
				signatureName.CopyFrom(other.signatureName);
				secret.CopyFrom(other.secret);
				expires.CopyFrom(other.expires);
				involveIp.CopyFrom(other.involveIp);
			}

			public string Describe() {
				return string.Format("HotlinkProtect {0} [{1}]", location, arguments);
			}

			public string Location {
				get {
					return location;
				}
			}

			public Urgency Mode {
				get {
					return mode;
				}
			}

			public string Signature {
				get {
					return ((string)signatureName);
				}
			}

			private Regex pattern;

			/// <summary>
			/// The location (a regular expression on the path) and the method: Param (signature in
			/// the query), Path (signature as the first path segment) or None (rules only).
			/// </summary>
			public bool Configure(string location, string method) {
				this.location = location;
				// The match ignores case, and an invalid pattern throws from the Regex
				// constructor. location and pattern stay set even when the method is then
				// rejected.
				pattern = new Regex(location, RegexOptions.IgnoreCase);
				switch (method.ToLowerInvariant()) {
					case "param": handler = HotlinkModule.ProtectHandler; break;
					case "path": handler = HotlinkModule.DenyHandler; break;
					case "none": handler = HotlinkModule.AllowHandler; break;
					default: return false;
				}
				return true;
			}

			/// <summary>
			/// False until Configure has set a pattern.
			/// </summary>
			public bool Matches(string path) {
				return pattern != null && pattern.IsMatch(path);
			}

			public IFreezeHandler Handler {
				get { return handler; }
			}

			/// <summary>
			/// The link with this rule's signature: in the query (Param) or as a path segment before
			/// its file name (Path, root-relative links only), so that its folders' settings still apply.
			/// </summary>
			public string SignLink(Core.IRequestContext context, string link) {
				// Makes a fresh signature on each call from this rule's own secret, lifetime and
				// address setting.
				string value = HotlinkModule.Sign((string)secret, (int)expires, HotlinkModule.ClientAddressOf(context, (bool)involveIp));
				// Appends with '?' or '&' depending on whether a query exists: /a.png?x=1 becomes
				// /a.png?x=1&HLB=<value>.
				if (handler == HotlinkModule.ProtectHandler) return link + (link.IndexOf('?') < 0 ? "?" : "&") + Signature + "=" + value;
				// Inserts before the last '/' ahead of the query or the final character, so
				// /img/a.png becomes /img/HLB=<value>/a.png. Relative links, and links under the
				// none method, come back unchanged.
				if (handler == HotlinkModule.DenyHandler && link.StartsWith("/")) return link.Insert(link.LastIndexOf('/', link.IndexOf('?') < 0 ? link.Length - 1 : link.IndexOf('?')), "/" + Signature + "=" + value);
				return link;
			}

			/// <summary>
			/// The rules decide in order; the first that matches allows or denies. A request no
			/// rule allows is protected.
			/// </summary>
			private bool ShouldProtect(Core.IRequestContext context, List<IFreezeFilter> rules) {
				// A matching rule sets allowed to its own flag and stops the loop. With [Deny
				// Referer evil, Allow Referer .], a referer containing evil is protected and any
				// other is allowed; with no rules, every request is protected.
				bool allowed = false;
				foreach (IFreezeFilter rule in rules) {
					if (rule.TryApply(context, ref allowed)) break;
				}
				return !allowed;
			}

			private void PassThrough(Core.IRequestContext context) {
				context.Log(ELogLevel.debug, HotlinkModule.ModuleName, "{0} allowed by the rules", context.Request.RawUrl);
			}

			public Core.Verdict Execute(Core.IRequestContext context, List<IFreezeFilter> rules) {

				if (null != handler) {
					// Commit comes before the checks and the protection, for every request this
					// rule handles.
					context.Commit();

					// Client IP is acquired
					long address = HotlinkModule.ClientAddressOf(context, ((bool)involveIp));

					// Check if the request has valid signature, date and IP
					if (!handler.Handle(context, ((int)expires), ((string)secret), ((string)signatureName), address)) {
						// Check white and black lists. Hotlink protection won't be enabled if passes tests
						if (ShouldProtect(context, rules)) {
							// Execute protection action
							handler.Protect(context);
						}
						else {
							// Reached only when the signature check failed and a rule allowed the
							// request.
							PassThrough(context);
						}
					}

				}

				// Returns Ok whatever happened, including when no handler is set.
				return Core.Verdict.Ok;
			}
		}

		internal partial class RefererRule : IFreezeFilter {

			private readonly bool allow;

			private readonly string pattern;

			private Regex regex;

			public RefererRule(bool allow, string pattern) {
				this.allow = allow;

				this.pattern = pattern;
			}

			/// <summary>
			/// Tries to compile the regular expression
			/// </summary>
			public bool IsActive() {
				// IsActive must run before TryApply, since regex stays null until it succeeds;
				// HandleDirective calls it before adding the rule.
				try {
					regex = new Regex(pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
				}
				catch (ArgumentException) {
					return false;
				}
				return true;
			}

			public string GetDescription() {
				return string.Format("{0} Referer {1}", (allow ? "HotlinkAllow" : "HotlinkDeny"), pattern);
			}

			public bool TryApply(Core.IRequestContext context, ref bool handled) {
				// A missing Referer header is matched as an empty string, so a pattern like ^$
				// covers direct requests. True means the rule matched and set handled to its allow
				// flag.
				if (!regex.IsMatch(context.Request.Headers["Referer"] ?? "")) return false;
				handled = allow;
				return true;
			}
		}

		internal partial class AgentRule : IFreezeFilter {
			private readonly bool allow;

			private readonly string pattern;

			private Regex regex;

			public AgentRule(bool allow, string pattern) {
				this.allow = allow;

				this.pattern = pattern;
			}

			/// <summary>
			/// Tries to compile the regular expression
			/// </summary>
			public bool IsActive() {
				try {
					regex = new Regex(pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
				}
				catch (ArgumentException) {
					return false;
				}
				return true;
			}

			public string GetDescription() {
				return string.Format("{0} Agent {1}", (allow ? "HotlinkAllow" : "HotlinkDeny"), pattern);
			}

			public bool TryApply(Core.IRequestContext context, ref bool handled) {
				// A missing User-Agent is matched as an empty string; a match sets handled to the
				// allow flag and ends the rule search.
				if (!regex.IsMatch(context.Request.UserAgent ?? "")) return false;
				handled = allow;
				return true;
			}
		}
}
