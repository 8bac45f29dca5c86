namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Pooled request to close the store screen, carrying nothing.
    /// </summary>
    public sealed class EventCloseStoreScreen : Event<EventCloseStoreScreen>
    {
        public static EventCloseStoreScreen Create()
        {
            EventCloseStoreScreen newEvent = Event.GetFromPool<EventCloseStoreScreen>();
            return newEvent;
        }
    }
}
