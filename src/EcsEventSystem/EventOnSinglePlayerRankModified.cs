/*
 * Ties WorldStateChangeSinglePlayerRankModified to its own event type, adding no members beyond
 * the base.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnSinglePlayerRankModified :
        EventWorldStateChange<
            WorldStateChangeSinglePlayerRankModified, 
            EventOnSinglePlayerRankModified>
    {
    }
}
