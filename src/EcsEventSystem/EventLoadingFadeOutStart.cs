/*
 * Pooled event carrying display style and tags for the fade-out-start notice. The region around it
 * only groups code, and Create overwrites both values on every call.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    #region Loading Screen Events
    public sealed class EventLoadingFadeOutStart : Event<EventLoadingFadeOutStart>
    {
        public LoadingScreen.DisplayStyle DisplayStyle { get; private set; }
        public LoadingScreen.Tags Tags { get; private set; }

        public static EventLoadingFadeOutStart Create(LoadingScreen.DisplayStyle displayStyle, LoadingScreen.Tags tags)
        {
            var evt = Event.GetFromPool<EventLoadingFadeOutStart>();
            evt.DisplayStyle = displayStyle;
            evt.Tags = tags;
            return evt;
        }
    }
    #endregion
}
