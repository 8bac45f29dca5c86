/*
 * Debug event for god mode carrying two flags: whether to toggle and the enabled state. Create
 * sets both on a pooled instance, so the true defaults apply only before Create has written them.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCheatGodMode : Event<EventCheatGodMode>
    {
        private bool doToggle = true;
        private bool godModeEnabled = true;

        public bool GetDoToggle()
        {
            return doToggle;
        }

        public bool GetGodModeEnabled()
        {
            return godModeEnabled;
        }

        public static EventCheatGodMode Create(bool setDoToggle, bool setGodModeEnabled)
        {
            EventCheatGodMode ev    = GetFromPool<EventCheatGodMode>();
            ev.doToggle             = setDoToggle;
            ev.godModeEnabled       = setGodModeEnabled;
            return ev;
        }

        public override string ToString()
        {
            return $"{TypeName}-{doToggle}-{godModeEnabled}";
        }
    }
}
