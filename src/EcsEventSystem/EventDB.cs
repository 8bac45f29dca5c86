using System.Collections.Generic;

namespace LansaLix.EcsEventSystem {
    /// <summary>
    /// The events raised and not yet dropped, in the order they were added. The database owns
    /// them: an event removed from it goes back to its pool.
    /// </summary>
    public sealed class EventDB : EventDB.IReadonly, IEventDB {
        public interface IReadonly {
            int GetNumEvents();
            IReadOnlyList<Event> GetEvents();
            IEnumerable<Event> GetUnhandledEventsForSystem(SystemId systemId, EventSystemState.IReadonly eventSystemState);
        }

        private readonly List<Event> _events = new List<Event>();

        public Event this[int index] => _events[index];

        public int GetNumEvents() {
            return _events.Count;
        }

        public IReadOnlyList<Event> GetEvents() {
            return _events;
        }

        /// <summary>
        /// Stamps the event with the current frame, for the age limit in EventSystemUtil, and
        /// returns its index.
        /// </summary>
        public int AddEvent(Event eventNew) {
            eventNew.SetFrameWhenAdded(UnityEngine.Time.frameCount);
            _events.Add(eventNew);
            return _events.Count - 1;
        }

        public void RemoveEvent(int index) {
            var ev = _events[index];
            _events.RemoveAt(index);
            ev.ReleaseToPool();
        }

        public void RemoveAllEvents() {
            foreach (var ev in _events) {
                ev.ReleaseToPool();
            }

            _events.Clear();
        }

        /// <summary>
        /// Events whose type systemId subscribes to and that it has not handled. Lazy and by index,
        /// so events added by a handler during the loop are visited too.
        /// </summary>
        public IEnumerable<Event> GetUnhandledEventsForSystem(SystemId systemId, EventSystemState.IReadonly eventSystemState) {
            for (var i = 0; i < _events.Count; i++) {
                var ev = _events[i];
                if (IsUnhandledBySystem(ev, systemId, eventSystemState)) {
                    yield return ev;
                }
            }
        }

        /// <summary>
        /// Same selection as GetUnhandledEventsForSystem, gathered into unhandledEvents now, so
        /// events added while the caller loops are left for the next call.
        /// </summary>
        public List<Event> CollectUnhandledEventsForSystem(SystemId systemId, EventSystemState.IReadonly eventSystemState, List<Event> unhandledEvents) {
            foreach (var ev in _events) {
                if (IsUnhandledBySystem(ev, systemId, eventSystemState)) {
                    unhandledEvents.Add(ev);
                }
            }

            return unhandledEvents;
        }

        private static bool IsUnhandledBySystem(Event ev, SystemId systemId, EventSystemState.IReadonly eventSystemState) {
            return eventSystemState.GetSubscribedSystems(ev.GetType()).Get((int) systemId) && !ev.IsHandledBy(systemId);
        }
    }
}
