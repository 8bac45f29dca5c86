/*
 * Marks the start of action stack resolution and records what triggered it; callers that leave out
 * the argument get ActionStackResolutionTrigger.None.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeActionStackBegin : WorldStateChange
    {
        public ActionStackResolutionTrigger ResolutionTrigger { get; private set; } = ActionStackResolutionTrigger.None;
        
        public WorldStateChangeActionStackBegin( ActionStackResolutionTrigger setActionStackResolutionTrigger = ActionStackResolutionTrigger.None )
        {
            ResolutionTrigger = setActionStackResolutionTrigger;
        }
    }
}
