/*
 * Configures database access. DbdModule turns the DBD directives into settings on a DbdConfig, and
 * DbdConfig merges those settings from a parent config and opens connections with them. Build
 * makes a fresh DbdConfig with defaults, and HandleDirective fills it one directive at a time.
 * OpenConnection then uses the chosen provider and parameters, adding pool settings taken from the
 * other directives. DbdConfig holds configuration only; its Evaluate throws rather than judging
 * requests.
 */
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
  internal sealed class DbdModule : ApeModules.LoggerBase, Core.IRuleSet
  {
    /// <summary>
    /// DBDriver takes a provider key (sql, oracle, odbc, oledb, mysql) or a connection type name;
    /// DBDParams the connection string; DBDPrepareSQL a statement and its label.
    /// </summary>
    public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit)
    {
      DbdConfig config = (DbdConfig)policy;
      // The switch compares case-sensitively against the lowercase constants below, so the
      // directive name must arrive lowercased; any other name returns false.
      switch (directive)
      {
        case DriverDirective:
          // Owner is cleared first, then each of the four built-in providers is checked with a
          // case-insensitive key match, so the last match wins. With no match, mysql picks
          // MySqlProvider and any other text becomes a CustomProvider named by it, so this
          // directive always succeeds.
          config.Owner = null;
          foreach (ProviderBase provider in new ProviderBase[] { new SqlProvider(), new OracleProvider(), new OdbcProvider(), new OleDbProvider() })
            if (string.Compare(provider.ProviderKey, arguments[0], true) == 0) config.Owner = provider;
          if (config.Owner == null)
            config.Owner = string.Compare(arguments[0], "mysql", true) == 0 ? new MySqlProvider(null) : (ProviderBase)new CustomProvider(arguments[0]);
          return true;
        case ParamsDirective:
          config.Parameters = arguments[0];
          return true;
        case PersistDirective:
          // Only on sets the flag, and the assignment happens before the check, so a word other
          // than on or off leaves PersistEnabled false and returns false.
          config.PersistEnabled = string.Compare(arguments[0], "on", true) == 0;
          return config.PersistEnabled || string.Compare(arguments[0], "off", true) == 0;
        case ExpTimeDirective:
          // int.Parse throws on text that isn't a whole number or doesn't fit an int. Values
          // aren't range-checked, so DBDMin above DBDMax is stored as given.
          config.ExpirationSeconds = int.Parse(arguments[0]);
          return true;
        case KeepDirective:
          config.KeepAliveConnections = int.Parse(arguments[0]);
          return true;
        case MaxDirective:
          config.MaxConnections = int.Parse(arguments[0]);
          return true;
        case MinDirective:
          config.MinConnections = int.Parse(arguments[0]);
          return true;
        case PrepareSqlDirective:
          // DBDPrepareSQL needs exactly the statement and its label. The statement is stored under
          // the label, and a repeated label replaces the earlier statement.
          if (arguments.Count != 2) return false;
          config.ExtraSettings[arguments[1]] = arguments[0];
          return true;
      }
      return false;
    }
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
    /// Directives exposes this table. Each entry is declared with FileAccessFlags.All and
    /// EAllowOverride.Directory; dbdpersist is the only OnOff entry and dbdpreparesql the only
    /// TakeFss one.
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

  internal sealed class DbdConfig : ApeModules.LoggerBase, Core.IPolicy
  {
    /// <summary>
    /// Each boxed setting takes the parent's value through CopyFrom. ExtraSettings gains the
    /// parent's labels, and a label set in both keeps both statements, which the
    /// NameValueCollection indexer returns joined by commas. DriverSettings isn't merged.
    /// </summary>
    public void Attach(Core.IPolicy parent)
    {
      DbdConfig other = parent as DbdConfig;
      if (other == null) return;
      owner.CopyFrom(other.owner);
      parameters.CopyFrom(other.parameters);
      persist.CopyFrom(other.persist);
      expiration.CopyFrom(other.expiration);
      keepAlive.CopyFrom(other.keepAlive);
      minConnections.CopyFrom(other.minConnections);
      maxConnections.CopyFrom(other.maxConnections);
      extraSettings.Add(other.extraSettings);
    }

    /// <summary>
    /// The html argument isn't read. With defaults the text is DBDPersist On, DBDMin 1, DBDKeep 2,
    /// DBDMax 10 and DBDExptime 300, each on its own line.
    /// </summary>
    public string Describe(bool html)
    {
      return string.Format("DBDPersist {0}\nDBDMin {1}\nDBDKeep {2}\nDBDMax {3}\nDBDExptime {4}\n",
        PersistEnabled ? "On" : "Off", MinConnections, KeepAliveConnections, MaxConnections, ExpirationSeconds);
    }

    /// <summary>
    /// An open connection of the driver with DBDParams. The driver's own pool keeps the
    /// connections: pooled (DBDPersist) with DBDMin..DBDMax connections that live DBDExptime
    /// seconds; ODBC and OLE DB keep their own pool settings.
    /// </summary>
    public System.Data.Common.DbConnection OpenConnection()
    {
      // Owner must be set by DBDriver first, or this call throws.
      System.Data.Common.DbConnection connection = Owner.CreateConnection();
      System.Data.Common.DbConnectionStringBuilder builder = new System.Data.Common.DbConnectionStringBuilder();
      builder.ConnectionString = Parameters;
      // Pool keys are added only for providers other than ODBC and OLE DB, and only when the
      // connection string has no Pooling key, which DbConnectionStringBuilder matches
      // case-insensitively. A string that names Pooling keeps all its own pool settings. Example:
      // with defaults, Pooling True, Min Pool Size 1, Max Pool Size 10 and Connection Lifetime 300
      // are appended. KeepAliveConnections isn't used here.
      if (!(Owner is OdbcProvider) && !(Owner is OleDbProvider) && !builder.ContainsKey("Pooling"))
      {
        builder["Pooling"] = PersistEnabled;
        builder["Min Pool Size"] = MinConnections;
        builder["Max Pool Size"] = MaxConnections;
        builder["Connection Lifetime"] = ExpirationSeconds;
      }
      connection.ConnectionString = builder.ConnectionString;
      // The connection is returned open; the caller owns it and must close or dispose it.
      connection.Open();
      return connection;
    }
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
    /// Always throws, because this config isn't evaluated per request.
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
    /// Each box starts at its default, so a config with no directives has no owner, an empty
    /// connection string, persistence on and the default pool numbers.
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
