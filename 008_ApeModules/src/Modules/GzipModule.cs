/*
 * Reads the mod_gzip and mod_deflate directives into a per-scope GzipConfig and, at output time,
 * picks compression filters for a response. GzipModule registers the "gzip" and "deflate" names
 * against one shared GzipFilterFactory, builds an empty GzipConfig per scope in Build and fills it
 * through HandleDirective; DeflateModule reuses that handling but lists only
 * AddOutputFilterByType. GzipConfig.Attach folds a parent's settings in, and Evaluate passes the
 * filter names that apply to the request's body buffer. GzipFilterFactory.Resolve later reads the
 * merged config, checks Accept-Encoding and builds a GzipFilter at the chosen level, while Crc32
 * supplies a table-driven checksum.
 */
using Microsoft.Web.Administration;
using Talvotra.Ape;

namespace Modules
{
  internal class GzipModule : ApeModules.LoggerBase, Core.IRuleSet
  {
    /// <summary>
    /// Registers the gzip and deflate output filters with the module registry.
    /// </summary>
    public GzipModule(Ape.Web.RequestContext2 owner)
    {
      // Both names map to the same static factory, which tells them apart only by name when it
      // chooses the level.
      owner.SetEntry(gzipName, filters);
      owner.SetEntry(deflateFilterName, filters);
    }

    /// <summary>
    /// mod_gzip_item_include/exclude take a kind and a pattern; AddOutputFilterByType filters and
    /// content types; the others one value. mod_gzip_add_header_count and mod_gzip_handle_methods
    /// are taken, but nothing in the code reads them.
    /// </summary>
    public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit)
    {
      // The policy must be the GzipConfig made by Build; the cast throws for any other type.
      GzipConfig config = (GzipConfig)policy;
      if (directive == ItemIncludeDirective || directive == ItemExcludeDirective)
      {
        // The include and exclude directives arrive as one raw argument, which is split into
        // quoted values; the first becomes the item kind and ParseFilter reads the second as its
        // pattern.
        System.Collections.Generic.List<string> values = new System.Collections.Generic.List<string>();
        Http.ServerTools.ExtractQuotedValues(arguments[0], values);
        // Include and exclude items go to separate lists; ParseFilter throws for an unknown kind
        // or for "handler".
        new FilterDirective(values, directive).ParseFilter(directive == ItemIncludeDirective ? config.IncludeItems : config.ExcludeItems);
        return true;
      }
      if (directive == DeflateModule.AddOutputFilterDirective)
      {
        // The first argument holds the filter names and each later one is a content type, e.g.
        // "DEFLATE text/html text/css" stores (text/html, DEFLATE) and (text/css, DEFLATE).
        for (int i = 1; i < arguments.Count; i++) config.OutputFilters.Add(new System.Collections.Generic.KeyValuePair<string, string>(arguments[i], arguments[0]));
        // With only the filter names given, nothing is stored and the directive is reported as not
        // handled.
        return arguments.Count > 1;
      }
      // Every remaining directive takes its value from the first argument, trimmed.
      FilterDirective value = new FilterDirective(arguments, directive);
      switch (directive)
      {
        // Only "yes", in any case, turns the setting on; any other word, such as "on", turns it
        // off.
        case OnDirective: config.IsIncludeEnabled = value.IsEnabled(); return true;
        case SendVaryDirective: config.SendVaryEnabled = value.IsEnabled(); return true;
        case MinimumFileSizeDirective: config.MinimumFileSize = value.GetInt(); return true;
        case MaximumFileSizeDirective: config.MaximumFileSize = value.GetInt(); return true;
        // The number is cast straight to FreezeFlags; the CompressionLevel setter drops a value
        // equal to NotSet.
        case CompressionLevelDirective: config.CompressionLevel = (FreezeFlags)value.GetInt(); return true;
        case DeflateCompressionLevelDirective: config.DeflateLevel = value.GetInt(); return true;
        case AddHeaderCountDirective:
        case HandleMethodsDirective: return true;
      }
      // A directive this module does not know returns false.
      return false;
    }
    public virtual Core.ApeOption[] Directives { get { return directives; } }
    public virtual string ModuleName { get { return moduleName; } }
    public virtual string SourceFile { get { return "modules/mod_gzip.c"; } }

