/*
 * Carries no fields; Create hands back an instance obtained through GetFromPool unchanged.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCloseClassSelectScreen : Event<EventCloseClassSelectScreen>
    {
        public static EventCloseClassSelectScreen Create()
        {
            return GetFromPool<EventCloseClassSelectScreen>();
        }
    }
}
