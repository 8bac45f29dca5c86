/*
 * Carries an interactable's handle together with its new summoned flag in a pooled event.
 */
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Dispatched from Interactable (Ares) when Is Summoned has changed
    /// </summary>
    public class EventInteractableSummonStatusChanged: Event<EventInteractableSummonStatusChanged>
    {
        public EntityHandle InteractableHandle { get; private set; }
        public bool IsSummoned { get; private set; }

        /// <summary>
        /// Unlike most events here, Create asserts nothing, so an invalid handle is stored and
        /// passed on to listeners.
        /// </summary>
        public static EventInteractableSummonStatusChanged Create(EntityHandle interactableHandle, bool isSummoned)
        {
            EventInteractableSummonStatusChanged ev = Event.GetFromPool<EventInteractableSummonStatusChanged>();
            ev.InteractableHandle = interactableHandle;
            ev.IsSummoned = isSummoned;
            return ev;
        }

        public override string ToString()
        {
            // The text includes both the handle and the flag, rendered through their own ToString.
            return string.Format("{0}-InteractableHandle:{1}-IsSummoned;{2}", nameof(EventInteractableSummonStatusChanged), InteractableHandle, IsSummoned);
        }
    }
}
