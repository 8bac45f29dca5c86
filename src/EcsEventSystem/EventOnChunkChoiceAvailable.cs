/*
 * Pooled event wrapping a WorldStateChangeChunkChoiceAvailable, with nothing added beyond the
 * generic base.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnChunkChoiceAvailable : EventWorldStateChange<WorldStateChangeChunkChoiceAvailable, EventOnChunkChoiceAvailable>
    {
    }
}
