/*
 * Pooled event naming the FSM state to set; Create stores the id after asserting it is not blank,
 * and GetStateId and GetState return that same field.
 */
using LansaLix.Logging;

namespace LansaLix.EcsEventSystem {
    public sealed class EventSetFsmState : Event<EventSetFsmState> {
        private string _stateId = string.Empty;

        public string GetStateId() {
            return _stateId;
        }

        public static EventSetFsmState Create(string stateId) {
            // A blank id fails the assert, but the lines after it still store the value if
            // execution continues.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(stateId), $"Expected stateId to be valid");
            var eventSetFsmState = GetFromPool<EventSetFsmState>();
            eventSetFsmState._stateId = stateId;
            return eventSetFsmState;
        }

        /// <summary>
        /// Returns the same value as GetStateId; both read _stateId.
        /// </summary>
        public string GetState() {
            return _stateId;
        }

        public override string ToString() {
            return $"EventSetFsmState-{_stateId}";
        }
    }
}
