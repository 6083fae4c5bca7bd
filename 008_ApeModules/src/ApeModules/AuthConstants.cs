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
			AuthHeaderMap[nn.dff] = nn.dfe;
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
	}
}
