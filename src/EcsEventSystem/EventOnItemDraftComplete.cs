/*
 * Ties WorldStateChangeItemDraftEnded to this event type, adding no members.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnItemDraftComplete : EventWorldStateChange<WorldStateChangeItemDraftEnded, EventOnItemDraftComplete>
    {
    }
}
