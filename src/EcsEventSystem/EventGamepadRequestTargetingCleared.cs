using LansaLix;

namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Cancel targeting input for gamepad users. Targeting input flow is able to peek inputs, and decide to consume them or not.
    /// Because the same input opens and closes the menu, inputs can be peeked before the menu is open, but acted upon when the menu is open.
    /// This previously went through EventInputCancelPerformed, but now this notifies the GFX to close the menu and get out of targeting.
    /// </summary>
    public sealed class EventGamepadRequestTargetingCleared : Event<EventGamepadRequestTargetingCleared>
    {
        /// <summary>
        /// Carries no data, so every pooled instance is interchangeable.
        /// </summary>
        public static EventGamepadRequestTargetingCleared Create()
        {
            return Event.GetFromPool<EventGamepadRequestTargetingCleared>();
        }
    }
}
