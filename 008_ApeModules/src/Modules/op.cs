using Microsoft.Web.Administration;
using Talvotra.Ape;

namespace Modules
{
  internal class GzipModule : ApeModules.LoggerBase, Core.IRuleSet
  {
      // Not in the first commit: written with the module.
      public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit) { throw new System.NotImplementedException(); }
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
    public override string ToString()
    {
      return deflateModuleName;
    }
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
      argument = args[0].Trim();
    }

    /// <summary>
    /// Only "yes" in any case counts as enabled; "on", "1" and "true" are treated as disabled.
    /// </summary>
    public bool IsEnabled() { return argument.ToLowerInvariant() == "yes"; }
    public int GetInt()
    {
      try
      {
        // Parses using the current culture; non-numeric text and values outside Int32 are rethrown
        // as the module's own parse exceptions, keeping the raw argument.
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

    /// <summary>
    /// The first argument selects the filter kind and the second is the pattern, so at least two
    /// arguments are required. "handler" is recognized but rejected as unsupported, while unknown
    /// kinds raise a DirectiveException.
    /// </summary>
    private void ParseFilter(System.Collections.Generic.ICollection<ErrorInfo> items)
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

      item.Detail = arguments[1].Trim();
      items.Add(item);
    }
  }

  internal sealed class GzipConfig : ApeModules.LoggerBase, Core.IPolicy
  {
      // Not in the first commit: written with the module.
      public void Attach(Core.IPolicy parent) { throw new System.NotImplementedException(); }
      public Core.Verdict Evaluate(Core.IRequestContext context) { throw new System.NotImplementedException(); }
    public System.Collections.Generic.IList<ErrorInfo> IncludeItems { get { return includeItems; } }
    public System.Collections.Generic.IList<ErrorInfo> ExcludeItems { get { return excludeItems; } }

    public bool IsIncludeEnabled { get { return includeEnabled.Value; } set { includeEnabled.Value = value; } }
    public bool IsExcludeEnabled { get { return excludeEnabled.Value; } set { excludeEnabled.Value = value; } }
    public bool SendVaryEnabled { get { return sendVary.Value; } set { sendVary.Value = value; } }

    /// <summary>
    /// NotSet is ignored on assignment, so once a level is set it cannot be cleared back to NotSet.
    /// </summary>
    public FreezeFlags CompressionLevel { get { return compressionLevel; } set { if (FreezeFlags.NotSet != value) compressionLevel = value; } }

    public int DeflateLevel { get { return deflateLevel.Value; } set { deflateLevel.Value = value; } }

    /// <summary>
    /// Negative sizes are stored by magnitude, so -1024 becomes 1024.
    /// </summary>
    public long MinimumFileSize { get { return minimumFileSize.Value; } set { minimumFileSize.Value = System.Math.Abs(value); } }
    public long MaximumFileSize { get { return maximumFileSize.Value; } set { maximumFileSize.Value = System.Math.Abs(value); } }

    public string Describe(bool verbose)
    {
      System.Text.StringBuilder builder = new System.Text.StringBuilder();
      return builder.ToString();
    }

    public override string ToString()
    {
      return GzipModule.moduleName;
    }

    /// <summary>
    /// Any failure to read the file, such as a missing path or denied access, is logged and treated
    /// as not accepted.
    /// </summary>
    private bool IsSizeAccepted(string path)
    {
      try
      {
        System.IO.FileInfo file = new System.IO.FileInfo(path);
        // A file is rejected when it is larger than the value held in minimumFileSize or smaller
        // than the value held in maximumFileSize; an unset limit skips its check.
        if (minimumFileSize.IsSet && file.Length > (long)minimumFileSize)
        {
          return false;
        }
        if (maximumFileSize.IsSet && file.Length < (long)maximumFileSize)
        {
          return false;
        }
        return true;
      }
      catch (System.Exception ex)
      {
        LogError(ex.Message);
      }
      return false;
    }
    private readonly System.Collections.Generic.List<ErrorInfo> excludeItems = new System.Collections.Generic.List<ErrorInfo>();

    private readonly System.Collections.Generic.List<ErrorInfo> includeItems = new System.Collections.Generic.List<ErrorInfo>();
    /// <summary>
    /// Both include and exclude filtering start disabled; Vary sending starts enabled.
    /// </summary>
    private readonly Http.BoolBox includeEnabled = new Http.BoolBox(false);
    private readonly Http.BoolBox excludeEnabled = new Http.BoolBox(false);
    private readonly Http.BoolBox sendVary = new Http.BoolBox(true);

    private FreezeFlags compressionLevel;
    public const FreezeFlags DefaultLevel = FreezeFlags.Moderate;
    /// <summary>
    /// The deflate level starts at 6.
    /// </summary>
    private readonly Http.IntBox deflateLevel = new Http.IntBox(6);

    private readonly Http.LongBox minimumFileSize = new Http.LongBox();
    private readonly Http.LongBox maximumFileSize = new Http.LongBox();
  }

  internal sealed class GzipAcceptPolicy : IContentPolicy
  {
    /// <summary>
    /// Returns false when the header is absent or empty; the regex is a fixed literal, so the
    /// ArgumentException handler does not change the result for valid input.
    /// </summary>
    private static bool AcceptsCompression(string headerName, System.Collections.Specialized.NameValueCollection headers)
    {
      string value = headers[headerName];
      try
      {
        if (!System.String.IsNullOrEmpty(value))
        {
          // The token must stand alone: it must be bounded by the start or end of the value or by
          // a non-word character. So "gzip;q=1", "x-gzip" and "deflate" match, while "gzipped"
          // does not.
          return System.Text.RegularExpressions.Regex.Match(value, "(?:^|[^\\w])(?:(?:x-)?gzip|deflate)(?:$|[^\\w])",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success;
        }
      }
      catch (System.ArgumentException)
      {
      }
      return false;
    }
  }

  internal sealed class Crc32
  {
    /// <summary>
    /// Takes and returns a finalized CRC: the incoming value is inverted, bytes are folded in, and
    /// the result is inverted again, so calls can be chained over consecutive chunks. Only the
    /// first length bytes of data are read; length must not exceed data.Length.
    /// </summary>
    public static ulong UpdateCrc(ulong crc, byte[] data, int length)
    {
      ulong value = crc ^ 0xFFFFFFFFul;

      for (int i = 0; length > i; i++)
      {
        // Table-driven step for one byte: the low 8 bits of the running value, XORed with the
        // byte, select the table entry.
        value = table[(value ^ data[i]) & 0xFF] ^ (value >> 8);
      }

      return value ^ 0xFFFFFFFFul;
    }
    private static readonly ulong[] table;
  }
}
