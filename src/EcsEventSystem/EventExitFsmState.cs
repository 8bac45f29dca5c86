/*
 * Pooled event carrying the id of an FSM state being exited; Create asserts the id is not blank,
 * stores it, and ToString includes it.
 */
using LansaLix.Logging;

namespace LansaLix.EcsEventSystem {
    public sealed class EventExitFsmState : Event<EventExitFsmState> {
        private string _stateId = string.Empty;

        public string GetStateId() {
            return _stateId;
        }

        public static EventExitFsmState Create(string stateId) {
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(stateId), $"Expected stateId to be valid");
            var eventExitFsmState = GetFromPool<EventExitFsmState>();
            // The assignment replaces any id already on the instance, so the event reports only
            // the id passed here.
            eventExitFsmState._stateId = stateId;
            return eventExitFsmState;
        }

        public override string ToString() {
            return $"EventExitFsmState-{_stateId}";
        }
    }
}
