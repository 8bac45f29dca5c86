/*
 * Pooled, payload-free event signalling that gamepad overhead ping selection starts; Create only
 * takes an instance from the pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventStartGamepadPingOverheadSelection : Event<EventStartGamepadPingOverheadSelection>
    {
        public static EventStartGamepadPingOverheadSelection Create()
        {
            return GetFromPool<EventStartGamepadPingOverheadSelection>();
        }

        public override string ToString()
        {
            return "EventStartGamepadPingOverheadSelection";
        }
    }
}
