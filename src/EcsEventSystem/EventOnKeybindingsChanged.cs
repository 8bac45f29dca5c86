/*
 * Signals without any payload that keybindings changed; Create just returns an instance from the
 * event pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnKeybindingsChanged : Event<EventOnKeybindingsChanged>
    {
        public static EventOnKeybindingsChanged Create()
        {
            return Event.GetFromPool<EventOnKeybindingsChanged>();
        }
    }
}
