namespace Modules
{
    /// <summary>
    /// Marker actions with no members of their own in this file.
    /// </summary>
    partial class RequestPathAction : IFreezeRegistrar
    {
    }

    partial class DebugHeaderAction : IFreezeRegistrar
    {
        private string reactionScript;

        public DebugHeaderAction(string aReactionScript)
        {
            reactionScript = aReactionScript;
        }
    }
}
