/*
 * Pooled event naming one screen to close, with an optional callback. It implements
 * IGenericPoolObjectOnRelease, so OnReleaseGenericPoolObject drops the callback while ScreenName
 * stays set.
 */
using System;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventScreenClose : Event<EventScreenClose>, IGenericPoolObjectOnRelease
    {
        public override int GetGenericPoolMaxExpectedSize()
        {
            return 50;
        }

        public ScreenName ScreenName { get; private set; }
        public Action OnAfterCloseCallback { get; set; }

        public static EventScreenClose Create(ScreenName screenName, Action onAfterCloseCallback = null)
        {
            Log.Assert(LogGroups.Gameplay, screenName != ScreenName.None, "Expected screenName to be valid");
            EventScreenClose e = GetFromPool<EventScreenClose>();
            e.ScreenName = screenName;
            e.OnAfterCloseCallback = onAfterCloseCallback;
            return e;
        }

        public override string ToString()
        {
            return $"{nameof(EventScreenClose)}-{ScreenName}";
        }

        /// <summary>
        /// Clearing the Action keeps a pooled instance from holding onto the delegate and anything
        /// it captures.
        /// </summary>
        public void OnReleaseGenericPoolObject()
        {
            OnAfterCloseCallback = null;
        }
    }
}
