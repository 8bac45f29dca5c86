/*
 * Pooled, payload-free event signalling that gamepad overhead ping selection stops; Create only
 * takes an instance from the pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventStopGamepadPingOverheadSelection : Event<EventStopGamepadPingOverheadSelection>
    {
        public static EventStopGamepadPingOverheadSelection Create()
        {
            return GetFromPool<EventStopGamepadPingOverheadSelection>();
        }

        public override string ToString()
        {
            return "EventStopGamepadPingOverheadSelection";
        }
    }
}
