
/*
 * Pooled event naming a screen, with an expected pool maximum of 100. CreateCopy rebuilds it
 * through Create and so repeats the None assertion. ToString takes the form
 * EventScreenDestroy-<name>.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventScreenDestroy : Event<EventScreenDestroy>
    {
        public override int GetGenericPoolMaxExpectedSize()
        {
            return 100;
        }

        public ScreenName ScreenName { get; private set; }

        public static EventScreenDestroy Create(ScreenName screenName)
        {
            Log.Assert(LogGroups.Gameplay, screenName != ScreenName.None, "Expected screenName to be valid");
            EventScreenDestroy e = GetFromPool<EventScreenDestroy>();
            e.ScreenName = screenName;
            return e;
        }

        public override Event CreateCopy()
        {
            return Create(ScreenName);
        }

        public override string ToString()
        {
            return $"{nameof(EventScreenDestroy)}-{ScreenName}";
        }
    }
}
