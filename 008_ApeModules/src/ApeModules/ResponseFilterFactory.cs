namespace ApeModules
{
  using System.Web;

  /// <summary>
  /// Shared resolver instance exposed through ReplaceModule.
  /// </summary>
  internal class ResponseFilterFactory : LoggerBase, Core.IResolver
  {
    /// <summary>
    /// The filter of the ReplaceFilterDefine group of that name in the request's configuration:
    /// its header rules go on the response headers now, its body rules at the end of the output.
    /// </summary>
    public Core.ModuleStream Resolve(Core.IRequestContext context, string name)
    {
      ReplaceContext config = ((Ape.Web.RequestContext)context).Primary.GetNode(ReplaceModule.moduleIdentifier) as ReplaceContext;
      RuleGroup group;
      if (config == null || !config.RuleGroups.TryGetValue(name.ToLowerInvariant(), out group)) return null;
      foreach (HeaderReplaceRule rule in group.HeaderRules)
      {
        string value = context.Response.Headers[rule.HeaderName];
        if (value != null) context.Response.Headers[rule.HeaderName] = rule.ApplyToText(value, new System.Collections.Generic.List<RewriteMap>(), context);
      }
      return group.Rules.Count == 0 ? null : new ReplaceFilter(context, group, config.BufferSize);
    }
  }
}
