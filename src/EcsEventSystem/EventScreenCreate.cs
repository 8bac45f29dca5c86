
/*
 * Pooled event naming a screen plus optional IScreenOpenParams, which are null by default; Create
 * asserts that the name is not ScreenName.None.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventScreenCreate : Event<EventScreenCreate>
    {
        public ScreenName ScreenName { get; private set; }
        public IScreenOpenParams ScreenParams { get; private set; }

        public static EventScreenCreate Create(ScreenName screenName, IScreenOpenParams screenParams = null)
        {
            Log.Assert(LogGroups.Gameplay, screenName != ScreenName.None, "Expected screenName to be valid");
            EventScreenCreate e = GetFromPool<EventScreenCreate>();
            e.ScreenName = screenName;
            e.ScreenParams = screenParams;
            return e;
        }

        public override string ToString()
        {
            // Prints only the screen name, e.g. EventScreenCreate-<name>; the params are left out.
            return $"{nameof(EventScreenCreate)}-{ScreenName}";
        }
    }
}
