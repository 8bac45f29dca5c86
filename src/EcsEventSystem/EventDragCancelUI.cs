/*
 * Defines an event whose instances carry no data; Create fetches one through Event.GetFromPool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventDragCancelUI : Event<EventDragCancelUI>
    {
        public static EventDragCancelUI Create(ScreenName dragInstigator)
        {
            return Event.GetFromPool<EventDragCancelUI>();
        }
    }
}
