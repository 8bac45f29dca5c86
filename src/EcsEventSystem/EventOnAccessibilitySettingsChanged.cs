/*
 * Delivers a changed AccessibilitySettings value to listeners through a pooled event.
 */
using LansaLix;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnAccessibilitySettingsChanged : Event<EventOnAccessibilitySettingsChanged>
    {
        public AccessibilitySettings AccessibilitySettings { get; private set; }

        /// <summary>
        /// The argument is not checked at all; it is stored exactly as it is given.
        /// </summary>
        public static EventOnAccessibilitySettingsChanged Create(AccessibilitySettings accessibilitySettings)
        {
            EventOnAccessibilitySettingsChanged ev = Event.GetFromPool<EventOnAccessibilitySettingsChanged>();
            ev.AccessibilitySettings = accessibilitySettings;
            return ev;
        }
    }
}
