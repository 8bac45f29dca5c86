/*
 * Pooled event carrying the id of an FSM state being entered, set once through Create and read
 * back by GetStateId and ToString.
 */
using LansaLix.Logging;

namespace LansaLix.EcsEventSystem {
    public sealed class EventEnterFsmState : Event<EventEnterFsmState> {
        private string _stateId = string.Empty;

        public string GetStateId() {
            return _stateId;
        }

        public static EventEnterFsmState Create(string stateId) {
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(stateId), $"Expected stateId to be valid");
            var eventEnterFsmState = GetFromPool<EventEnterFsmState>();
            // Overwrites whatever id this instance held before Create returned it.
            eventEnterFsmState._stateId = stateId;
            return eventEnterFsmState;
        }

        public override string ToString() {
            return $"EventEnterFsmState-{_stateId}";
        }
    }
}
