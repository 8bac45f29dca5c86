/*
 * Payload-free event; Create just returns an instance drawn from the event pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCloseCardScreen : Event<EventCloseCardScreen>
    {
        public static EventCloseCardScreen Create()
        {
            return GetFromPool<EventCloseCardScreen>();
        }
    }
}
