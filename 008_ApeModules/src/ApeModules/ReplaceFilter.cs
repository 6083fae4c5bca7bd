/*
 * An output filter that buffers the page text up to a size limit and, at Finish, runs one rule
 * group's body rules over it.
 */
namespace ApeModules
{
  internal partial class ReplaceFilter : Http.TextBufferedStream
  {
    private readonly RuleGroup ruleGroup;

    public ReplaceFilter(Core.IRequestContext context, RuleGroup ruleGroup, long maxSize) : base(context, maxSize)
    {
      this.ruleGroup = ruleGroup;
    }

    /// <summary>
    /// The group's body rules over the held page text, in order.
    /// </summary>
    protected override void Finish()
    {
      // When nothing was buffered, nothing is written back.
      if (this.buffer.Length == 0L) return;
      string text = this.ReadText();
      // Each rule runs on the previous rule's output, so the order of the ReplacePattern
      // directives matters.
      foreach (ReplaceRule rule in this.ruleGroup.Rules) text = rule.ApplyToText(text, new System.Collections.Generic.List<RewriteMap>(), this.context);
      this.WriteText(text);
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
        return 5;
      }
    }
  }
}
