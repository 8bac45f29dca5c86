/*
 * Request without payload to reset every keybinding, taken from the event pool by Create.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventRequestResetAllKeybindings : Event<EventRequestResetAllKeybindings>
    {
        public static EventRequestResetAllKeybindings Create()
        {
            return Event.GetFromPool<EventRequestResetAllKeybindings>();
        }
    }
}
