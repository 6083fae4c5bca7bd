/*
 * Provides the AuthzDefaultAuthoritative directive and the per-context policy that acts when no
 * other authorization module granted access. Build makes a fresh AuthzDefaultConfig,
 * HandleDirective sets its Authoritative flag from On or Off, and Attach copies the flag from
 * another config. Evaluate lets the request continue unless the flag is on and Require entries
 * apply. In that case it logs and answers unauthorized.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;


using Talvotra.Ape;
using Core;
using Http;

namespace Modules
{
  using Table = Core.ApeOption;

  internal class AuthzDefaultModule : Core.IRuleSet
  {
    private const Core.CachePolicyFlags CommandFlags = Core.CachePolicyFlags.Authorization;

    public static string ModuleNameText = @"authz_default_module";

    readonly string ModuleFileName;
    readonly string ConfigFileName;


    readonly Table[] optionTable =
  {
    new Table( "AuthzDefaultAuthoritative",   Core.ContentCategory.TakeFlag, Core.FileAccessFlags.Directory | Core.FileAccessFlags.Htaccess, 
      EAllowOverride.Authoritative, 
    "Sets whether authentication is passed to lower level modules" ),
  };

    #region ConfigModule Members

    public Core.ApeOption[] Directives
    {
      get
      {
        return optionTable;
      }
    }

    public string ModuleName
    {
      get
      {
        return ModuleNameText;
      }
    }

    public string SourceFile
    {
      get
      {
        return ConfigFileName;
      }
    }

    public Core.CachePolicyFlags Kind
    {
      get
      {
        return CommandFlags;
      }
    }

    #endregion

    public AuthzDefaultModule()
    {
      ModuleFileName = "";
      ConfigFileName = @"modules/mod_authz_default.c";
    }

    public override string ToString()
    {
      return ModuleFileName;
    }

    #region ConfigModule Members


    public Core.IPolicy Build(Core.IUrlContext context)
    {
      return new AuthzDefaultConfig();
    }

    /// <summary>
    /// word1 is compared case-sensitively with the lowercase name, so callers must pass it
    /// lowercased; parms[0] is lowercased here, so On, ON and on all match. A value other than on
    /// or off, or any other directive, returns false and leaves the config unchanged. moduleConfig
    /// must be an AuthzDefaultConfig and parms must hold at least one item, or the code throws.
    /// </summary>
    public bool HandleDirective(Core.IUrlContext context, Core.IPolicy moduleConfig, string word1,
                              List<string> parms, ELimit mergeLimits)
    {
      var config = moduleConfig as AuthzDefaultConfig;
      string directive = word1;
      string s = directive;
      if (s != null && s == "authzdefaultauthoritative")
      {
        string s1;
        if ((s1 = (parms[0].ToLowerInvariant())) != null)
        {
          if (s1 == @"on")
          {
            config.Authoritative = true;
            return true;
          }
          if (s1 == @"off")
          {
            config.Authoritative = false;
            return true;
          }
        }
        return false;
      }
      return false;
    }


    #endregion
  }

  internal class AuthzDefaultConfig : Core.IPolicy
  {
    /// <summary>
    /// Reached when no authorization module granted access: with requirements in force and
    /// authoritative, 401.
    /// </summary>
    public Core.Verdict Evaluate(Core.IRequestContext context)
    {
      var request = (Ape.Web.RequestContext)context;
      // Example: AuthzDefaultAuthoritative Off returns Continue even with Require lines present;
      // with On and no Require entries it also returns Continue.
      if (!Authoritative || ApeModules.AuthConstants.Requires(request).Count == 0) return Core.Verdict.Continue;
      context.Log(Talvotra.Ape.ELogLevel.Error, this, "access to {0} failed, reason: require directives present and no Authoritative handler.", context.Request.RawUrl);
      return ApeModules.AuthConstants.Unauthorized(request);
    }
    public bool Authoritative
    {
      get { return authoritativeFlag_x.Value; }
      set { authoritativeFlag_x.Value = value; }
    }


    public override string ToString()
    {
      return AuthzDefaultModule.ModuleNameText;
    }

    #region ModuleConfig

    /// <summary>
    /// Anything other than an AuthzDefaultConfig is ignored, leaving this flag as it was.
    /// </summary>
    public void Attach(Core.IPolicy other)
    {
      var config = other as AuthzDefaultConfig;
      if (config == null)
      {
        return;
      }

      authoritativeFlag_x.CopyFrom(config.authoritativeFlag_x);
    }

    /// <summary>
    /// The server argument isn't read; the output is one line such as AuthzDefaultAuthoritative On.
    /// </summary>
    public string Describe(bool server)
    {
      var stringBuilder = new StringBuilder();

      stringBuilder.AppendFormat("AuthzDefaultAuthoritative {0}", ((bool)authoritativeFlag_x) ? "On" : "Off");
      stringBuilder.AppendLine();

      return stringBuilder.ToString();
    }

    #endregion

    /// <summary>
    /// Starts true, so a context with no directive is authoritative.
    /// </summary>
    private Http.BoolBox authoritativeFlag_x = new Http.BoolBox(true);
  }
}
