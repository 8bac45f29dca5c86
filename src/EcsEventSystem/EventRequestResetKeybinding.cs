/*
 * Requests a reset of one keybinding, identified by the KeybindEntry passed to Create, which
 * stores it without a check.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventRequestResetKeybinding : Event<EventRequestResetKeybinding>
    {
        public KeybindEntry KeybindEntry { get; private set; }

        public static EventRequestResetKeybinding Create(KeybindEntry keybindEntry)
        {
            EventRequestResetKeybinding msg = Event.GetFromPool<EventRequestResetKeybinding>();
            msg.KeybindEntry = keybindEntry;
            return msg;
        }
    }
}
