/*
 * Ties WorldStateChangeLootShared to its own event type, adding no members.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnLootShared : EventWorldStateChange<WorldStateChangeLootShared, EventOnLootShared>
    {
    }
}
