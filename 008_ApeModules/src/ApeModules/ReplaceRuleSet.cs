namespace ApeModules
{
  using Talvotra.Ape;
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Holds rule sets gathered from configuration; Attach appends another set's rules after this
  /// one's.
  /// </summary>
  internal sealed class ReplaceRuleSet : LoggerBase, Core.IPolicy
  {
      // Not in the first commit: written with the module.
      public string Describe(bool html) { throw new System.NotImplementedException(); }
      public Core.Verdict Evaluate(Core.IRequestContext context) { throw new System.NotImplementedException(); }
    private readonly Http.TemplateProcessor templateProcessor;

    private readonly List<IConditionSet> rules = new List<IConditionSet>();

    public ReplaceRuleSet()
    {
      this.templateProcessor = new Http.TemplateProcessor();
      // Registers the resolver under the 'e' key of the template processor.
      this.templateProcessor.Handlers['e'] = new Http.VariableResolver(RequestFormatter.ase);
    }

    public IList<IConditionSet> Rules
    {
      get
      {
        return this.rules;
      }
    }

    public void Attach(Core.IPolicy policy)
    {
      // The cast assumes the attached policy is also a ReplaceRuleSet; any other type throws
      // InvalidCastException.
      this.rules.AddRange(((ReplaceRuleSet)policy).Rules);
    }

    public override string ToString()
    {
      return SslModuleNames.alw;
    }

    /// <summary>
    /// Substitutes $1, $2... with values in order, e.g. "$1-$2" with ["a","b"] gives "a-b". "$1"
    /// also matches inside "$10", so "$10" becomes "a0" before index 10 is reached.
    /// </summary>
    private static string ReplaceGroupReferences(IList<string> values, string template)
    {
      string text = template;
      for (int i = 0; i < values.Count; i++)
      {
        text = text.Replace("$" + (i + 1), values[i]);
      }
      return text;
    }
  }
}
