/*
 * Pooled event wrapping a WorldStateChangeChunkPruned, relying entirely on the generic base.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnChunkPruned : EventWorldStateChange<WorldStateChangeChunkPruned, EventOnChunkPruned>
    {
    }
}
