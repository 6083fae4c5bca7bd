namespace ApeModules
{
  using System.Web;

  /// <summary>
  /// Shared resolver instance exposed through ReplaceModule.
  /// </summary>
  internal class ResponseFilterFactory : LoggerBase, Core.IResolver
  {
  }
}
