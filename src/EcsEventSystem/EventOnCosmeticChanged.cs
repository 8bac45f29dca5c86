/*
 * Pooled event wrapping a WorldStateChangePlayerCosmeticChanged. Its only change to the base is a
 * pool size figure of 300.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnCosmeticChanged : EventWorldStateChange<WorldStateChangePlayerCosmeticChanged, EventOnCosmeticChanged>
    {
        public override int GetGenericPoolMaxExpectedSize() { return 300; }

    }
}
