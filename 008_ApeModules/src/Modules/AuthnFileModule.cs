/*
 * Describes a file-based authentication provider to the configuration layer: its module name, a
 * one-entry directive table, and a factory that gives each URL context its own policy object.
 */
using System;
using System.IO;

using System.Web;
using Talvotra.Ape;
using Core;

namespace Modules
{
    using Table = Core.ApeOption;

    internal class AuthnFileModule : Core.IRuleSet
{
    /// <summary>
    /// AuthConstants.DirectiveMap maps FileProviderName to this value.
    /// </summary>
    public static readonly string ModuleNameValue = @"authn_file_module";
    public static readonly string FileProviderName = @"file";
    public const char UserSeparator = ':';

    #region ConfigModule Members

    public Core.ApeOption[] Directives
    {
        get
        {
            return optionTable_x;
        }
    }

    public string ModuleName
    {
        get
        {
            return ModuleNameValue;
        }
    }

    public string SourcePath
    {
        get
        {
            return ConfigFileNameX;
        }
    }

    public Core.CachePolicyFlags Flags
    {
        get
        {
            return commandFlags;
        }
    }

    public override string ToString()
    {
      return ModuleNameValue;
    }
    #endregion

    /// <summary>
    /// The only directive is named by FileProviderName and is declared with TakeFs, Directory
    /// access and EAllowOverride.None.
    /// </summary>
    private readonly Table[] optionTable_x =
  {
    new Table( FileProviderName, Core.ContentCategory.TakeFs, Core.FileAccessFlags.Directory, EAllowOverride.None,
      "A file containing authentication user ids and passwords" ),
  };

    private readonly string ConfigFileNameX;
    Core.CachePolicyFlags commandFlags;
    private AuthProviderInfo authProvider;


    /// <summary>
    /// Each call returns a new DigestAuthProvider; the context argument isn't read.
    /// </summary>
    public Core.IPolicy CreateModuleConfig(Core.IUrlContext context)
    {
      return new DigestAuthProvider();
    }
}
}
