/*
 * Pooled event naming several screens to close, plus an optional callback; Create asserts a
 * non-empty array without None entries, and release clears only the callback, not ScreenNames.
 */
using System;
using System.Linq;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventScreensClose : Event<EventScreensClose>, IGenericPoolObjectOnRelease
    {
        public override int GetGenericPoolMaxExpectedSize()
        {
            return 50;
        }

        public ScreenName[] ScreenNames { get; set; } = new ScreenName[0];
        public Action OnAfterCloseCallback { get; set; }

        public static EventScreensClose Create(ScreenName[] screenNames, Action onAfterCloseCallback = null)
        {
            // A null array throws NullReferenceException when Length is read, before any pooled
            // instance is taken.
            Log.Assert(LogGroups.Gameplay, screenNames.Length != 0, "Expected screenNames to be populated");
            foreach (ScreenName screenName in screenNames)
            {
                Log.Assert(LogGroups.Gameplay, screenName != ScreenName.None, "Expected screenName to be valid");
            }

            EventScreensClose e = GetFromPool<EventScreensClose>();
            // Stores the caller's array reference, not a copy, so later changes to that array show
            // through in the event.
            e.ScreenNames = screenNames;
            e.OnAfterCloseCallback = onAfterCloseCallback;
            return e;
        }

        public override string ToString()
        {
            // Example: two screens A and B format as EventScreensClose-A-B.
            return $"{nameof(EventScreensClose)}-{string.Join("-", ScreenNames)}";
        }

        public void OnReleaseGenericPoolObject()
        {
            OnAfterCloseCallback = null;
        }
    }
}
