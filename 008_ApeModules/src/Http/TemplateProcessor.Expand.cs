namespace Http
{
  sealed partial class TemplateProcessor
  {
    /// <summary>
    /// Replaces one %x or %{name}x item by its resolver's value; an item without a resolver
    /// stays as written.
    /// </summary>
    private string ExpandMatch(System.Text.RegularExpressions.Match match)
    {
      char key = match.Groups[2].Value[0];
      if (match.Groups[1].Success)
      {
        VariableResolver handler;
        if (handlers.TryGetValue(key, out handler)) return handler(context, new RequestLevel(match.Groups[1].Value));
      }
      else
      {
        RequestResolver formatter;
        if (formatters.TryGetValue(key, out formatter)) return formatter(context, default(RequestLevel));
      }
      return match.Value;
    }
  }
}
