/*
 * Payload-free event that turns off the NPC dialogue camera; Create fetches it from the pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventDeactivateNpcDialogueCamera : Event<EventDeactivateNpcDialogueCamera>
    {
        public static EventDeactivateNpcDialogueCamera Create()
        {
            return GetFromPool<EventDeactivateNpcDialogueCamera>();
        }

        /// <summary>
        /// Reports 64 as the expected maximum pool size for this event type, in place of the base
        /// value.
        /// </summary>
        public override int GetGenericPoolMaxExpectedSize()
        {
            return 64;
        }

        public override string ToString()
        {
            return $"{TypeName}";
        }
    }
}
