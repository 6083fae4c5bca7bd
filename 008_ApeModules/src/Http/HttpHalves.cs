namespace Http
{
  // Members the first commit calls but does not hold (obfuscated names as the code calls them).
  static partial class ServerTools
  {
    // Not in the first commit: written with the module.
    public static string bgl(string text) { throw new System.NotImplementedException(); }
    public static string bgi(Core.IRequestContext context, string url) { throw new System.NotImplementedException(); }
  }

  internal partial class UrlParser
  {
    // Not in the first commit: written with the module.
    public void eam(string value) { throw new System.NotImplementedException(); }
  }
}
