/*
 * Removes events from the shared EventDB once every subscribed system has handled them, or once
 * they outlive a fixed frame lifetime.
 */
namespace LansaLix.EcsEventSystem {
    public sealed class EventSystemUtil {
        private const int _maxFrameLifetimeForEvent = 2;

        public static void CleanupEvents(EventSystemState eventSystemState, int frameCount) {
            var eventDB = eventSystemState.GetEventDB();

            // Walks backwards so removing index i does not shift events still to be visited.
            for (var i = eventDB.GetEvents().Count - 1; i >= 0; i--) {
                var ev = eventDB.GetEvents()[i];

                var subscribedSystems = eventSystemState.GetSubscribedSystems(ev.GetType());

                var hasBeenHandledBy = ev.GetHasBeenHandledBy();

                // Computes the subscribers that have not handled the event, NOT handled-by AND
                // subscribed; an empty result means removal.
                EventSystemState.tempBitArray
                    .Set(ev.GetHasBeenHandledBy())
                    .Not()
                    .And(subscribedSystems);

                var hasBeenHandledByAllSubscribers = !EventSystemState.tempBitArray.HasAnySet();
                
                if (hasBeenHandledByAllSubscribers) {
                    eventDB.RemoveEvent(i);
                } else if (ev.GetFrameWhenAdded() + _maxFrameLifetimeForEvent < frameCount) {
                    eventDB.RemoveEvent(i);
                }
            }
        }
    }
}
