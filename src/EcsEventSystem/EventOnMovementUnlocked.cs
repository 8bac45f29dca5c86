/*
 * Event without payload for unlocked movement. CreateCopy returns a fresh instance through Create,
 * and the pool size hint is 60.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnMovementUnlocked : Event<EventOnMovementUnlocked>
    {
        public static EventOnMovementUnlocked Create()
        {
            return Event.GetFromPool<EventOnMovementUnlocked>();
        }

        public override Event CreateCopy()
        {
            return Create();
        }

        public override int GetGenericPoolMaxExpectedSize()
        {
            return 60;
        }
    }
}
