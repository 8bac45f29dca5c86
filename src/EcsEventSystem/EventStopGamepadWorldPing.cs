/*
 * Pooled, payload-free event signalling that a gamepad world ping stops; Create just takes a
 * pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventStopGamepadWorldPing : Event<EventStopGamepadWorldPing>
    {
        public static EventStopGamepadWorldPing Create()
        {
            return GetFromPool<EventStopGamepadWorldPing>();
        }

        public override string ToString()
        {
            return "EventStopGamepadWorldPing";
        }
    }
}
