/*
 * Pooled event with the same shape as the fade-in one, carrying display style and tags for the
 * fade-out-complete notice. Create overwrites both values on every call.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{ 
    public sealed class EventLoadingFadeOutComplete : Event<EventLoadingFadeOutComplete>
    {
        public LoadingScreen.DisplayStyle DisplayStyle { get; private set; }
        public LoadingScreen.Tags Tags { get; private set; }

        public static EventLoadingFadeOutComplete Create(LoadingScreen.DisplayStyle displayStyle, LoadingScreen.Tags tags)
        {
            var evt = Event.GetFromPool<EventLoadingFadeOutComplete>();
            evt.DisplayStyle = displayStyle;
            evt.Tags = tags;
            return evt;
        }
    }
}
