/*
 * Pooled event wrapping a WorldStateChangeNpcDialogueSeen, relying entirely on the generic base.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnNpcDialogueSeen : EventWorldStateChange<WorldStateChangeNpcDialogueSeen, EventOnNpcDialogueSeen>
    {
    }
}
