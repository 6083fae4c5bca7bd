namespace ApeModules
{
  using Talvotra.Ape;
  using System.Collections.Generic;
  using System.Web;

  /// <summary>
  /// Per-URL configuration: named rule groups, header rules and the body size limit.
  /// </summary>
  internal sealed class ReplaceContext : LoggerBase, Core.IPolicy
  {
      // Not in the first commit: written with the module.
      public string Describe(bool html) { throw new System.NotImplementedException(); }
      public Core.Verdict Evaluate(Core.IRequestContext context) { throw new System.NotImplementedException(); }
    public void Attach(Core.IPolicy policy)
    {
      ReplaceContext other = (ReplaceContext)policy;
      // Rule groups and header rules are shared by reference with the other context, not copied,
      // so later changes to either show in both.
      this.ruleGroups = other.ruleGroups;
      // The size is copied into this context's own box instead of sharing the other box.
      this.bufferSize.CopyFrom(other.bufferSize);
      this.headerRules = other.headerRules;
    }

    public override string ToString()
    {
      return ReplaceModule.moduleIdentifier;
    }

    internal Dictionary<string, RuleGroup> RuleGroups
    {
      get
      {
        return this.ruleGroups;
      }
    }

    internal long BufferSize
    {
      get
      {
        return (long)this.bufferSize;
      }
      set
      {
        this.bufferSize.Value = value;
      }
    }

    internal List<HeaderReplaceRule> HeaderRules
    {
      get
      {
        return this.headerRules;
      }
    }

    private Dictionary<string, RuleGroup> ruleGroups = new Dictionary<string, RuleGroup>();

    /// <summary>
    /// Defaults to 2097152 bytes (2 MiB) until configured otherwise.
    /// </summary>
    private readonly Http.LongBox bufferSize = new Http.LongBox(2097152L);

    private List<HeaderReplaceRule> headerRules = new List<HeaderReplaceRule>();
  }
}
