/*
 * Runs condition sets whose Rank matches the request's current stage, and each one that evaluates
 * true sets or removes its named variables in the request store. A value is built by putting the
 * condition results in place of $1, $2 and so on in its template. The template is then rendered by
 * a processor whose 'e' handler resolves environment variables. Attach appends another set's rules
 * after this set's own.
 */
namespace ApeModules
{
  using Talvotra.Ape;
  using System;
  using System.Collections.Generic;

  internal sealed class ReplaceRuleSet : LoggerBase, Core.IPolicy
  {
      public string Describe(bool html)
      {
        return this.rules.Count + " rule(s)";
      }

      /// <summary>
      /// Each rule of the current stage whose conditions hold sets (or unsets) its variables.
      /// </summary>
      public Core.Verdict Evaluate(Core.IRequestContext context)
      {
        Ape.Web.RequestContext request = (Ape.Web.RequestContext)context;
        foreach (IConditionSet rule in this.rules)
        {
          IList<string> results;
          if (rule.Rank != request.State2 || !rule.TryEvaluate(context, out results)) continue;
          foreach (INamedValue variable in rule.NamedConditions.Values)
          {
            if (variable.Enabled) request.Store.TrySet(variable.Value2, this.templateProcessor.RenderTemplate(ReplaceGroupReferences(results, variable.Limit), context));
            else request.Store.Remove(variable.Value2);
          }
        }
        return Core.Verdict.Continue;
      }
    private readonly Http.TemplateProcessor templateProcessor;

    private readonly List<IConditionSet> rules = new List<IConditionSet>();

    public ReplaceRuleSet()
    {
      this.templateProcessor = new Http.TemplateProcessor();
      this.templateProcessor.Handlers['e'] = new Http.VariableResolver(RequestFormatter.EnvironmentVariable);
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
      // Rules accumulate here, where ReplaceContext.Attach replaces them.
      this.rules.AddRange(((ReplaceRuleSet)policy).Rules);
    }

    public override string ToString()
    {
      return SslModuleNames.alw;
    }

    /// <summary>
    /// Example: values ["x","y"] and template "a$2$1" give "ayx". References beyond values.Count,
    /// such as "$3", stay as literal text.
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
