/*
 * Event without payload for locked movement. CreateCopy returns a fresh instance through Create,
 * and the pool size hint is 40.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnMovementLocked : Event<EventOnMovementLocked>
    {
        public static EventOnMovementLocked Create()
        {
            return Event.GetFromPool<EventOnMovementLocked>();
        }

        public override Event CreateCopy()
        {
            return Create();
        }

        public override int GetGenericPoolMaxExpectedSize()
        {
            return 40;
        }
    }
}
