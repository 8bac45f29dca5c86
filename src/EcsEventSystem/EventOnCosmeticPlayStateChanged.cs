/*
 * Pooled event named for play-state changes. It carries a WorldStateChangeCosmeticPlaying and has
 * no members of its own.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnCosmeticPlayStateChanged : EventWorldStateChange<WorldStateChangeCosmeticPlaying, EventOnCosmeticPlayStateChanged>
    {
    }
}
