/*
 * Holds no data; its Create returns a pooled instance as is.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCloseLogbookScreen : Event<EventCloseLogbookScreen>
    {
        public static EventCloseLogbookScreen Create()
        {
            return GetFromPool<EventCloseLogbookScreen>();
        }
    }
}
