namespace Http
{
  static partial class ServerTools
  {
    /// <summary>
    /// The request line: method, URL and protocol (log format %r).
    /// </summary>
    public static string GetRawRequest(Core.IRequestContext context)
    {
      return context.Request.HttpMethod + " " + context.Request.RawUrl + " " + context.GetServerVariable("SERVER_PROTOCOL");
    }
  }
}
