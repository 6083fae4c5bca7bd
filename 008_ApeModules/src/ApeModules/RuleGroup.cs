/*
 * A named set from ReplaceFilterDefine. Enabled holds its CaseIgnore flag, Rules rewrite the
 * response body and HeaderRules rewrite response headers.
 */
namespace ApeModules
{
  using System.Collections.Generic;

  internal class RuleGroup
  {
    private readonly bool enabled;

    private readonly string name;

    /// <summary>
    /// The properties return these mutable lists directly. HandleDirective appends to them in
    /// directive order, which is the order in which the rules run.
    /// </summary>
    private readonly List<ReplaceRule> rules = new List<ReplaceRule>();

    private readonly List<HeaderReplaceRule> headerRules = new List<HeaderReplaceRule>();

    public RuleGroup(bool enabled, string name)
    {
      this.enabled = enabled;
      this.name = name;
    }

    public bool Enabled
    {
      get
      {
        return this.enabled;
      }
    }

    public List<ReplaceRule> Rules
    {
      get
      {
        return this.rules;
      }
    }

    public List<HeaderReplaceRule> HeaderRules
    {
      get
      {
        return this.headerRules;
      }
    }

    public string Name
    {
      get
      {
        return this.name;
      }
    }
  }
}
