/*
 * Drives a hierarchical state machine over a StateMachineState and an event system, bundled
 * together in Components. Init clears the path and pushes the initial state. After
 * SubscribeToEvents, HandleEvents turns each pending EventSetFsmState for the machine's system
 * into a call to TransitionToState. Every pop raises an exit event and every push raises an enter
 * event, so a transition emits exits from the deepest state upward and then enters from the top
 * down.
 */
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsStateMachine
{
    public static class StateMachineUtil
    {
        public sealed class Components
        {
            public UnityEngine.Time time;
            public StateMachineState stateMachineState;
            public EventSystemState events;

            public StateMachineUtil.Components Init(StateMachineState stateMachineState, EventSystemState events, UnityEngine.Time time) {
                this.time = time;
                this.stateMachineState = stateMachineState;
                this.events = events;

                return this;
            }
        }

        /// <summary>
        /// The initial state must be a root, because PushState asserts that its depth equals the
        /// path length, which is 0 here.
        /// </summary>
        public static void Init(StateMachineUtil.Components comps) {
            comps.stateMachineState.GetStates().Clear();
            PushState(comps.stateMachineState.GetStateMachineDef().GetInitialStateId(), comps);
        }

        public static void SubscribeToEvents(StateMachineUtil.Components comps) {
            comps.events.Subscribe<EventSetFsmState>(comps.stateMachineState.GetSystemId());
        }

        public static void HandleEvents(StateMachineUtil.Components comps) {
            // Each such event is marked handled by this system whether or not the transition
            // succeeds; other event types are left unhandled.
            foreach (Event unhandledEvent in comps.events.GetEventDB().GetUnhandledEventsForSystem(comps.stateMachineState.GetSystemId(), comps.events)) {
                if (unhandledEvent is EventSetFsmState eventSetFsmState) {
                    StateMachineUtil.TransitionToState(eventSetFsmState.GetState(), comps);
                    unhandledEvent.SetHandledBy(comps.stateMachineState.GetSystemId());
                }
            }
        }

        /// <summary>
        /// Returns false and changes nothing when the target is unknown, the path is empty, or
        /// HasTransition rejects the move from the current bottom state.
        /// </summary>
        public static bool TransitionToState(string stateIdNew, Components comps) {
            StateDef stateNew = comps.stateMachineState.GetStateMachineDef().GetStateDef(stateIdNew);
            if (stateNew == null) {
                Log.Error(LogGroups.Engine, $"{comps.stateMachineState.GetStateMachineDef().GetId()} TransitionState: Failed. State {stateIdNew} not found.");
                return false;
            }
            if (comps.stateMachineState.GetStates().Count == 0) {
                Log.Error(LogGroups.Engine, $"{comps.stateMachineState.GetStateMachineDef().GetId()} TransitionState: Failed. Uninitialized state machine.");
                return false;
            }
            StateDef current = comps.stateMachineState.GetStateMachineDef().GetStateDef(comps.stateMachineState.GetBottomState());
            if (!comps.stateMachineState.GetStateMachineDef().HasTransition(current, stateNew)) {
                Log.Warning(LogGroups.Engine, $"{comps.stateMachineState.GetStateMachineDef().GetId()} TransitionState: Failed. There is no transition from {current} to {stateNew}");
                return false;
            }
            // Pops every state at or below the new state's depth, and every state that is not an
            // ancestor of the new state. Example: path [A, B, C], new state at depth 1 pops C then
            // B, leaving [A].
            while (comps.stateMachineState.GetStates().Count > 0 && !IsBottomAncestorOf(stateNew, comps)) {
                PopState(comps);
            }
            // A new state under another root empties the path, so that root is entered first.
            if (comps.stateMachineState.GetStates().Count == 0 && !stateNew.IsRoot()) {
                StateDef root = stateNew.GetParent();
                while (!root.IsRoot()) {
                    root = root.GetParent();
                }
                PushState(root.GetId(), comps);
            }
            // A target still deeper than the path length is missing ancestors, so the machine
            // first transitions to the target's parent, which recursively pushes any missing
            // chain. Example: with path [A] and target D under C under A, C is pushed and then D,
            // giving [A, C, D].
            if (stateNew.GetDepth() > comps.stateMachineState.GetStates().Count) {
                var success = TransitionToState(stateNew.GetParent().GetId(), comps);
                Log.Assert(LogGroups.Engine,success);
            }
            PushState(stateIdNew, comps);
            return true;
        }

        private static void PopState(Components comps) {
            // The exit event is created before the pop so that it names the state being left.
            comps.events.AddEvent(EventExitFsmState.Create(comps.stateMachineState.GetBottomState()));
            comps.stateMachineState.PopBottomState();
        }

        /// <summary>
        /// Returns true only when the current bottom is a strict ancestor of the target: the
        /// target's parent chain is lifted to the bottom's depth and compared by id. Example: path
        /// [A, B] and target D under B give index 1 and ancestor B, so the result is true. It is
        /// only called while the path is non-empty.
        /// </summary>
        private static bool IsBottomAncestorOf(StateDef stateNew, Components comps) {
            int index = comps.stateMachineState.GetStates().Count - 1;
            if (stateNew.GetDepth() <= index) {
                return false;
            }
            StateDef ancestor = stateNew.GetParent();
            while (ancestor.GetDepth() > index) {
                ancestor = ancestor.GetParent();
            }
            return ancestor.GetId() == comps.stateMachineState.GetBottomState();
        }

        /// <summary>
        /// Asserts that the state exists and sits directly below the current bottom, meaning its
        /// depth equals the path length.
        /// </summary>
        private static void PushState(string stateIdNew, Components comps) {
            Log.Assert(LogGroups.Engine,comps.stateMachineState.GetStateMachineDef().HasState(stateIdNew));
            Log.Assert(LogGroups.Engine,comps.stateMachineState.GetStateMachineDef().GetStateDef(stateIdNew).GetDepth() == comps.stateMachineState.GetStates().Count);
            comps.stateMachineState.GetStates().Add(stateIdNew);
            comps.events.AddEvent(EventEnterFsmState.Create(stateIdNew));
        }
    }
}
