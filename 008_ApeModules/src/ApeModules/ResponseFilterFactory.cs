namespace ApeModules
{
  using System.Web;

  /// <summary>
  /// Shared resolver instance exposed through ReplaceModule.
  /// </summary>
  internal class ResponseFilterFactory : LoggerBase, Core.IResolver
  {
      // Not in the first commit: written with the module.
      public Core.ModuleStream Resolve(Core.IRequestContext context, string name) { throw new System.NotImplementedException(); }
  }
}
