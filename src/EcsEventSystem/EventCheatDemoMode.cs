/*
 * Debug event carrying a single flag that turns demo mode on or off. Create writes the flag into a
 * pooled instance, and IsDemoModeEnabled reads it back.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCheatDemoMode : Event<EventCheatDemoMode>
    {
        private bool demoModeEnabled = false;

        public bool IsDemoModeEnabled()
        {
            return demoModeEnabled;
        }

        public static EventCheatDemoMode Create(bool setDemoModeEnabled)
        {
            EventCheatDemoMode ev = GetFromPool<EventCheatDemoMode>();

            ev.demoModeEnabled = setDemoModeEnabled;
            
            return ev;
        }

        public override string ToString()
        {
            return $"{TypeName}-{demoModeEnabled}";
        }
    }
}
