/*
 * Pooled event naming a scene to unload. Create asserts the name is not null, empty or whitespace
 * before storing it.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventUnloadScene : Event<EventUnloadScene>
    {
        /// <summary>
        /// Read through GetSceneName rather than a property; empty until Create assigns it.
        /// </summary>
        private string _sceneName = string.Empty;

        public string GetSceneName()
        {
            return _sceneName;
        }

        public static EventUnloadScene Create(string sceneName)
        {
            Log.Assert(
                LogGroups.Gameplay,
                !string.IsNullOrWhiteSpace(sceneName),
                "Expected sceneName to be valid");

            var eventUnloadScene = GetFromPool<EventUnloadScene>();
            eventUnloadScene._sceneName = sceneName;

            return eventUnloadScene;
        }

        public override string ToString()
        {
            // Returns only the type name; the scene name is left out of the text.
            return nameof(EventUnloadScene);
        }
    }
}
