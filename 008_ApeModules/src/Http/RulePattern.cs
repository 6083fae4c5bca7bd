/*
 * Read-only pair of a ResponseOptionFlags value and a Regex, both fixed in the constructor.
 */
namespace Http
{
  using System.Text.RegularExpressions;

  internal class RulePattern
  {
    private readonly ResponseOptionFlags source;

    private readonly Regex pattern;

    public RulePattern(ResponseOptionFlags source, Regex pattern)
    {
      this.source = source;
      this.pattern = pattern;
    }

    public ResponseOptionFlags Source
    {
      get
      {
        return this.source;
      }
    }

    public Regex Pattern
    {
      get
      {
        return this.pattern;
      }
    }
  }
}
