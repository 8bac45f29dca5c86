/*
 * Announces that a scene finished loading and carries its name.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventSceneLoaded : Event<EventSceneLoaded>
    {
        private string _sceneName = string.Empty;

        public string GetSceneName()
        {
            return _sceneName;
        }

        public static EventSceneLoaded Create(string sceneName)
        {
            // The name must contain non-whitespace text; CreateCopy goes back through Create, so
            // every copy is checked again.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(sceneName), "Expected sceneName to be valid");
            EventSceneLoaded evt = Event.GetFromPool<EventSceneLoaded>();
            evt._sceneName = sceneName;
            return evt;
        }

        public override Event CreateCopy()
        {
            return Create(_sceneName);
        }

        public override string ToString()
        {
            return "EventSceneLoaded-" + _sceneName;
        }
    }
}
