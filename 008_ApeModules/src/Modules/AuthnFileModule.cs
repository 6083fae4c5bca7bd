using System;
using System.IO;

using System.Web;
using Talvotra.Ape;
using f;

namespace Modules
{
    using Table = f.DirectiveInfo;

    /// <summary>
    /// Declares the file-based authentication directive; its name is also the key
    /// AuthConstants.DirectiveMap uses for this module.
    /// </summary>
    internal class AuthnFileModule : HotlinkModuleBase
{
    public static readonly string ModuleNameValue = @"authn_file_module";
    public static readonly string FileProviderName = @"file";
    public const char UserSeparator = ':';

    #region ConfigModule Members

    public DirectiveInfo[] Directives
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

    public ModuleCategory Flags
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
    /// The directive name comes from FileProviderName, so renaming it also changes the DirectiveMap
    /// key.
    /// </summary>
    private readonly Table[] optionTable_x =
  {
    new Table( FileProviderName, DirectiveType.TakeFs, DirectiveScope.Directory, EAllowOverride.None,
      "A file containing authentication user ids and passwords" ),
  };

    private readonly string ConfigFileNameX;
    ModuleCategory commandFlags;
    private AuthProviderInfo authProvider;


    /// <summary>
    /// Each context gets its own DigestAuthProvider instance.
    /// </summary>
    public IHandler CreateModuleConfig(HttpContextInfo context)
    {
      return new DigestAuthProvider();
    }
}
}
