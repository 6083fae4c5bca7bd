/*
 * Holds the authentication keywords shared by the auth modules and two lookup tables built once in
 * the static constructor. ModuleNameMap takes a scheme keyword to the module it turns on, and
 * DirectiveMap takes a provider keyword to a provider module. ApplyMappedValue reads only
 * ModuleNameMap.
 */
using System;
using System.Collections.Generic;

using Core;

namespace Modules
{
  internal class AuthConstants
  {
    public static readonly string RequireDirective;
    public static readonly string AuthUsernameKey;
    public static readonly string AuthorizationHeader;
    public static readonly string WwwAuthenticateHeader;
    public static readonly string AuthFailedUsernameKey;
    public static readonly string OnAuthCreateUserKey;
    public static readonly string EnablePlaintextPasswordsKey;
    public static readonly Dictionary<string, string> ModuleNameMap;
    public static readonly Dictionary<string, string> DirectiveMap;

    static AuthConstants()
    {
      RequireDirective = "Require";
      AuthUsernameKey = "auth_username";
      AuthorizationHeader = "Authorization";
      WwwAuthenticateHeader = "WWW-Authenticate";
      AuthFailedUsernameKey = "auth_failed_username";
      OnAuthCreateUserKey = "on_auth_create_user";
      EnablePlaintextPasswordsKey = "enable_plaintext_passwords";

      // Keys are set by indexer, so if two modules share a keyword the later line wins instead of
      // throwing.
      ModuleNameMap = new Dictionary<string, string>();
      ModuleNameMap[AuthBasicModule.ModuleKeyword] = AuthBasicModule.ModuleIdentifier;
      ModuleNameMap[AuthDigestModule.ModuleKeyword] = AuthDigestModule.ModuleIdentifier;

      DirectiveMap = new Dictionary<string, string>();
      DirectiveMap[AuthnFileModule.FileProviderName] = AuthnFileModule.ModuleNameValue;
      DirectiveMap[AuthnDbmModule.ModuleKeyword] = AuthnDbmModule.ModuleIdentifier;
      DirectiveMap[DbdAuthModule.ModuleKeyword] = DbdAuthModule.ModuleIdentifier;
    }

    public static void ApplyMappedValue(Core.IUrlContext context, string value)
    {
      string moduleName;
      // The value is lowercased before lookup, so keys must be lowercase to match. An unknown
      // value is ignored, and a null value throws.
      if (ModuleNameMap.TryGetValue(value.ToLowerInvariant(), out moduleName))
      {
        context.EnableModule(moduleName);
      }
    }
  }
}
