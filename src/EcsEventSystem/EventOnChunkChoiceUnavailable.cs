/*
 * Pooled event wrapping a WorldStateChangeChunkChoiceUnavailable, with nothing added beyond the
 * generic base.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnChunkChoiceUnavailable : EventWorldStateChange<WorldStateChangeChunkChoiceUnavailable, EventOnChunkChoiceUnavailable>
    {
    }
}
