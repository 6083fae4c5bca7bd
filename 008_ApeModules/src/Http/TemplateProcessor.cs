/*
 * Expands templates against a request: escape sequences are turned into control characters, each
 * match of the shared template pattern is replaced by a callback, and "%%" becomes "%". The
 * character-keyed formatter and handler tables are exposed for registration.
 */
namespace Http
{
	using System;
  using System.Web;
  using Core;

	sealed partial class	TemplateProcessor:	ApeModules.LoggerBase
	{
    private	readonly System.Collections.Generic.IDictionary<char, RequestResolver> formatters = new System.Collections.Generic.Dictionary<char, RequestResolver>();
    private	readonly System.Collections.Generic.IDictionary<char, VariableResolver> handlers = new System.Collections.Generic.Dictionary<char, VariableResolver>();

    public	System.Collections.Generic.IDictionary<char, RequestResolver> Formatters { get { return formatters; } }
    public	System.Collections.Generic.IDictionary<char, VariableResolver> Handlers { get { return handlers; } }

    private	IRequestContext context;

    public string RenderTemplate(string template, IRequestContext requestContext)
    {
			string	text	= template.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\r", "\r");

      // Kept in a field because a MatchEvaluator receives only the Match.
      context =	requestContext;

			return	DirectivePatterns.TemplateItem.Replace(text, ExpandMatch).Replace("%%", "%");
		}

    public override string ToString()
    {
      return ApeModules.AppInfo.ark;
    }
  }
}
