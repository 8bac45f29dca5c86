/*
 * Asks for a scene load by name; the name is stored privately and read back through GetSceneName.
 */
using LansaLix;

namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// This event is used to trigger a scene load.
    /// </summary>
    public sealed class EventLoadScene : Event<EventLoadScene> {
        private string _sceneName = string.Empty;

        public string GetSceneName()
        {
            return _sceneName;
        }

        public static EventLoadScene Create(string sceneName)
        {
            // Rejects null, empty and whitespace-only names; a name of " " would fail this assert.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(sceneName), "Expected sceneName to be valid");

            EventLoadScene ev = Event.GetFromPool<EventLoadScene>();
            ev._sceneName = sceneName;
            return ev;
        }

        public override string ToString()
        {
            // The text is the fixed prefix followed directly by the stored name.
            return "EventLoadScene-" + _sceneName;
        }
    }
}
