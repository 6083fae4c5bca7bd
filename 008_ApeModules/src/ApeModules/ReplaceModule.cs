/*
 * Registers the replace directives and turns each one into settings in a ReplaceContext, built
 * empty for each scope. ReplaceFilterDefine creates a rule group and registers its name with the
 * shared ResponseFilterFactory. Pattern directives that name a group must therefore follow its
 * definition, and the group's case flag is fixed into each rule when it is compiled. The module
 * runs both as a content filter and at the start of a request.
 */
namespace ApeModules
{
  using Talvotra.Ape;

  internal sealed class ReplaceModule : LoggerBase, Core.IRuleSet
  {
    /// <summary>
    /// ReplaceFilterDefine name [CaseIgnore] (the name becomes an output filter);
    /// ReplacePattern name pattern replacement; HeaderReplacePattern name header pattern
    /// replacement; RequestHeaderPattern header pattern replacement; ReplacePageSizeLimit bytes.
    /// </summary>
    public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit)
    {
      ReplaceContext config = (ReplaceContext)policy;
      System.Collections.Generic.List<string> args = new System.Collections.Generic.List<string>();
      // Only the first raw argument is split into quoted values; a failed split or an empty result
      // rejects the directive.
      if (!Http.ServerTools.ExtractQuotedValues(arguments[0], args) || args.Count == 0) return false;
      RuleGroup group;
      // The cases match lower-case directive names only.
      switch (directive)
      {
        case "replacefilterdefine":
          // Group keys are lower-cased, so names match case-insensitively, and defining a name
          // again replaces the group along with its rules. The second argument, compared
          // case-insensitively, sets the CaseIgnore flag.
          config.RuleGroups[args[0].ToLowerInvariant()] = new RuleGroup(args.Count > 1 && string.Compare(args[1], "CaseIgnore", true) == 0, args[0]);
          ((Ape.Web.ConfigBlock)context).GetProvider().SetEntry(args[0], ResponseFilterInstance);
          return true;
        case "replacepattern":
          // Needs exactly a name, a pattern and a replacement, and a group defined earlier in the
          // same context.
          if (args.Count != 3 || !config.RuleGroups.TryGetValue(args[0].ToLowerInvariant(), out group)) return false;
          ReplaceRule rule = new ReplaceRule(args[1], args[2]);
          // Compile throws RegexCompileException for an invalid pattern, so a bad rule is never
          // added.
          rule.Compile(group.Enabled);
          group.Rules.Add(rule);
          return true;
        case "headerreplacepattern":
          if (args.Count != 4 || !config.RuleGroups.TryGetValue(args[0].ToLowerInvariant(), out group)) return false;
          HeaderReplaceRule headerRule = new HeaderReplaceRule(args[1], args[2], args[3]);
          headerRule.Compile(group.Enabled);
          group.HeaderRules.Add(headerRule);
          return true;
        case "requestheaderpattern":
          if (args.Count != 3) return false;
          HeaderReplaceRule requestRule = new HeaderReplaceRule(args[0], args[1], args[2]);
          // Request-header rules belong to no group, so they always match case-sensitively.
          requestRule.Compile(false);
          config.HeaderRules.Add(requestRule);
          return true;
        case "replacepagesizelimit":
          // long.Parse throws on non-numeric input; arguments after the first are ignored.
          config.BufferSize = long.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture);
          return true;
      }
      // Unknown directives are declined.
      return false;
    }
    public Core.ApeOption[] Directives
    {
      get
      {
        return this.options;
      }
    }

    public string ModuleName
    {
      get
      {
        return moduleIdentifier;
      }
    }

    public string SourceFile
    {
      get
      {
        return "modules/mod_replace.c";
      }
    }

    public Core.CachePolicyFlags Kind
    {
      get
      {
        // RequestHeaderPattern changes the request at its start.
        return Core.CachePolicyFlags.ContentFilter | Core.CachePolicyFlags.BeginRequest;
      }
    }

    public Core.IPolicy Build(Core.IUrlContext context)
    {
      // Each scope starts empty; ReplaceContext.Attach combines scopes.
      return new ReplaceContext();
    }

    public override string ToString()
    {
      return moduleIdentifier;
    }

    /// <summary>
    /// Same value as the default page size limit in ReplaceContext.
    /// </summary>
    public const long MaxBodySize = 2097152L;

    private readonly Core.ApeOption[] options = new Core.ApeOption[]
    {
      new Core.ApeOption("ReplaceFilterDefine", Core.ContentCategory.DefineArgs, Core.FileAccessFlags.All, EAllowOverride.FileInfo, "Defines the name and parameters of the new filter"),
      new Core.ApeOption("ReplacePattern", Core.ContentCategory.PatternArgs, Core.FileAccessFlags.All, EAllowOverride.FileInfo, "Configures match and replace patterns for the filter using regular expressions"),
      new Core.ApeOption("HeaderReplacePattern", Core.ContentCategory.HeaderPatternArgs, Core.FileAccessFlags.All, EAllowOverride.FileInfo, "Configures regular-expressions-based match and replace patterns for the filter to alter response headers"),
      new Core.ApeOption("RequestHeaderPattern", Core.ContentCategory.PatternArgs, Core.FileAccessFlags.All, EAllowOverride.FileInfo, "Configures regular-expressions-based match and replace patterns for the filter to alter request headers"),
      new Core.ApeOption("ReplacePageSizeLimit", Core.ContentCategory.SingleArg, Core.FileAccessFlags.All, EAllowOverride.FileInfo, "Configures maximum text length for processing")
    };

    /// <summary>
    /// Returned by ToString in both classes and used by ResponseFilterFactory to find the
    /// ReplaceContext in the request's configuration.
    /// </summary>
    internal static readonly string moduleIdentifier = "replace_module";

    public static string ModuleKey = "mod_replace";

    public static readonly ResponseFilterFactory ResponseFilterInstance = new ResponseFilterFactory();
  }
}
