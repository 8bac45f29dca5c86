/*
 * Debug event asking for a server delay in milliseconds, either blocking or not. Create asserts
 * that the delay is non-negative and fills a pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCheatServerDelay : Event<EventCheatServerDelay>
    {
        public int DelayMs
        {
            get;
            private set;
        }

        public bool Blocking
        {
            get;
            private set;
        }

        public static EventCheatServerDelay Create(
            int delayMs,
            bool blocking)
        {
            // Zero passes the assert, so Create(0, true) is accepted while Create(-1, false) fails
            // it.
            Log.Assert(LogGroups.Gameplay, delayMs >= 0, "Expected delayMs to be valid");
            EventCheatServerDelay evtCheatServerDelay   = GetFromPool<EventCheatServerDelay>();
            evtCheatServerDelay.DelayMs                 = delayMs;
            evtCheatServerDelay.Blocking                = blocking;
            return evtCheatServerDelay;
        }

        public override string ToString()
        {
            return $"{TypeName}-DelayMs:{DelayMs}-Blocking:{Blocking}";
        }
    }
}
