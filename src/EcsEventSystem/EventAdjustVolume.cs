/*
 * Event with no payload; Create hands back whatever instance GetFromPool supplies.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventAdjustVolume : Event<EventAdjustVolume>
    {
        public static EventAdjustVolume Create()
        {
            return GetFromPool<EventAdjustVolume>();
        }
    }
}
