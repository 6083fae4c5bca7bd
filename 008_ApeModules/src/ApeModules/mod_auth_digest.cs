using System;
using System.Collections.Generic;
using System.Web;
using Core;
using Http;

namespace ApeModules {
	internal class DigestAuthModule : IRuleSet {
		// Not in the first commit: written with the module.
		public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit) { throw new System.NotImplementedException(); }
		private const CachePolicyFlags ModuleKind = CachePolicyFlags.Request;
		public const int DefaultTimeout = 300;

		public static readonly string ModuleName = "auth_digest_module";
		public static readonly string AuthScheme = "Digest";
		public static char[] ValueSeparator = new char[] { '=' };
		public static readonly string SchemeLower = "digest";

		private readonly ApeOption[] directives = new ApeOption[] {
			new ApeOption("AuthDigestAlgorithm", ContentCategory.Single, FileAccessFlags.Directory | FileAccessFlags.Htaccess, Talvotra.Ape.EAllowOverride.AuthConfig, "Selects the algorithm used to calculate the challenge and response hashes in digest authentication"),
			new ApeOption("AuthDigestDomain", ContentCategory.Multiple, FileAccessFlags.Directory | FileAccessFlags.Htaccess, Talvotra.Ape.EAllowOverride.AuthConfig, "Specifies URIs that are in the same protection space for digest authentication"),
			new ApeOption("AuthDigestNcCheck", ContentCategory.Single, FileAccessFlags.ServerConfig, Talvotra.Ape.EAllowOverride.AuthConfig, "Enables or disables checking of the nonce-count sent by the server"),
			new ApeOption("AuthDigestNonceFormat", ContentCategory.Single, FileAccessFlags.Directory | FileAccessFlags.Htaccess, Talvotra.Ape.EAllowOverride.AuthConfig, "Determines how the nonce is generated"),
			new ApeOption("AuthDigestNonceLifetime", ContentCategory.Single, FileAccessFlags.Directory | FileAccessFlags.Htaccess, Talvotra.Ape.EAllowOverride.AuthConfig, "Defines how long the server nonce is valid"),
			new ApeOption("AuthDigestProvider", ContentCategory.Multiple, FileAccessFlags.Directory | FileAccessFlags.Htaccess, Talvotra.Ape.EAllowOverride.AuthConfig, "Sets the authentication provider(s) for this location"),
			new ApeOption("AuthDigestQop", ContentCategory.Multiple, FileAccessFlags.Directory | FileAccessFlags.Htaccess, Talvotra.Ape.EAllowOverride.AuthConfig, "Determines the quality of protection to use in digest authentication"),
			new ApeOption("AuthDigestShmemSize", ContentCategory.Single, FileAccessFlags.ServerConfig, Talvotra.Ape.EAllowOverride.AuthConfig, "Specifies the amount of shared memory to be allocated for keeping track of clients")
		};
		private readonly string sourceFile = "modules/mod_auth_digest.c";

		public ApeOption[] Directives {
			get { return directives; }
		}

		public CachePolicyFlags Kind {
			get { return ModuleKind; }
		}

		string IRuleSet.ModuleName {
			get { return ModuleName; }
		}

		public string SourceFile {
			get { return sourceFile; }
		}

		public override string ToString() {
			return ModuleName;
		}

		/// <summary>
		/// Each URL context gets a fresh DigestAuthContext; settings arrive through the setters and
		/// Attach.
		/// </summary>
		public IPolicy Build(IUrlContext context) {
			return new DigestAuthContext();
		}
	}

	internal class DigestAuthContext : IPolicy, IModule {
		// Not in the first commit: written with the module.
		public string Describe(bool html) { throw new System.NotImplementedException(); }
		public Core.Verdict Evaluate(Core.IRequestContext context) { throw new System.NotImplementedException(); }
		public static readonly string DefaultFile = "file";

		private BoolBox enabled = new BoolBox(true);
		private List<string> providers = new List<string>();
		private StringBox realm = new StringBox("");
		/// <summary>
		/// Nonce lifetime defaults to DefaultTimeout, 300.
		/// </summary>
		private IntBox nonceLifetime = new IntBox(DigestAuthModule.DefaultTimeout);
		private readonly List<string> allowed = new List<string>();

		public bool IsEnabled {
			get { return enabled; }
		}

		public void AddRealm(string name) {
			providers.Add(name);
		}

		public List<string> GetRealms() {
			// With no AuthDigestProvider configured, the "file" provider is added on first read;
			// this mutates the list, so later calls see it as configured.
			if (providers.Count == 0) {
				providers.Add(DefaultFile);
			}
			return providers;
		}

		public string Realm {
			get { return realm; }
			set { realm.Value = value; }
		}

		public int NonceLifetime {
			get { return nonceLifetime; }
			set { nonceLifetime.Value = value; }
		}

		public void AddAllowed(string value) {
			allowed.Add(value);
		}

		public void Attach(IPolicy policy) {
			DigestAuthContext other = policy as DigestAuthContext;
			// A policy of any other type is ignored, so merging never fails on a mismatched
			// module.
			if (other == null) {
				return;
			}
			// Boxed values copy from the other context; whether unset values override is decided
			// by the box types.
			enabled.CopyFrom(other.enabled);
			realm.CopyFrom(other.realm);
			nonceLifetime.CopyFrom(other.nonceLifetime);
			// Providers and allowed entries accumulate across merged scopes rather than being
			// replaced, so a parent and a child list both end up present and duplicates are kept.
			providers.AddRange(other.providers);
			allowed.AddRange(other.allowed);
		}

		public override string ToString() {
			return DigestAuthModule.ModuleName;
		}

		private static string GetDigestCredentials(HttpApplication app) {
			string header = app.Request.Headers[AuthConstants.AuthorizationHeader];
			if (string.IsNullOrEmpty(header)) {
				return null;
			}
			// The scheme match ignores case, so "digest" and "DIGEST" are accepted too.
			if (header.StartsWith(DigestAuthModule.AuthScheme, StringComparison.OrdinalIgnoreCase)) {
				// Skips the scheme name plus one separator character, e.g. "Digest username=..."
				// yields "username=...". A header equal to just "Digest" would make the substring
				// start past the end and throw.
				return header.Substring(DigestAuthModule.AuthScheme.Length + 1);
			}
			return null;
		}
	}
}
