/*
 * Payload-free event signalling that NPC dialogue behavior was deactivated; Create returns a
 * pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventNpcDialogueBehaviorDeactivated : Event<EventNpcDialogueBehaviorDeactivated>
    {
        public static EventNpcDialogueBehaviorDeactivated Create()
        {
            return GetFromPool<EventNpcDialogueBehaviorDeactivated>();
        }
    }
}
