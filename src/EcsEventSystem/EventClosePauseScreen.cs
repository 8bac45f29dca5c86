/*
 * Carries no fields; Create returns an instance fetched from the pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventClosePauseScreen : Event<EventClosePauseScreen>
    {
        public static EventClosePauseScreen Create()
        {
            return GetFromPool<EventClosePauseScreen>();
        }
    }
}
