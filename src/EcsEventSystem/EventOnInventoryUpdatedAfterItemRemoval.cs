/*
 * Pooled event wrapping a WorldStateChangeInventoryUpdatedAfterItemRemoval, with creation and
 * copying inherited from the base.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnInventoryUpdatedAfterItemRemoval : EventWorldStateChange<WorldStateChangeInventoryUpdatedAfterItemRemoval, EventOnInventoryUpdatedAfterItemRemoval>
    {
    }
}
