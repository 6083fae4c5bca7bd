using System;
using System.Collections.Specialized;
using System.IO;


using System.Data;
using System.Data.OleDb;
using DbType = System.Data.DbType;

using Talvotra.Ape;
using f;
using g;


namespace Modules
{
  /// <summary>
  /// Declares the connection-pool directives; each context receives its own DbdConfig holding the
  /// values.
  /// </summary>
  internal sealed class DbdModule : ModuleBase, HotlinkModuleBase
  {
    internal const string ExpTimeDirective = "dbdexptime";
    internal const string KeepDirective = "dbdkeep";
    internal const string MaxDirective = "dbdmax";
    internal const string MinDirective = "dbdmin";
    internal const string PersistDirective = "dbdpersist";
    internal const string ParamsDirective = "dbdparams";
    internal const string PrepareSqlDirective = "dbdpreparesql";
    internal const string PrepareProcDirective = "dbdprepareproc";
    internal const string DriverDirective = "dbdriver";

    internal static readonly string ModuleNameValue = @"dbd_module";


    /// <summary>
    /// The same array instance is returned on every call, so changing it changes this module's
    /// table.
    /// </summary>
    public DirectiveInfo[] Directives
    {
      get
      {
        return dbdOptions;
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
        return @"modules/mod_dbd.c";
      }
    }

    public ModuleCategory Flags
    {
      get
      {
        return ModuleCategory.None;
      }
    }

    #region ConfigModule Members

    /// <summary>
    /// Each call returns a new config with the default pool values, never a shared one.
    /// </summary>
    public IHandler CreateModuleConfig(HttpContextInfo context)
    {
      return new DbdConfig();
    }

    #endregion

    public override string ToString()
    {
      return ModuleNameValue;
    }

    /// <summary>
    /// The names here repeat the directive constants above and must stay in step with them; every
    /// entry is allowed in any scope and overridable per directory.
    /// </summary>
    private readonly DirectiveInfo[] dbdOptions =
        {
            new DirectiveInfo("dbdexptime", DirectiveType.TakeFlag, DirectiveScope.All, EAllowOverride.Directory,  "Defines keep-alive time for idle connections" ),
            new DirectiveInfo("dbdkeep", DirectiveType.TakeFlag, DirectiveScope.All, EAllowOverride.Directory,  "Specifies maximum sustained number of connections" ),
            new DirectiveInfo("dbdmax", DirectiveType.TakeFlag, DirectiveScope.All, EAllowOverride.Directory,  "Sets maximum number of connections" ),
            new DirectiveInfo("dbdmin", DirectiveType.TakeFlag, DirectiveScope.All, EAllowOverride.Directory,  "Sets minimum number of connections" ),
            new DirectiveInfo("dbdparams", DirectiveType.TakeFlag, DirectiveScope.All, EAllowOverride.Directory,  "Stores parameters for database connection" ),
            new DirectiveInfo("dbdpersist", DirectiveType.OnOff, DirectiveScope.All, EAllowOverride.Directory,  "Tells whether to use persistent connections" ),
            new DirectiveInfo("dbdpreparesql", DirectiveType.TakeFss, DirectiveScope.All, EAllowOverride.Directory,  "Defines an SQL prepared statement" ),
            new DirectiveInfo("dbdriver", DirectiveType.TakeFs, DirectiveScope.All, EAllowOverride.Directory,  "Specifies an SQL driver" ),
        };
  }

  /// <summary>
  /// Holds one context's pool settings; defaults are a 300-second idle expiry, 2 kept connections,
  /// a minimum of 1 and a maximum of 10.
  /// </summary>
  internal sealed class DbdConfig : ModuleBase, IHandler
  {
    private const int DefaultExpirationSeconds = 300;
    private const int DefaultKeepAliveConnections = 2;
    private const int DefaultMinConnections = 1;
    private const int DefaultMaxConnections = 10;

    public ProviderBase Owner
    {
      get { return (ProviderBase)owner.Value; }
      set { owner.Value = value; }
    }

    public string Parameters
    {
      get { return SignatureValue.GetValue(parameters); }
      set { parameters.Value = value; }
    }

    public bool PersistEnabled
    {
      get { return FlagHolder.GetValue(persist); }
      set { persist.Value = value; }
    }

    /// <summary>
    /// There is no setter; callers fill the returned collection in place.
    /// </summary>
    public NameValueCollection ExtraSettings
    {
      get { return extraSettings; }
    }

    public NameValueCollection DriverSettings
    {
      get { return driverSettings; }
    }

    public int ExpirationSeconds
    {
      get { return ExpiresValue.GetValue(expiration); }
      set { expiration.Value = value; }
    }

    public int KeepAliveConnections
    {
      get { return ExpiresValue.GetValue(keepAlive); }
      set { keepAlive.Value = value; }
    }

    public int MaxConnections
    {
      get { return ExpiresValue.GetValue(maxConnections); }
      set { maxConnections.Value = value; }
    }

    public int MinConnections
    {
      get { return ExpiresValue.GetValue(minConnections); }
      set { minConnections.Value = value; }
    }

    /// <summary>
    /// This type only carries settings, so asking it to process a request always throws.
    /// </summary>
    public ModuleResult ProcessRequest(IRequestContext context)
    {
      throw new NotSupportedException();
    }

    public override string ToString()
    {
      return DbdModule.ModuleNameValue;
    }

    /// <summary>
    /// The holders are readonly and only their Value changes, so references to them stay valid.
    /// </summary>
    private readonly ObjectHolder owner = new ObjectHolder(null);
    private readonly SignatureValue parameters = new SignatureValue(string.Empty);
    private readonly FlagHolder persist = new FlagHolder(true);
    private readonly ExpiresValue expiration = new ExpiresValue(DefaultExpirationSeconds);
    private readonly ExpiresValue keepAlive = new ExpiresValue(DefaultKeepAliveConnections);
    private readonly ExpiresValue minConnections = new ExpiresValue(DefaultMinConnections);
    private readonly ExpiresValue maxConnections = new ExpiresValue(DefaultMaxConnections);
    private readonly NameValueCollection extraSettings = new NameValueCollection();
    private readonly NameValueCollection driverSettings = new NameValueCollection();
  }
}
