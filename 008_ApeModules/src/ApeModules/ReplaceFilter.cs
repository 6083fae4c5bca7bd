namespace ApeModules
{
  /// <summary>
  /// Buffered response stream bound to one rule group, limited to maxSize bytes.
  /// </summary>
  internal partial class ReplaceFilter : Http.TextBufferedStream
  {
    private readonly RuleGroup ruleGroup;

    public ReplaceFilter(Core.IRequestContext context, RuleGroup ruleGroup, long maxSize) : base(context, maxSize)
    {
      this.ruleGroup = ruleGroup;
    }

    public override string ModuleName
    {
      get
      {
        return ReplaceModule.ModuleKey;
      }
    }

    public override int ModuleVersion
    {
      get
      {
        // Fixed module version reported by this filter.
        return 5;
      }
    }
  }
}
