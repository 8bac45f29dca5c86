/*
 * Requests that interactive rebinding start for one KeybindEntry, which Create stores without any
 * check on the entry.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventRequestStartInteractiveKeybind : Event<EventRequestStartInteractiveKeybind>
    {
        public KeybindEntry KeybindEntry { get; private set; }

        public static EventRequestStartInteractiveKeybind Create(KeybindEntry keybindEntry)
        {
            EventRequestStartInteractiveKeybind msg = Event.GetFromPool<EventRequestStartInteractiveKeybind>();
            msg.KeybindEntry = keybindEntry;
            return msg;
        }
    }
}
