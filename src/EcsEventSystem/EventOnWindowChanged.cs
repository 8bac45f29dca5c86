namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Carries the window settings that were applied.
    /// </summary>
    public sealed class EventOnWindowChanged : Event<EventOnWindowChanged>
    {
        public WindowSettings WindowSettings { get; private set; }

        public static EventOnWindowChanged Create(WindowSettings windowSettings)
        {
            EventOnWindowChanged msg = Event.GetFromPool<EventOnWindowChanged>();
            msg.WindowSettings = windowSettings;
            return msg;
        }
    }
}
