/*
 * No fields and Loggable false; Create returns the instance GetFromPool provides.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventUnhoverUI : Event<EventUnhoverUI>
    {
        public override bool Loggable => false;

        public static EventUnhoverUI Create()
        {
            return GetFromPool<EventUnhoverUI>();
        }
    }
}
