/*
 * A ReplaceRule that also carries the name of the header whose value its pattern rewrites.
 */
namespace ApeModules
{
  internal class HeaderReplaceRule : ReplaceRule
  {
    private readonly string headerName;

    public HeaderReplaceRule(string headerName, string pattern, string replacement) : base(pattern, replacement)
    {
      this.headerName = headerName;
    }

    public string HeaderName
    {
      get
      {
        return this.headerName;
      }
    }
  }
}
