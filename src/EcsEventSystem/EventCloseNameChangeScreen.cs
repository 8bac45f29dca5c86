/*
 * No-payload event; Create draws an instance from the pool and returns it directly.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCloseNameChangeScreen : Event<EventCloseNameChangeScreen>
    {
        public static EventCloseNameChangeScreen Create()
        {
            return GetFromPool<EventCloseNameChangeScreen>();
        }
    }
}
