
/*
 * Pooled event naming a screen and optional IScreenOpenParams; Create asserts the name is not None
 * and overwrites both properties, so a null params argument also clears params left on a reused
 * instance.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventScreenOpen : Event<EventScreenOpen>
    {
        /// <summary>
        /// Expected pool maximum of 100, matching EventScreenDestroy and double the 50 used by
        /// EventScreenClose.
        /// </summary>
        public override int GetGenericPoolMaxExpectedSize()
        {
            return 100;
        }

        public ScreenName ScreenName { get; private set; }
        public IScreenOpenParams ScreenParams { get; private set; }

        public static EventScreenOpen Create(ScreenName screenName, IScreenOpenParams screenParams = null)
        {
            Log.Assert(LogGroups.Gameplay, screenName != ScreenName.None, "Expected screenName to be valid, I was passed ScreenName.None");
            EventScreenOpen e = GetFromPool<EventScreenOpen>();
            e.ScreenName = screenName;
            e.ScreenParams = screenParams;
            return e;
        }

        public override string ToString()
        {
            return $"{nameof(EventScreenOpen)}-{ScreenName}";
        }
    }
}
