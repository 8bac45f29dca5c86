/*
 * Payload-free notification that new quests are available; Create takes it from the pool.
 */
namespace LansaLix.EcsEventSystem
{
    public class EventOnNewQuestsAvailable : Event<EventOnNewQuestsAvailable>
    {
        public static EventOnNewQuestsAvailable Create()
        {
            return GetFromPool<EventOnNewQuestsAvailable>();
        }
    }
}
