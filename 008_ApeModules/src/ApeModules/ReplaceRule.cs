/*
 * One regex substitution. Compile builds the regex, and ApplyToText replaces each match with the
 * replacement after variable substitution.
 */
namespace ApeModules
{
  using System;
  using System.Collections.Generic;
  using System.Text.RegularExpressions;

  internal class ReplaceRule
  {
    private readonly string pattern;

    private readonly string replacement;

    private Regex regex;

    public ReplaceRule(string pattern, string replacement)
    {
      this.pattern = pattern;
      // Backslash references are rewritten through BackslashReference before storing, so
      // Replacement returns the rewritten text, not the configured one.
      this.replacement = Http.DirectivePatterns.BackslashReference.Replace(replacement, "$$1");
    }

    public string Pattern
    {
      get
      {
        return this.pattern;
      }
    }

    public string Replacement
    {
      get
      {
        return this.replacement;
      }
    }

    public void Compile(bool ignoreCase)
    {
      try
      {
        // Singleline lets '.' match newlines, so a pattern can span lines of the page text.
        this.regex = new Regex(this.Pattern, RegexOptions.Compiled | RegexOptions.Singleline | (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None));
      }
      catch (ArgumentException ex)
      {
        throw new App.Errors.RegexCompileException(this.Pattern, ex);
      }
    }

    public string ApplyToText(string text, List<RewriteMap> filters, Core.IRequestContext context)
    {
      // Compile must have run first. The evaluator's return value is used literally, so group
      // references are resolved by SubstituteVariables rather than by Regex substitution syntax.
      return this.regex.Replace(text, (Match match) => this.ReplaceMatch(match, filters, context));
    }

    private string ReplaceMatch(Match match, List<RewriteMap> filters, Core.IRequestContext context)
    {
      Http.GroupList groups = new Http.GroupList(match);
      string result = RewriteFlagResolver.SubstituteVariables(context, this.Replacement, groups, Http.GroupList.Empty, filters);
      return result;
    }
  }
}
