using System;
using System.Collections.Generic;
using Core;

namespace ApeModules
{
	internal class AuthConstants
	{
		public static readonly string RequireDirective;
		
		public static readonly string AuthUsernameKey;
		
		public static readonly string AuthorizationHeader;
		
		public static readonly string AuthenticateHeader;
		
		public static readonly string AuthFailedUsernameKey;
		
		public static readonly string OnAuthCreateUserKey;
		
		public static readonly string EnablePlaintextPasswordsKey;
		
		public static readonly Dictionary<string, string> AuthHeaderMap;
		
		public static readonly Dictionary<string, string> AuthValueMap;

		/// <summary>
		/// Both maps are filled here once, before any use; later writes from any thread would share
		/// them without locking.
		/// </summary>
		static AuthConstants()
		{
			RequireDirective = "Require";
			AuthUsernameKey = "auth_username";
			AuthorizationHeader = "Authorization";
			AuthenticateHeader = "WWW-Authenticate";
			AuthFailedUsernameKey = "auth_failed_username";
			OnAuthCreateUserKey = "on_auth_create_user";
			EnablePlaintextPasswordsKey = "enable_plaintext_passwords";
			// Keys are compared case-sensitively, so they are expected in lowercase to match
			// ApplyAuthHeader's lowercased scheme.
			AuthHeaderMap = new Dictionary<string, string>();
			AuthHeaderMap[AuthBasicModule.SchemeKeyword] = AuthBasicModule.ModuleIdentifier;
			AuthHeaderMap[DigestAuthModule.SchemeLower] = DigestAuthModule.ModuleName;
			AuthValueMap = new Dictionary<string, string>();
			AuthValueMap[AuthnFileModule.FileKind] = AuthnFileModule.ModuleKey;
			AuthValueMap[mv.cyc] = mv.cyb;
			AuthValueMap[DbdAuthModule.ShortName] = DbdAuthModule.ModuleId;
		}
		
		/// <summary>
		/// A scheme with no entry does nothing; a null scheme throws NullReferenceException.
		/// </summary>
		public static void ApplyAuthHeader(IUrlContext context, string scheme)
		{
			string moduleName;
			if (AuthHeaderMap.TryGetValue(scheme.ToLowerInvariant(), out moduleName))
			{
				// The result of Find is discarded; only the lookup's side effect on the context
				// matters.
				context.Find(moduleName);
			}
		}

		/// <summary>The Require lines of the request's configuration that apply to its method.</summary>
		public static List<string> Requires(Ape.Web.RequestContext request)
		{
			List<string> result = new List<string>();
			int method = Http.HttpResponses.HttpMethods.IndexOf(request.Request.HttpMethod);
			foreach (Ape.Web.KeyValueBox<string, Talvotra.Ape.ELimit> line in request.Primary.LoadedModule.Limits)
				if (method < 0 || ((int)line.Value & (1 << method)) != 0) result.Add(line.Key);
			return result;
		}

		/// <summary>
		/// Whether the user must authenticate: there are requirements, and the host rules do not
		/// settle the request alone (Satisfy any with the host allowed, or Satisfy all with it denied).
		/// </summary>
		public static bool IsAuthRequired(Ape.Web.RequestContext request)
		{
			if (Requires(request).Count == 0) return false;
			AuthzConfig host = request.Primary.GetNode(AuthzModule.ModuleName) as AuthzConfig;
			bool allowed = host == null || host.Allows(request);
			return SatisfyAny(request) ? !allowed : allowed;
		}

		public static bool SatisfyAny(Ape.Web.RequestContext request)
		{
			int method = Http.HttpResponses.HttpMethods.IndexOf(request.Request.HttpMethod);
			return method >= 0 && (bool)request.Primary.LoadedModule.FlagSettings[method];
		}

		/// <summary>The authenticated user of the request, or null.</summary>
		public static string GetUser(Ape.Web.RequestContext request)
		{
			object user;
			request.ContextItems.TryGetValue(AuthUsernameKey, out user);
			return (string)user;
		}

		/// <summary>Answers 401 with the challenge of the AuthType in force.</summary>
		public static Verdict Unauthorized(Ape.Web.RequestContext request)
		{
			Ape.Web.ConfigBlock block = request.Primary;
			IModule auth = null;
			string type;
			if (block.LoadedModule.ContextRoot != null && AuthHeaderMap.TryGetValue(block.LoadedModule.ContextRoot.ToLowerInvariant(), out type))
				auth = block.GetNode(type) as IModule;
			request.EndWithError(401, "");
			if (auth is AuthBasicConfig) ((AuthBasicConfig)auth).Challenge(request);
			else if (auth is DigestAuthContext) ((DigestAuthContext)auth).Challenge(request, false);
			return Verdict.Done;
		}

		/// <summary>
		/// Checks the password of the user with the providers in order; null when no provider
		/// knows the user, else whether the password matches.
		/// </summary>
		public static bool? CheckPassword(Ape.Web.RequestContext request, List<string> providers, string user, string password)
		{
			foreach (string provider in providers)
			{
				string module, hash;
				IMatcher matcher = AuthValueMap.TryGetValue(provider, out module) ? request.Primary.GetNode(module) as IMatcher : null;
				if (matcher == null) continue;
				ResultCode result = matcher.TryMatch(request, user, "", out hash);
				if (result == ResultCode.Found || result == ResultCode.Success)
					return Hashing.PasswordHasher.VerifyPassword(password, hash, request.Store.Has(EnablePlaintextPasswordsKey));
			}
			return null;
		}
	}
}
