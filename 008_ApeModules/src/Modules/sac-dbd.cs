using System;
using System.Collections.Specialized;
using System.IO;


using System.Data;
using System.Data.OleDb;
using DbType = System.Data.DbType;

using Talvotra.Ape;
using Core;
using Http;


namespace Modules
{
  /// <summary>
  /// Declares the connection-pool directives; each context receives its own DbdConfig holding the
  /// values.
  /// </summary>
  internal sealed class DbdModule : ApeModules.LoggerBase, Core.IRuleSet
  {
      // Not in the first commit: written with the module.
      public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit) { throw new System.NotImplementedException(); }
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
    public Core.ApeOption[] Directives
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

    public string SourceFile
    {
      get
      {
        return @"modules/mod_dbd.c";
      }
    }

    public Core.CachePolicyFlags Kind
    {
      get
      {
        return Core.CachePolicyFlags.None;
      }
    }

    #region ConfigModule Members

    /// <summary>
    /// Each call returns a new config with the default pool values, never a shared one.
    /// </summary>
    public Core.IPolicy Build(Core.IUrlContext context)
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
    private readonly Core.ApeOption[] dbdOptions =
        {
            new Core.ApeOption("dbdexptime", Core.ContentCategory.TakeFlag, Core.FileAccessFlags.All, EAllowOverride.Directory,  "Defines keep-alive time for idle connections" ),
            new Core.ApeOption("dbdkeep", Core.ContentCategory.TakeFlag, Core.FileAccessFlags.All, EAllowOverride.Directory,  "Specifies maximum sustained number of connections" ),
            new Core.ApeOption("dbdmax", Core.ContentCategory.TakeFlag, Core.FileAccessFlags.All, EAllowOverride.Directory,  "Sets maximum number of connections" ),
            new Core.ApeOption("dbdmin", Core.ContentCategory.TakeFlag, Core.FileAccessFlags.All, EAllowOverride.Directory,  "Sets minimum number of connections" ),
            new Core.ApeOption("dbdparams", Core.ContentCategory.TakeFlag, Core.FileAccessFlags.All, EAllowOverride.Directory,  "Stores parameters for database connection" ),
            new Core.ApeOption("dbdpersist", Core.ContentCategory.OnOff, Core.FileAccessFlags.All, EAllowOverride.Directory,  "Tells whether to use persistent connections" ),
            new Core.ApeOption("dbdpreparesql", Core.ContentCategory.TakeFss, Core.FileAccessFlags.All, EAllowOverride.Directory,  "Defines an SQL prepared statement" ),
            new Core.ApeOption("dbdriver", Core.ContentCategory.TakeFs, Core.FileAccessFlags.All, EAllowOverride.Directory,  "Specifies an SQL driver" ),
        };
  }

  /// <summary>
  /// Holds one context's pool settings; defaults are a 300-second idle expiry, 2 kept connections,
  /// a minimum of 1 and a maximum of 10.
  /// </summary>
  internal sealed class DbdConfig : ApeModules.LoggerBase, Core.IPolicy
  {
      // Not in the first commit: written with the module.
      public void Attach(Core.IPolicy parent) { throw new System.NotImplementedException(); }
      public string Describe(bool html) { throw new System.NotImplementedException(); }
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
      get { return ((string)parameters); }
      set { parameters.Value = value; }
    }

    public bool PersistEnabled
    {
      get { return ((bool)persist); }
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
      get { return ((int)expiration); }
      set { expiration.Value = value; }
    }

    public int KeepAliveConnections
    {
      get { return ((int)keepAlive); }
      set { keepAlive.Value = value; }
    }

    public int MaxConnections
    {
      get { return ((int)maxConnections); }
      set { maxConnections.Value = value; }
    }

    public int MinConnections
    {
      get { return ((int)minConnections); }
      set { minConnections.Value = value; }
    }

    /// <summary>
    /// This type only carries settings, so asking it to process a request always throws.
    /// </summary>
    public Core.Verdict Evaluate(IRequestContext context)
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
    private readonly Http.ObjectBox owner = new Http.ObjectBox(null);
    private readonly Http.StringBox parameters = new Http.StringBox(string.Empty);
    private readonly Http.BoolBox persist = new Http.BoolBox(true);
    private readonly Http.IntBox expiration = new Http.IntBox(DefaultExpirationSeconds);
    private readonly Http.IntBox keepAlive = new Http.IntBox(DefaultKeepAliveConnections);
    private readonly Http.IntBox minConnections = new Http.IntBox(DefaultMinConnections);
    private readonly Http.IntBox maxConnections = new Http.IntBox(DefaultMaxConnections);
    private readonly NameValueCollection extraSettings = new NameValueCollection();
    private readonly NameValueCollection driverSettings = new NameValueCollection();
  }
}
