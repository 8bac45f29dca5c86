/*
 * Pooled event wrapping a WorldStateChangeItemDrafted, relying entirely on the generic base.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnItemDrafted : EventWorldStateChange<WorldStateChangeItemDrafted, EventOnItemDrafted>
    {
    }
}
