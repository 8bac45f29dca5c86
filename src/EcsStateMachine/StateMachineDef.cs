/*
 * Defines a hierarchical state machine: an id, the id of the initial state, and every state
 * indexed by id, with the roots also kept in a separate list. States are added parent first,
 * either one at a time or one per enum value. HasTransition decides from the tree shape alone
 * whether a move between two states is allowed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.EcsStateMachine
{
    public sealed class StateMachineDef
    {
        private readonly string _id;
        private readonly string _initialStateId;

        private Dictionary<string, StateDef> _states = new Dictionary<string, StateDef>();
        private List<StateDef> _rootStates = new List<StateDef>();

        public StateMachineDef(string id,string initialStateId) {
            _id = id; _initialStateId = initialStateId;
        }

        public string GetId() {
            return _id;
        }

        public string GetInitialStateId() {
            return _initialStateId;
        }

        public bool HasState(string stateId) {
            return GetStateDef(stateId) != null;
        }

        public StateDef GetStateDef(string stateId) {
            if (!_states.TryGetValue(stateId, out StateDef state)) {
                return null;
            }

            return state;
        }

        /// <summary>
        /// Lifts the deeper state to the other's depth and allows the move when the two then share
        /// a parent; two roots count as sharing the null parent. Example: from A/B/C to A/D, C is
        /// lifted to B, whose parent A matches D's parent, so the result is true.
        /// </summary>
        public bool HasTransition(StateDef stateFrom, StateDef stateTo) {
            StateDef parentFrom = stateFrom;
            while(parentFrom.GetDepth() > stateTo.GetDepth()) {
                parentFrom = parentFrom.GetParent();
            }
            StateDef parentTo = stateTo;
            while(parentTo.GetDepth() > stateFrom.GetDepth()) {
                parentTo = parentTo.GetParent();
            }
            return parentFrom.GetParent() == parentTo.GetParent();
        }

        public void AddState(string stateId, string parentStateId) {
            // The parent must already be added, because the indexer throws for an unknown parent
            // id.
            StateDef parent = parentStateId != null ? _states[parentStateId] : null;
            int depth = parent != null ? parent.GetDepth() + 1 : 0;
            StateDef stateDef = new StateDef(stateId, depth, parent);
            _states[stateId] = stateDef;
            if (parent == null) {
                _rootStates.Add(stateDef);
            } else {
                parent.AddChild(stateDef);
            }
        }

        public void AddStatesFromEnum<T>(string parentStateId) where T : struct {
            foreach (object val in (T[])Enum.GetValues(typeof(T))) {
                AddState(GetEnumStateId((T)val), parentStateId);
            }
        }

        /// <summary>
        /// Builds ids as the type name, a dot, then the value name; for example, value Idle of an
        /// enum named Phase gives Phase.Idle.
        /// </summary>
        public static string GetEnumStateId<T>(T enumValue) where T: struct {
            Type type = typeof(T);
            return String.Format("{0}.{1}",type.Name,enumValue);
        }
    }
}
