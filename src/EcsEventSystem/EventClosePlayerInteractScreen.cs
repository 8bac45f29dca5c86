/*
 * Payload-free event; Create hands back whatever GetFromPool yields for this type.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventClosePlayerInteractScreen : Event<EventClosePlayerInteractScreen>
    {
        public static EventClosePlayerInteractScreen Create()
        {
            return GetFromPool<EventClosePlayerInteractScreen>();
        }
    }
}
