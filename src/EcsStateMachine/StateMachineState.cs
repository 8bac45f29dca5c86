/*
 * Holds a running machine's active path as a list of state ids, with the root at index 0 and the
 * deepest state at the end, so each id's index equals its depth. It pairs that path with the
 * machine definition and the owning system's id. The util functions edit the path through
 * GetStates, while IReadonly offers only read access and copying.
 */
using System.Collections.Generic;

namespace LansaLix.EcsStateMachine
{
    public sealed class StateMachineState : StateMachineState.IReadonly
    {
        private StateMachineDef _stateMachineDef;
        private SystemId _systemId;

        private List<string> _stateIds = new List<string>();

        public StateMachineState(StateMachineDef stateMachineDef, SystemId systemId) {
            _stateMachineDef = stateMachineDef;
            _systemId = systemId;
        }

        public List<string> GetStates() {
            return _stateIds;
        }

        public IReadOnlyList<string> GetStatesRo() {
            return _stateIds;
        }

        /// <summary>
        /// Both this method and PopBottomState need a non-empty path, because on an empty list the
        /// index -1 throws.
        /// </summary>
        public string GetBottomState() {
            return _stateIds[_stateIds.Count - 1];
        }

        public void PopBottomState() {
            _stateIds.RemoveAt(_stateIds.Count - 1);
        }

        public string GetStateAtDepth(int depth) {
            return _stateIds.GetValueOrDefault(depth);
        }

        public SystemId GetSystemId() {
            return _systemId;
        }

        public StateMachineDef GetStateMachineDef() {
            return _stateMachineDef;
        }

        /// <summary>
        /// Copies the ids into the target's own list and gives the target the same definition
        /// object and system id.
        /// </summary>
        public StateMachineState CopyTo(StateMachineState copyTo) {
            _stateIds.ShallowCopyTo(copyTo._stateIds);
            copyTo._stateMachineDef = this._stateMachineDef;
            copyTo._systemId = this._systemId;
            return copyTo;
        }

        public interface IReadonly {
            IReadOnlyList<string> GetStatesRo();

            string GetBottomState();
            string GetStateAtDepth(int depth);
            SystemId GetSystemId();
            StateMachineDef GetStateMachineDef();
            StateMachineState CopyTo(StateMachineState copyTo);
        }
    }
}
