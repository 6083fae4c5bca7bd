namespace Modules
{
    /// <summary>
    /// Marker actions with no members of their own in this file.
    /// </summary>
    class RequestPathAction : IFreezeRegistrar
    {
    }

    class DebugHeaderAction : IFreezeRegistrar
    {
        private string reactionScript;

        public DebugHeaderAction(string aReactionScript)
        {
            reactionScript = aReactionScript;
        }
    }
}
