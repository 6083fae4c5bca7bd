namespace Http
{
  // Members the code calls that the classes' own files lack.
  static partial class ServerTools
  {
    /// <summary>
    /// The URL made absolute on the request's own server.
    /// </summary>
    public static string MakeAbsolute(Core.IRequestContext context, string url)
    {
      return new System.Uri(context.Request.Url, url).ToString();
    }
  }

  internal partial class UrlParser
  {
    /// <summary>
    /// Sets the query from its text.
    /// </summary>
    public void SetQuery(string value)
    {
      this.QueryParameters = ParseQueryString(value);
    }
  }
}
