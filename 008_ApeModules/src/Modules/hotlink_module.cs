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
			// Not in the first commit: written with the module.
			public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit) { throw new System.NotImplementedException(); }

			internal const string SignatureKey = "HOTLINKBLOCKER_SIGNATURE";
			internal const string ModuleName = "HotlinkBlocker";
			/// <summary>
			/// 3600 sec = 1 hour
			/// </summary>
			internal const int SignatureLifetime = 3600;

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
			string Core.IRuleSet.ModuleName { get { return ModuleTag; } }
			public string SourceFile { get { return "mudules/mod_hotlink.c"; } }
			public Core.CachePolicyFlags Kind { get { return Core.CachePolicyFlags.Connection; } }

			public static IFreezeHandler ProtectHandler { get { return protectHandler; } }
			public static IFreezeHandler AllowHandler { get { return allowHandler; } }
			public static IFreezeHandler DenyHandler { get { return denyHandler; } }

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
			public static string GetSignature() {
				if (null == signature)
					signature = Guid.NewGuid().ToString();
				return signature;
			}

			private static readonly IFreezeHandler protectHandler = new QueryStringMatcher();
			private static readonly IFreezeHandler allowHandler = new NoOpDirective();
			private static readonly IFreezeHandler denyHandler = new RequestPathRewriter();

			private static int AddressToInt32(string address) {
				IPAddress ip = IPAddress.Parse(address);
				byte[] bytes = ip.GetAddressBytes();
				return BitConverter.ToInt32(bytes, 0);
			}

			public static long ClientAddressOf(Core.IRequestContext context, bool involveIp) {
				if (involveIp) {
					string address = context.GetServerVariable("REMOTE_ADDR");

					long value = AddressToInt32(address);
					return value;
				}
				return 0;
			}

			public static byte[] ComputeHash2(string text) {
				MD5 md5 = new MD5CryptoServiceProvider();
				byte[] hash = md5.ComputeHash(Encoding.ASCII.GetBytes(text));

				return hash;
			}
			
			public static readonly ContentTypeFilter defaultHandler = new ContentTypeFilter();
		} 


		internal partial class HotlinkContext : Core.IPolicy {
			// Not in the first commit: written with the module.
			public string Describe(bool html) { throw new System.NotImplementedException(); }
			public Core.Verdict Evaluate(Core.IRequestContext context) { throw new System.NotImplementedException(); }

			private readonly List<IFreezeFilter> rules = new List<IFreezeFilter>();
			public List<IFreezeFilter> Rules { get { return rules; } }
			private readonly List<ProtectRule> protections = new List<ProtectRule>();
			public List<ProtectRule> Protections { get { return protections; } }

			private readonly Http.StringBox signature = new Http.StringBox(HotlinkModule.GetSignature());
			public string Signature { get { return ((string)signature); } set { signature.Value = value; } }
			private readonly Http.IntBox expiration = new Http.IntBox(HotlinkModule.SignatureLifetime);
			public int Expiration { get { return ((int)expiration); } set { expiration.Value = value; } }
			private readonly Http.BoolBox involveIp = new Http.BoolBox(true);
			public bool InvolveIp { get { return ((bool)involveIp); } set { involveIp.Value = value; } }


			public void Attach(Core.IPolicy parent) {
				HotlinkContext other = (HotlinkContext)parent;
				if (0 != other.rules.Count) {
					rules.AddRange(other.rules);
				}
				if (0 != other.protections.Count) {
					protections.AddRange(other.protections);
				}

				signature.CopyFrom(other.signature);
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

			private IFreezeHandler handler;

			private string parameter;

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

			public ProtectRule(Http.StringBox signatureValue, Http.IntBox expiresValue, Http.BoolBox involveIpValue) {
				secret = new Http.StringBox(((string)signatureValue));
				expires = new Http.IntBox(((int)expiresValue));
				involveIp = new Http.BoolBox(((bool)involveIpValue));
			}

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

			public Core.Verdict Execute(Core.IRequestContext context, List<IFreezeFilter> rules) {

				if (null != handler) {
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
							PassThrough(context);
						}
					}

				}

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
		}
}
