/*
 * A payload-free pooled signal; CreateCopy returns a fresh pooled instance obtained through
 * Create.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnAbilityBeginTargetingLocked : Event<EventOnAbilityBeginTargetingLocked>
    {
        public static EventOnAbilityBeginTargetingLocked Create()
        {
            return Event.GetFromPool<EventOnAbilityBeginTargetingLocked>();
        }

        public override Event CreateCopy()
        {
            return Create();
        }
    }
}
