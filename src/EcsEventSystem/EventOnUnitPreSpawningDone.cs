/*
 * Pooled event wrapping a WorldStateChangeUnitPreSpawningDone, with no members of its own.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitPreSpawningDone : EventWorldStateChange<WorldStateChangeUnitPreSpawningDone, EventOnUnitPreSpawningDone>
    {
    }
}
