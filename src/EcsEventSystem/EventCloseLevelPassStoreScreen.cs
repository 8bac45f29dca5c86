/*
 * Parameterless event whose Create returns an instance fetched from the event pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCloseLevelPassStoreScreen : Event<EventCloseLevelPassStoreScreen>
    {
        public static EventCloseLevelPassStoreScreen Create()
        {
            return GetFromPool<EventCloseLevelPassStoreScreen>();
        }
    }
}
