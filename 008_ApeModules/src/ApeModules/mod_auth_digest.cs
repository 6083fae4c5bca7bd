/*
 * Configures and enforces HTTP Digest authentication. DigestAuthModule turns directives into a
 * DigestAuthContext, which Build creates for each URL context, and Attach merges another context's
 * settings into it. On each request, Evaluate parses the Authorization header's name=value pairs
 * and checks the realm, the URI and a nonce this server issued. It then asks each configured
 * provider's matcher for the user's hash and compares the MD5 response it recomputes against the
 * one the client sent. Nonces carry their issue time and are signed with a random secret created
 * when the type is initialized, so nonces issued before a restart no longer verify.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Core;
using Http;

namespace ApeModules {
	internal class DigestAuthModule : IRuleSet {
		/// <summary>
		/// Providers, nonce lifetime and domain are kept; the algorithm (MD5) and qop (auth) are the
		/// only ones served; the nonce-count check, nonce format and shared memory size are accepted
		/// and not used.
		/// </summary>
		public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit) {
			// The policy must be the DigestAuthContext returned by Build, or the cast throws.
			DigestAuthContext config = (DigestAuthContext)policy;
			switch (directive) {
				case "authdigestprovider":
					// Each name must be a key of AuthValueMap. The first unknown name returns
					// false, but any names before it have already been added.
					foreach (string provider in arguments) {
						if (!AuthConstants.AuthValueMap.ContainsKey(provider)) return false;
						config.AddRealm(provider);
					}
					return true;
				case "authdigestnoncelifetime":
					// The value is in seconds, as IsNonceValid multiplies it by TicksPerSecond. A
					// non-numeric argument makes int.Parse throw.
					config.NonceLifetime = int.Parse(arguments[0]);
					return true;
				case "authdigestdomain":
					foreach (string uri in arguments) config.AddAllowed(uri);
					return true;
				case "authdigestalgorithm":
					// Only MD5 is accepted, in any case, and nothing is stored.
					return string.Compare(arguments[0], "MD5", true) == 0;
				case "authdigestqop":
					// Both "auth" and "none" pass, but the challenge always offers qop="auth".
					foreach (string qop in arguments) if (qop != "auth" && qop != "none") return false;
					return true;
				case "authdigestnccheck":
				case "authdigestnonceformat":
				case "authdigestshmemsize":
					return true;
			}
			// Unknown directives are rejected.
			return false;
		}
		private const CachePolicyFlags ModuleKind = CachePolicyFlags.Request;
		/// <summary>
		/// Default nonce lifetime in seconds, which seeds the nonceLifetime box.
		/// </summary>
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
		/// Each call returns a new context with defaults, which HandleDirective then fills.
		/// </summary>
		public IPolicy Build(IUrlContext context) {
			return new DigestAuthContext();
		}
	}

	internal class DigestAuthContext : IPolicy, IModule {
		/// <summary>
		/// The html flag has no effect here: only the providers and the nonce lifetime are listed,
		/// as plain text.
		/// </summary>
		public string Describe(bool html) {
			return "AuthDigestProvider " + string.Join(" ", providers.ToArray()) + Environment.NewLine
				+ "AuthDigestNonceLifetime " + NonceLifetime + Environment.NewLine;
		}

		/// <summary>
		/// With AuthType Digest and requirements in force: 401 with a challenge until the
		/// Authorization header holds a response for this realm and URI, on an unexpired nonce of
		/// this server, that matches the provider's user:realm hash.
		/// </summary>
		public Core.Verdict Evaluate(Core.IRequestContext context) {
			Ape.Web.RequestContext request = (Ape.Web.RequestContext)context;
			// The request is left to other modules unless the context root is "digest" (in any
			// case) and authentication is required.
			if (string.Compare(request.Primary.LoadedModule.ContextRoot, DigestAuthModule.SchemeLower, true) != 0
				|| !AuthConstants.IsAuthRequired(request)) return Verdict.Continue;
			// Null means there is no Authorization header or it does not use the Digest scheme.
			string credentials = GetDigestCredentials(request.Application2);
			if (credentials == null) return AuthConstants.Unauthorized(request);
			Dictionary<string, string> values = new Dictionary<string, string>();
			// Each pair is a word key and either a quoted value or an unquoted run up to a comma
			// or whitespace. Keys are lowercased and a later duplicate overwrites an earlier one,
			// so username="bob", nc=00000001 gives username→bob and nc→00000001.
			foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(credentials, @"(\w+)\s*=\s*(?:""([^""]*)""|([^,\s]*))"))
				values[m.Groups[1].Value.ToLowerInvariant()] = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
			string user, nonce, uri, response, realmValue, ha1;
			values.TryGetValue("username", out user);
			values.TryGetValue("nonce", out nonce);
			values.TryGetValue("uri", out uri);
			values.TryGetValue("response", out response);
			values.TryGetValue("realm", out realmValue);
			// The realm must equal the module alias used in the challenge, and the uri must equal
			// RawUrl exactly.
			if (user == null || nonce == null || uri == null || response == null || realmValue != request.Primary.LoadedModule.Alias
				|| uri != context.Request.RawUrl) {
				context.Log(Talvotra.Ape.ELogLevel.Error, this, "Digest: invalid Authorization header for {0}", context.Request.RawUrl);
				return AuthConstants.Unauthorized(request);
			}
			// For a forged or expired nonce, the code answers 401 itself with stale=true and a
			// fresh nonce, then returns Done instead of going through Unauthorized.
			if (!IsNonceValid(nonce, realmValue)) {
				request.EndWithError(401, "");
				Challenge(request, true);
				return Verdict.Done;
			}
			ResultCode found = ResultCode.NotFound;
			ha1 = null;
			// Providers are tried in order and the first Found or Success stops the loop. Names
			// missing from AuthValueMap, and nodes that are not IMatcher, are skipped.
			foreach (string provider in GetRealms()) {
				string module;
				IMatcher matcher = AuthConstants.AuthValueMap.TryGetValue(provider, out module) ? request.Primary.GetNode(module) as IMatcher : null;
				if (matcher == null) continue;
				found = matcher.TryMatch(context, user, realmValue, out ha1);
				if (found == ResultCode.Found || found == ResultCode.Success) break;
			}
			// This also covers the case where no provider yielded a matcher, since found then
			// stays NotFound.
			if (found != ResultCode.Found && found != ResultCode.Success) {
				context.Log(Talvotra.Ape.ELogLevel.Error, this, "Digest: user `{0}' in realm `{1}' not found: {2}", user, realmValue, uri);
				return AuthConstants.Unauthorized(request);
			}
			// HA2 uses the header's uri, which the earlier check made equal to RawUrl.
			string ha2 = Md5Hex(context.Request.HttpMethod + ":" + uri);
			string qop, nc, cnonce;
			values.TryGetValue("qop", out qop);
			values.TryGetValue("nc", out nc);
			values.TryGetValue("cnonce", out cnonce);
			// With qop, the hash is MD5(ha1:nonce:nc:cnonce:qop:ha2). Without it, the hash is
			// MD5(ha1:nonce:ha2). A missing nc or cnonce joins as an empty string.
			string expected = qop == null ? Md5Hex(ha1 + ":" + nonce + ":" + ha2)
				: Md5Hex(ha1 + ":" + nonce + ":" + nc + ":" + cnonce + ":" + qop + ":" + ha2);
			if (expected != response) {
				context.Log(Talvotra.Ape.ELogLevel.Error, this, "Digest: user {0}: password mismatch: {1}", user, uri);
				// The failed username is stored for later stages before the 401.
				request.ContextItems[AuthConstants.AuthFailedUsernameKey] = user;
				return AuthConstants.Unauthorized(request);
			}
			// On success, the authenticated user is published in ContextItems.
			request.ContextItems[AuthConstants.AuthUsernameKey] = user;
			return Verdict.Continue;
		}

		/// <summary>
		/// Created once when the type is initialized, so nonces verify only within the same
		/// process.
		/// </summary>
		private static readonly string Secret = Guid.NewGuid().ToString("N");

		/// <summary>The nonce: its time and a hash of the time, realm and this server's secret.</summary>
		private static string MakeNonce(long time, string realm) {
			// The prefix is the time in hex, but the hash input uses the time in decimal. For time
			// 255, the nonce is "ff" followed by the 32-character MD5 of "255:realm:secret".
			return time.ToString("x") + Md5Hex(time + ":" + realm + ":" + Secret);
		}

		private bool IsNonceValid(string nonce, string realm) {
			long time;
			// The last 32 characters are the hash and the rest must parse as hex time. A nonce of
			// 32 characters or fewer has no time part and is rejected.
			if (nonce.Length <= 32 || !long.TryParse(nonce.Substring(0, nonce.Length - 32), System.Globalization.NumberStyles.HexNumber, null, out time)) return false;
			// The whole nonce must be rebuilt exactly, and its age in ticks must be below the
			// lifetime times 10,000,000. With the default of 300, that is 3,000,000,000 ticks.
			return nonce == MakeNonce(time, realm) && DateTime.UtcNow.Ticks - time < TimeSpan.TicksPerSecond * NonceLifetime;
		}

		private static string Md5Hex(string text) {
			byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(text));
			// "AB-CD-…" becomes 32 lowercase hex characters, which is the length IsNonceValid
			// strips off.
			return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
		}

		/// <summary>
		/// Each challenge gets a nonce stamped with the current time and the alias as realm. The
		/// domain list is added only if AuthDigestDomain gave any URIs.
		/// </summary>
		public void Challenge(Ape.Web.RequestContext request, bool stale) {
			string realmName = request.Primary.LoadedModule.Alias;
			string header = DigestAuthModule.AuthScheme + " realm=\"" + realmName + "\", nonce=\"" + MakeNonce(DateTime.UtcNow.Ticks, realmName)
				+ "\", algorithm=MD5, qop=\"auth\"";
			if (allowed.Count > 0) header += ", domain=\"" + string.Join(" ", allowed.ToArray()) + "\"";
			if (stale) header += ", stale=true";
			request.Response.AddHeader(AuthConstants.AuthenticateHeader, header);
		}
		/// <summary>
		/// Provider used when none is configured.
		/// </summary>
		public static readonly string DefaultFile = "file";

		private BoolBox enabled = new BoolBox(true);
		private List<string> providers = new List<string>();
		private StringBox realm = new StringBox("");
		private IntBox nonceLifetime = new IntBox(DigestAuthModule.DefaultTimeout);
		private readonly List<string> allowed = new List<string>();

		public bool IsEnabled {
			get { return enabled; }
		}

		public void AddRealm(string name) {
			providers.Add(name);
		}

		public List<string> GetRealms() {
			// The first call with no providers adds "file" to the list itself, so later AddRealm
			// or Attach calls append after it.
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

		/// <summary>
		/// A policy of another type is ignored. The provider and domain lists are appended rather
		/// than replaced, so repeated merges keep duplicates.
		/// </summary>
		public void Attach(IPolicy policy) {
			DigestAuthContext other = policy as DigestAuthContext;
			if (other == null) {
				return;
			}
			enabled.CopyFrom(other.enabled);
			realm.CopyFrom(other.realm);
			nonceLifetime.CopyFrom(other.nonceLifetime);
			providers.AddRange(other.providers);
			allowed.AddRange(other.allowed);
		}

		public override string ToString() {
			return DigestAuthModule.ModuleName;
		}

		/// <summary>
		/// Returns the text after the scheme name and one separator character, so "Digest
		/// username=…" gives "username=…". It returns null when the header is absent, empty or uses
		/// another scheme.
		/// </summary>
		private static string GetDigestCredentials(HttpApplication app) {
			string header = app.Request.Headers[AuthConstants.AuthorizationHeader];
			if (string.IsNullOrEmpty(header)) {
				return null;
			}
			if (header.StartsWith(DigestAuthModule.AuthScheme, StringComparison.OrdinalIgnoreCase)) {
				return header.Substring(DigestAuthModule.AuthScheme.Length + 1);
			}
			return null;
		}
	}
}
