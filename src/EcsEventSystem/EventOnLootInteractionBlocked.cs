/*
 * Pooled event wrapping a WorldStateChangeLootInteractionBlocked, with no members of its own.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnLootInteractionBlocked : EventWorldStateChange<WorldStateChangeLootInteractionBlocked, EventOnLootInteractionBlocked>
    {
    }
}
