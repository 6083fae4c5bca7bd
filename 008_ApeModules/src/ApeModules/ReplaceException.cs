/*
 * An ApeException carrying a message; UrlParser throws it for rejected links.
 */
namespace ApeModules
{
  internal class ReplaceException : App.Errors.ApeException
  {
    public ReplaceException(string message) : base(message)
    {
    }
  }
}
