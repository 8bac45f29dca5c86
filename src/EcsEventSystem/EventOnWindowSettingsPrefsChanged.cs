namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Carries the window settings saved to preferences.
    /// </summary>
    public sealed class EventOnWindowSettingsPrefsChanged : Event<EventOnWindowSettingsPrefsChanged>
    {
        public WindowSettings WindowSettings { get; private set; }

        public static EventOnWindowSettingsPrefsChanged Create(WindowSettings windowSettings)
        {
            EventOnWindowSettingsPrefsChanged msg = Event.GetFromPool<EventOnWindowSettingsPrefsChanged>();
            msg.WindowSettings = windowSettings;
            return msg;
        }
    }
}
