/*
 * Pooled event reporting, for one interactable, whether unlocks are available. Create asserts that
 * the handle is valid and then sets both fields.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public class EventUnlockAvailabilityUpdated : Event<EventUnlockAvailabilityUpdated>
    {
        public EntityHandle InteractableHandle { get; private set; }
        public bool AreUnlocksAvailable { get; private set; }

        public static EventUnlockAvailabilityUpdated Create(
            EntityHandle setInteractableHandle,
            bool setAreUnlocksAvailable)
        {
            Log.Assert(
                LogGroups.Gameplay,
                setInteractableHandle.IsValid,
                "Expected setInteractableHandle to be valid");

            var eventObject = GetFromPool<EventUnlockAvailabilityUpdated>();
            eventObject.InteractableHandle = setInteractableHandle;
            eventObject.AreUnlocksAvailable = setAreUnlocksAvailable;
            return eventObject;
        }

        /// <summary>
        /// Rebuilds the copy through Create, so the copy also comes from the pool and passes the
        /// same handle assertion.
        /// </summary>
        public override Event CreateCopy()
        {
            return Create(InteractableHandle, AreUnlocksAvailable);
        }
    }
}
