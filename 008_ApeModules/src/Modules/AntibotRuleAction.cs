namespace Modules
{
    /// <summary>
    /// Marker actions with no members of their own in this file.
    /// </summary>
    partial class RequestPathAction : IFreezeRegistrar
    {
        /// <summary>
        /// Bans the record for its timeout.
        /// </summary>
        public void Register(Core.IRequestContext context, ClientRecord record)
        {
            record.Ban(System.DateTime.Now);
        }
    }

    partial class DebugHeaderAction : IFreezeRegistrar
    {
        private string reactionScript;

        public DebugHeaderAction(string aReactionScript)
        {
            reactionScript = aReactionScript;
        }

        /// <summary>
        /// The rule's action for a refused request: a status code, a URL to redirect to, or a
        /// local path served instead.
        /// </summary>
        public void Register(Core.IRequestContext context, ClientRecord record)
        {
            int status;
            if (int.TryParse(reactionScript, out status)) context.EndWithError(status, "");
            else if (reactionScript.StartsWith("http://") || reactionScript.StartsWith("https://")) context.EndWithError(302, reactionScript);
            else System.Web.HttpContext.Current.RewritePath(reactionScript);
        }
    }
}