    public Core.CachePolicyFlags Kind { get { return Core.CachePolicyFlags.Flag; } }
    internal static IContentPolicy Handler { get { return handler; } }

    public Core.IPolicy Build(Core.IUrlContext context)
    {
      return new GzipConfig();
    }

    static internal readonly string moduleName = "gzip_module";
    static internal readonly string gzipName = "gzip";
    static internal readonly string textHtmlOnlyName = "gzip-only-text/html";
    static internal readonly string deflateFilterName = "deflate";
    static readonly Core.IResolver filters = new GzipFilterFactory();

    public override string ToString()
    {
      return moduleName;
    }

    internal static IContentPolicy handler = new GzipAcceptPolicy();

    private readonly Core.ApeOption[] directives = new[]{
new Core.ApeOption(OnDirective, Core.ContentCategory.Flag, Core.FileAccessFlags.Core, EAllowOverride.Options, "Enables mod_gzip for the current context"),
new Core.ApeOption(AddHeaderCountDirective, Core.ContentCategory.Flag, Core.FileAccessFlags.Core, EAllowOverride.Options, "Writes statistical information for each request to error.log"),
new Core.ApeOption(MinimumFileSizeDirective, Core.ContentCategory.Flag, Core.FileAccessFlags.Core, EAllowOverride.Options, "Specifies the minimum acceptable size of a file to be compressed"),
new Core.ApeOption(MaximumFileSizeDirective, Core.ContentCategory.Flag, Core.FileAccessFlags.Core, EAllowOverride.Options, "Specifies the maximum acceptable size of a file to be compressed"),
new Core.ApeOption(ItemIncludeDirective, Core.ContentCategory.Raw, Core.FileAccessFlags.Core, EAllowOverride.Options, "Specifies files to be compressed"),
new Core.ApeOption(ItemExcludeDirective, Core.ContentCategory.Raw, Core.FileAccessFlags.Core, EAllowOverride.Options, "Specifies files NOT to be compressed"),
new Core.ApeOption(HandleMethodsDirective, Core.ContentCategory.Multi, Core.FileAccessFlags.Core, EAllowOverride.Options, "Specifies which HTTP request methods must be handled"),
new Core.ApeOption(SendVaryDirective, Core.ContentCategory.Flag, Core.FileAccessFlags.Core, EAllowOverride.Options, "Controls sending of 'Vary' HTTP header"),
new Core.ApeOption(CompressionLevelDirective, Core.ContentCategory.Flag, Core.FileAccessFlags.Core, EAllowOverride.Options, "Sets compression level"),
new Core.ApeOption(DeflateCompressionLevelDirective, Core.ContentCategory.Flag, Core.FileAccessFlags.Core, EAllowOverride.Options, "Defines to what extent the content must be compressed"),
};
    internal const string OnDirective = "mod_gzip_on";
    internal const string AddHeaderCountDirective = "mod_gzip_add_header_count";
    internal const string MinimumFileSizeDirective = "mod_gzip_minimum_file_size";
    internal const string MaximumFileSizeDirective = "mod_gzip_maximum_file_size";
    internal const string ItemIncludeDirective = "mod_gzip_item_include";
    internal const string ItemExcludeDirective = "mod_gzip_item_exclude";
    internal const string HandleMethodsDirective = "mod_gzip_handle_methods";
    internal const string SendVaryDirective = "mod_gzip_send_vary";
    internal const string CompressionLevelDirective = "mod_gzip_compression_level";
    internal const string DeflateCompressionLevelDirective = "deflatecompressionlevel";
  }

  internal sealed class DeflateModule : GzipModule
  {
    public DeflateModule(Ape.Web.RequestContext2 owner) : base(owner)
    {
    }

    public override string ToString()
    {
      return deflateModuleName;
    }
    /// <summary>
    /// DeflateModule lists only AddOutputFilterByType but inherits HandleDirective, Build and,
    /// through the base constructor, the factory registration.
    /// </summary>
    public override Core.ApeOption[] Directives { get { return deflateDirectives; } }
    public override string ModuleName { get { return deflateModuleName; } }
    public override string SourceFile { get { return "modules/mod_deflate.c"; } }

    static internal readonly string deflateModuleName = "deflate_module";

    private readonly Core.ApeOption[] deflateDirectives = new[]{
new Core.ApeOption(AddOutputFilterDirective, Core.ContentCategory.Iterate, Core.FileAccessFlags.Core, EAllowOverride.Options, "Compress only specific types"),
};
    internal const string AddOutputFilterDirective = "addoutputfilterbytype";
  }

  internal sealed class FilterDirective : ApeModules.ArgumentList
  {
    private readonly string argument;

    public FilterDirective(System.Collections.Generic.IList<string> args, string name) : base(args, name)
    {
      // Only the first argument is kept, trimmed, as the value for IsEnabled, GetInt and
      // ParseFilter.
      argument = args[0].Trim();
    }

    public bool IsEnabled() { return argument.ToLowerInvariant() == "yes"; }
    public int GetInt()
    {
      // Convert.ToInt32 errors become the application's own: "12k" raises
      // WrongNumericFormatException and "3000000000" raises ValueOutOfRangeException.
      try
      {
        return System.Convert.ToInt32(argument);
      }
      catch (System.FormatException)
      {
        throw new App.Errors.WrongNumericFormatException(argument);
      }
      catch (System.OverflowException)
      {
        throw new App.Errors.ValueOutOfRangeException(argument);
      }
    }
    public string GetArgument() { return argument; }

    internal void ParseFilter(System.Collections.Generic.ICollection<ErrorInfo> items)
    {
      ErrorInfo item = new ErrorInfo();

      string kind = argument.ToLowerInvariant().Trim();
      switch (kind)
      {
        case "reqheader":
          item.Kind = ErrorKind.RequestHeader;
          break;
        case "uri":
          item.Kind = ErrorKind.Uri;
          break;
        case "file":
          item.Kind = ErrorKind.File;
          break;
        case "handler":
          // The handler kind is refused with its own error rather than the unknown-filter one.
          throw new App.Errors.FilterException("handler");
        case "mime":
          item.Kind = ErrorKind.Mime;
          break;
        case "rspheader":
          item.Kind = ErrorKind.ResponseHeader;
          break;
        default:
          throw new App.Errors.ParseException("Unknown filter '{0}'", argument);
      }

      // The pattern is the second argument, trimmed; it is kept as text and compiled only when
      // Matches runs.
      item.Detail = arguments[1].Trim();
      items.Add(item);
    }
  }

  internal sealed class GzipConfig : ApeModules.LoggerBase, Core.IPolicy
  {
    /// <summary>
    /// Boxed values go through CopyFrom and the level through its setter, so a parent level of
    /// NotSet leaves this one unchanged; the parent's include, exclude and output-filter entries
    /// are appended after this config's own.
    /// </summary>
    public void Attach(Core.IPolicy parent)
    {
      // The parent must be a GzipConfig; the cast throws otherwise.
      GzipConfig other = (GzipConfig)parent;
      includeEnabled.CopyFrom(other.includeEnabled);
      excludeEnabled.CopyFrom(other.excludeEnabled);
      sendVary.CopyFrom(other.sendVary);
      deflateLevel.CopyFrom(other.deflateLevel);
      minimumFileSize.CopyFrom(other.minimumFileSize);
      maximumFileSize.CopyFrom(other.maximumFileSize);
      CompressionLevel = other.compressionLevel;
      includeItems.AddRange(other.includeItems);
      excludeItems.AddRange(other.excludeItems);
      outputFilters.AddRange(other.outputFilters);
    }

    /// <summary>
    /// At the output: the filters AddOutputFilterByType names for the response's type; gzip when
    /// mod_gzip is on, an include item matches, no exclude item does and the file's size is within
    /// the limits.
    /// </summary>
    public Core.Verdict Evaluate(Core.IRequestContext context)
    {
      // The context must be an Ape.Web.RequestContext; each chosen filter name is passed to Exists
      // on its Session buffer.
      Core.IBodyBuffer session = ((Ape.Web.RequestContext)context).Session;
      // Only the media type is compared, so "text/html; charset=utf-8" becomes "text/html", and a
      // missing content type becomes an empty string.
      string type = (context.Response.ContentType ?? "").Split(';')[0].Trim();
      foreach (System.Collections.Generic.KeyValuePair<string, string> filter in outputFilters)
      {
        // The type comparison ignores case; a stored value such as "gzip;deflate" passes both
        // names in turn.
        if (string.Equals(filter.Key, type, System.StringComparison.OrdinalIgnoreCase))
          foreach (string name in filter.Value.Split(';')) session.Exists(name);
      }
      string path = context.Request.PhysicalPath;
      // With no include items nothing is gzipped, because Matches over an empty list is false. A
      // path with no file on disk skips the size check, so such responses can still be gzipped.
      if (IsIncludeEnabled && Matches(includeItems, context) && !Matches(excludeItems, context)
          && (!System.IO.File.Exists(path) || IsSizeAccepted(path)))
        session.Exists(GzipModule.gzipName);
      return Core.Verdict.Continue;
    }

    /// <summary>
    /// True when an item's pattern (case-insensitive) matches its value; header items read "Name: pattern".
    /// </summary>
    private static bool Matches(System.Collections.Generic.List<ErrorInfo> items, Core.IRequestContext context)
    {
      // The first item that matches ends the search with true.
      foreach (ErrorInfo item in items)
      {
        string pattern = item.Detail, value = null;
        int colon = pattern.IndexOf(':');
        switch (item.Kind)
        {
          case ErrorKind.Uri: value = context.Request.Path; break;
          case ErrorKind.File: value = context.Request.PhysicalPath; break;
          // The full content type is matched, parameters included, unlike the media-type-only test
          // in Evaluate.
          case ErrorKind.Mime: value = context.Response.ContentType; break;
          case ErrorKind.RequestHeader:
          case ErrorKind.ResponseHeader:
            // A header item without a colon has no header name and is skipped.
            if (colon < 0) continue;
            // For "Accept: text/.*" this reads the Accept header and then matches its value
            // against "text/.*".
            value = (item.Kind == ErrorKind.RequestHeader ? context.Request.Headers : context.Response.Headers)[pattern.Substring(0, colon).Trim()];
            pattern = pattern.Substring(colon + 1).Trim();
            break;
        }
        // A missing header or content type gives null, and that item does not match. The pattern
        // is not anchored, so "html" matches "text/html", and an invalid pattern makes
        // Regex.IsMatch throw ArgumentException.
        if (value != null && System.Text.RegularExpressions.Regex.IsMatch(value, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase)) return true;
      }
      return false;
    }
    public System.Collections.Generic.IList<ErrorInfo> IncludeItems { get { return includeItems; } }
    public System.Collections.Generic.IList<ErrorInfo> ExcludeItems { get { return excludeItems; } }

    public bool IsIncludeEnabled { get { return includeEnabled.Value; } set { includeEnabled.Value = value; } }
    public bool IsExcludeEnabled { get { return excludeEnabled.Value; } set { excludeEnabled.Value = value; } }
    public bool SendVaryEnabled { get { return sendVary.Value; } set { sendVary.Value = value; } }

    /// <summary>
    /// Assigning NotSet is ignored, so once a level is set it cannot be cleared through this
    /// setter.
    /// </summary>
    public FreezeFlags CompressionLevel { get { return compressionLevel; } set { if (FreezeFlags.NotSet != value) compressionLevel = value; } }

    public int DeflateLevel { get { return deflateLevel.Value; } set { deflateLevel.Value = value; } }

    /// <summary>
    /// Negative sizes are stored as their absolute value: -100 becomes 100.
    /// </summary>
    public long MinimumFileSize { get { return minimumFileSize.Value; } set { minimumFileSize.Value = System.Math.Abs(value); } }
    public long MaximumFileSize { get { return maximumFileSize.Value; } set { maximumFileSize.Value = System.Math.Abs(value); } }

    /// <summary>
    /// The settings given, each as its directive line.
    /// </summary>
    public string Describe(bool verbose)
    {
      System.Text.StringBuilder builder = new System.Text.StringBuilder();
      if (includeEnabled.IsSet) builder.AppendLine(GzipModule.OnDirective + (IsIncludeEnabled ? " Yes" : " No"));
      if (sendVary.IsSet) builder.AppendLine(GzipModule.SendVaryDirective + (SendVaryEnabled ? " Yes" : " No"));
      if (minimumFileSize.IsSet) builder.AppendLine(GzipModule.MinimumFileSizeDirective + " " + MinimumFileSize);
      if (maximumFileSize.IsSet) builder.AppendLine(GzipModule.MaximumFileSizeDirective + " " + MaximumFileSize);
      // The level is written as its number, the form HandleDirective reads back.
      if (FreezeFlags.NotSet != compressionLevel) builder.AppendLine(GzipModule.CompressionLevelDirective + " " + (int)compressionLevel);
      if (deflateLevel.IsSet) builder.AppendLine(GzipModule.DeflateCompressionLevelDirective + " " + DeflateLevel);
      // The index is the kind's distance from RequestHeader, so this array must list the kinds in
      // ErrorKind's order starting there.
      string[] kinds = { "reqheader", "uri", "file", "mime", "rspheader" };
      foreach (ErrorInfo item in includeItems) builder.AppendLine(GzipModule.ItemIncludeDirective + " " + kinds[item.Kind - ErrorKind.RequestHeader] + " " + item.Detail);
      foreach (ErrorInfo item in excludeItems) builder.AppendLine(GzipModule.ItemExcludeDirective + " " + kinds[item.Kind - ErrorKind.RequestHeader] + " " + item.Detail);
      // Filter names are written before the type, restoring the argument order; each stored type
      // gets its own line.
      foreach (System.Collections.Generic.KeyValuePair<string, string> filter in outputFilters) builder.AppendLine(DeflateModule.AddOutputFilterDirective + " " + filter.Value + " " + filter.Key);
      return verbose ? System.Web.HttpUtility.HtmlEncode(builder.ToString()) : builder.ToString();
    }

    public override string ToString()
    {
      return GzipModule.moduleName;
    }

    private bool IsSizeAccepted(string path)
    {
      try
      {
        // Example: with a minimum of 1024 and no maximum, a 500-byte file is refused and a
        // 5000-byte file is accepted.
        System.IO.FileInfo file = new System.IO.FileInfo(path);
        // A file is rejected when it is smaller than the minimum or larger than the maximum; an
        // unset limit skips its check.
        if (minimumFileSize.IsSet && file.Length < (long)minimumFileSize)
        {
          return false;
        }
        if (maximumFileSize.IsSet && file.Length > (long)maximumFileSize)
        {
          return false;
        }
        return true;
      }
      catch (System.Exception ex)
      {
        // Any failure while reading the file is logged and counts as not accepted, so the response
        // is not gzipped.
        LogError(ex.Message);
      }
      return false;
    }
    private readonly System.Collections.Generic.List<ErrorInfo> excludeItems = new System.Collections.Generic.List<ErrorInfo>();

    private readonly System.Collections.Generic.List<ErrorInfo> includeItems = new System.Collections.Generic.List<ErrorInfo>();

    /// <summary>
    /// AddOutputFilterByType: content type and its filter names (';' between them).
    /// </summary>
    internal System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> OutputFilters { get { return outputFilters; } }
    private readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> outputFilters = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
    /// <summary>
    /// Defaults: compression off, exclude flag off and Vary on, with deflate level 6 and no size
    /// limits or gzip level until one is set.
    /// </summary>
    private readonly Http.BoolBox includeEnabled = new Http.BoolBox(false);
    private readonly Http.BoolBox excludeEnabled = new Http.BoolBox(false);
    private readonly Http.BoolBox sendVary = new Http.BoolBox(true);

    /// <summary>
    /// NotSet means no level was given; GzipFilterFactory then uses DefaultLevel.
    /// </summary>
    private FreezeFlags compressionLevel = FreezeFlags.NotSet;
    public const FreezeFlags DefaultLevel = FreezeFlags.Moderate;
    private readonly Http.IntBox deflateLevel = new Http.IntBox(6);

    private readonly Http.LongBox minimumFileSize = new Http.LongBox();
    private readonly Http.LongBox maximumFileSize = new Http.LongBox();
  }

  internal sealed class GzipAcceptPolicy : IContentPolicy
  {
    /// <summary>
    /// True when the named header lists gzip, x-gzip or deflate as a whole token in any case: "br,
    /// gzip" and "DEFLATE" pass, but "gzipx" does not. A missing or empty header gives false.
    /// </summary>
    internal static bool AcceptsCompression(string headerName, System.Collections.Specialized.NameValueCollection headers)
    {
      string value = headers[headerName];
      try
      {
        if (!System.String.IsNullOrEmpty(value))
        {
          return System.Text.RegularExpressions.Regex.Match(value, "(?:^|[^\\w])(?:(?:x-)?gzip|deflate)(?:$|[^\\w])",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success;
        }
      }
      catch (System.ArgumentException)
      {
      }
      // An ArgumentException from the regex call is swallowed and also gives false.
      return false;
    }
  }

  /// <summary>
  /// Makes the gzip filter (gzip and deflate names) for a client that accepts it, with its
  /// Content-Encoding and Vary headers; the level comes from the merged gzip_module settings.
  /// </summary>
  internal sealed class GzipFilterFactory : Core.IResolver
  {
    public Core.ModuleStream Resolve(Core.IRequestContext context, string name)
    {
      // When context.HasBody() is true, no filter is made and null is returned.
      if (context.HasBody()) return null;
      // The merged settings are looked up under gzip_module; when none are found, a default
      // GzipConfig is used, with Vary on and deflate level 6.
      GzipConfig config = ((Ape.Web.RequestContext)context).Primary.GetNode(GzipModule.moduleName) as GzipConfig ?? new GzipConfig();
      // Vary is added before the Accept-Encoding test, so responses to clients that do not accept
      // compression also carry it.
      if (config.SendVaryEnabled) context.Response.AppendHeader("Vary", "Accept-Encoding");
      if (!GzipAcceptPolicy.AcceptsCompression("Accept-Encoding", context.Request.Headers)) return null;
      // Both the gzip and deflate names announce Content-Encoding gzip.
      context.Response.AppendHeader("Content-Encoding", "gzip");
      FreezeFlags level = config.CompressionLevel == FreezeFlags.NotSet ? GzipConfig.DefaultLevel : config.CompressionLevel;
      // The name "gzip" (any case) takes the gzip level and any other name takes DeflateLevel;
      // e.g. with no mod_gzip_compression_level and deflatecompressionlevel 9, gzip gets Moderate
      // and deflate gets 9.
      return new GzipFilter(name.ToLowerInvariant() == GzipModule.gzipName ? (int)level : config.DeflateLevel, false, context);
    }
  }

  internal sealed class Crc32
  {
    /// <summary>
    /// Takes and returns a finalized CRC: the incoming value is inverted, bytes are folded in, and
    /// the result is inverted again, so calls can be chained over consecutive chunks. Reads length bytes of data from offset.
    /// </summary>
    public static ulong UpdateCrc(ulong crc, byte[] data, int offset, int length)
    {
      // Start a fresh checksum with crc 0, which this line turns into the all-ones register.
      ulong value = crc ^ 0xFFFFFFFFul;

      // The loop runs from offset up to offset + length - 1; a length of 0 returns crc unchanged.
      for (int i = offset; offset + length > i; i++)
      {
        // Each byte picks a table entry by the low eight bits of register xor byte, and the
        // register shifts right by eight.
        value = table[(value ^ data[i]) & 0xFF] ^ (value >> 8);
      }

      return value ^ 0xFFFFFFFFul;
    }
    private static readonly ulong[] table = MakeTable();

    /// <summary>
    /// The CRC-32 table of the gzip format (reflected polynomial 0xEDB88320).
    /// </summary>
    private static ulong[] MakeTable()
    {
      ulong[] result = new ulong[256];
      for (ulong n = 0; n < 256; n++)
      {
        ulong c = n;
        // Each entry is its index run through eight bit steps, xoring in the polynomial whenever
        // the low bit is set; entry 0 stays 0.
        for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320ul ^ (c >> 1) : c >> 1;
        result[n] = c;
      }
      return result;
    }
  }
}
