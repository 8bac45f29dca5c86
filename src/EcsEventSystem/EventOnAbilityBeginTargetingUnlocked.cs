/*
 * A payload-free pooled signal with no CreateCopy override, unlike
 * EventOnAbilityBeginTargetingLocked.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnAbilityBeginTargetingUnlocked : Event<EventOnAbilityBeginTargetingUnlocked>
    {
        public static EventOnAbilityBeginTargetingUnlocked Create()
        {
            return Event.GetFromPool<EventOnAbilityBeginTargetingUnlocked>();
        }
    }
}
