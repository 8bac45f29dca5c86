/*
 * Event carrying nothing; Create returns the instance supplied by GetFromPool for this type.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCloseNpcDialogueScreen : Event<EventCloseNpcDialogueScreen>
    {
        public static EventCloseNpcDialogueScreen Create()
        {
            return GetFromPool<EventCloseNpcDialogueScreen>();
        }
    }
}
