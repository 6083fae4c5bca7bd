/*
 * Holds one configuration scope's replace settings: named rule groups for output filters,
 * request-header rules and the page size limit. ReplaceModule fills it from directives. Attach
 * takes another context's groups and header rules when that context defines any. Evaluate rewrites
 * request headers when the request is at its BeginRequest stage. ResponseFilterFactory reads the
 * groups and BufferSize when it resolves a filter, and Describe prints the settings back in
 * directive form.
 */
namespace ApeModules
{
  using Talvotra.Ape;
  using System.Collections.Generic;
  using System.Web;

  internal sealed class ReplaceContext : LoggerBase, Core.IPolicy
  {
    public string Describe(bool html)
    {
      System.Text.StringBuilder text = new System.Text.StringBuilder();
      foreach (RuleGroup group in this.ruleGroups.Values)
      {
        // CaseIgnore is printed when the group's Enabled flag is set, because HandleDirective
        // stores that keyword's presence in Enabled.
        text.AppendLine("ReplaceFilterDefine " + group.Name + (group.Enabled ? " CaseIgnore" : ""));
        foreach (ReplaceRule rule in group.Rules) text.AppendLine("ReplacePattern " + group.Name + " \"" + rule.Pattern + "\" \"" + rule.Replacement + "\"");
        foreach (HeaderReplaceRule rule in group.HeaderRules) text.AppendLine("HeaderReplacePattern " + group.Name + " " + rule.HeaderName + " \"" + rule.Pattern + "\" \"" + rule.Replacement + "\"");
      }
      foreach (HeaderReplaceRule rule in this.headerRules) text.AppendLine("RequestHeaderPattern " + rule.HeaderName + " \"" + rule.Pattern + "\" \"" + rule.Replacement + "\"");
      if (this.bufferSize.IsSet) text.AppendLine("ReplacePageSizeLimit " + this.BufferSize);
      // For HTML the text is encoded first and each newline then becomes <br/>, so the inserted
      // tags are not escaped.
      return html ? HttpUtility.HtmlEncode(text.ToString()).Replace("\n", "<br/>") : text.ToString();
    }

    /// <summary>
    /// At the start, the RequestHeaderPattern rules on the request's headers (opened for the
    /// change as mod_headers does); the filters work at the output through the resolver.
    /// </summary>
    public Core.Verdict Evaluate(Core.IRequestContext context)
    {
      if (((Ape.Web.RequestContext)context).State2 != Core.CachePolicyFlags.BeginRequest || this.headerRules.Count == 0) return Core.Verdict.Continue;
      System.Collections.Specialized.NameValueCollection headers = context.Request.Headers;
      // Request headers are read-only, and clearing the non-public IsReadOnly flag by reflection
      // lets the loop below assign new values.
      typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(headers, false, null);
      foreach (HeaderReplaceRule rule in this.headerRules)
      {
        string value = headers[rule.HeaderName];
        // Headers absent from the request are skipped, so a rule never adds a header. Each rule
        // reads the value left by earlier rules for the same header.
        if (value != null) headers[rule.HeaderName] = rule.ApplyToText(value, new List<RewriteMap>(), context);
      }
      return Core.Verdict.Continue;
    }
    public void Attach(Core.IPolicy policy)
    {
      ReplaceContext other = (ReplaceContext)policy;
      // Rule groups and header rules are shared by reference with the other context, not copied;
      // a context that defines none keeps those it has (a size limit alone kept no filter).
      if (other.ruleGroups.Count > 0) this.ruleGroups = other.ruleGroups;
      this.bufferSize.CopyFrom(other.bufferSize);
      if (other.headerRules.Count > 0) this.headerRules = other.headerRules;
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
    /// Defaults to 2,097,152 bytes (2 MiB), the same value as ReplaceModule.MaxBodySize.
    /// </summary>
    private readonly Http.LongBox bufferSize = new Http.LongBox(2097152L);

    private List<HeaderReplaceRule> headerRules = new List<HeaderReplaceRule>();
  }
}
