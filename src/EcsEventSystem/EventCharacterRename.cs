/*
 * Wraps a WorldStateChangeCharacterRename in a pooled event and adds nothing to the generic base.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventCharacterRename : EventWorldStateChange<WorldStateChangeCharacterRename, EventCharacterRename>
    {
    }
}
