/*
 * Checks how StateMachineDef builds a tree of named states and which moves between them it allows.
 * It then drives the client's game state machine through StateMachineUtil. StateMachineState holds
 * the active path from root to leaf, and EventSystemState receives one event for each state
 * entered or exited. Init must run before the first transition; its own enter and exit of
 * GameState.Init are the first events recorded.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.EcsStateMachine;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// xUnit never runs tests of the same collection in parallel, so this class does not overlap
    /// the other EngineLoop tests.
    /// </summary>
    [Collection("EngineLoop")]
    public class StateMachineTests
    {
        private enum Phase { Explore, Combat }

        [Fact]
        public void TransitionsAreAllowedBetweenStatesUnderTheSameParent()
        {
            var def = new StateMachineDef("Game", "Run");
            def.AddState("Run", null);
            def.AddState("Hub", null);
            // Each enum member becomes a state under Run, with the id formed from the enum type
            // name, a dot and the member name, for example Phase.Combat.
            def.AddStatesFromEnum<Phase>("Run");
            def.AddState("Shop", "Hub");

            StateDef combat = def.GetStateDef(StateMachineDef.GetEnumStateId(Phase.Combat));
            Assert.Equal("Phase.Combat", combat.GetId());
            // Explore and Combat share the parent Run.
            Assert.True(def.HasTransition(def.GetStateDef("Phase.Explore"), combat));
            // Hub sits beside Combat's parent Run, so a move to it is allowed. Shop sits under
            // Hub, in another branch, so a move straight into it is refused.
            Assert.True(def.HasTransition(combat, def.GetStateDef("Hub")));
            Assert.False(def.HasTransition(combat, def.GetStateDef("Shop")));
        }

        /// <summary>
        /// The client's game state machine, driven level by level as GameFsmSystem drives it:
        /// entering World, Combat and a turn phase stacks them; going back to Explore exits the
        /// leaf first, and a new main state exits everything under World. Each step is announced
        /// on the event bus. An unknown state changes nothing.
        /// </summary>
        [Fact]
        public void GameStateMachineEntersAndExitsNestedStatesInOrder()
        {
            var events = new EventSystemState();
            var fsm = new StateMachineState(ClientGameStateFsmDef.stateMachineDef, SystemId.ClientGameStateFsm);
            // The components tie the state to the event system that receives the enter and exit
            // announcements; the third argument is null here.
            var comps = new StateMachineUtil.Components().Init(fsm, events, null);
            StateMachineUtil.Init(comps);

            Assert.True(StateMachineUtil.TransitionToState(StateMachineDef.GetEnumStateId(GameState.World), comps));
            Assert.True(StateMachineUtil.TransitionToState(StateMachineDef.GetEnumStateId(ClientGameStateFsmDef.RunState.Combat), comps));
            Assert.True(StateMachineUtil.TransitionToState(StateMachineDef.GetEnumStateId(TurnPhase.PlayerTurn), comps));
            // GetStatesRo lists the active states from root to leaf.
            Assert.Equal(new[] { "GameState.World", "RunState.Combat", "TurnPhase.PlayerTurn" }, fsm.GetStatesRo());

            // Explore is a sibling of Combat, so the leaf TurnPhase.PlayerTurn is exited first,
            // then Combat, and then Explore is entered.
            Assert.True(StateMachineUtil.TransitionToState(StateMachineDef.GetEnumStateId(ClientGameStateFsmDef.RunState.Explore), comps));
            Assert.Equal(new[] { "GameState.World", "RunState.Explore" }, fsm.GetStatesRo());

            // An unknown id returns false, leaves the path as it was and raises no event, as the
            // expected event list shows.
            Assert.False(StateMachineUtil.TransitionToState("RunState.Nowhere", comps));
            Assert.Equal(new[] { "GameState.World", "RunState.Explore" }, fsm.GetStatesRo());

            // MainMenu sits beside World, so Explore and then World are exited before MainMenu is
            // entered.
            Assert.True(StateMachineUtil.TransitionToState(StateMachineDef.GetEnumStateId(GameState.MainMenu), comps));
            Assert.Equal(new[] { "GameState.MainMenu" }, fsm.GetStatesRo());

            // Events of any other kind fall back to ToString, so an unexpected event shows up in
            // the mismatch instead of being dropped.
            var announced = events.GetEventDB().GetEvents().Select(ev => ev switch
            {
                EventEnterFsmState enter => "enter " + enter.GetStateId(),
                EventExitFsmState exit => "exit " + exit.GetStateId(),
                _ => ev.ToString(),
            });
            Assert.Equal(new[]
            {
                "enter GameState.Init", "exit GameState.Init", "enter GameState.World", "enter RunState.Combat", "enter TurnPhase.PlayerTurn",
                "exit TurnPhase.PlayerTurn", "exit RunState.Combat", "enter RunState.Explore",
                "exit RunState.Explore", "exit GameState.World", "enter GameState.MainMenu",
            }, announced);
            events.GetEventDB().RemoveAllEvents();
        }
    }
}
