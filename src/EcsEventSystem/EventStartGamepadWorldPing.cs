/*
 * Pooled, payload-free event signalling that a gamepad world ping starts; Create just takes a
 * pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventStartGamepadWorldPing : Event<EventStartGamepadWorldPing>
    {
        public static EventStartGamepadWorldPing Create()
        {
            return GetFromPool<EventStartGamepadWorldPing>();
        }

        public override string ToString()
        {
            return "EventStartGamepadWorldPing";
        }
    }
}
