using LansaLix.EcsStateMachine;
using Xunit;

namespace LansaLix.Tests
{
    public class StateMachineTests
    {
        private enum Phase { Explore, Combat }

        [Fact]
        public void TransitionsAreAllowedBetweenStatesUnderTheSameParent()
        {
            var def = new StateMachineDef("Game", "Run");
            def.AddState("Run", null);
            def.AddState("Hub", null);
            def.AddStatesFromEnum<Phase>("Run");
            def.AddState("Shop", "Hub");

            StateDef combat = def.GetStateDef(StateMachineDef.GetEnumStateId(Phase.Combat));
            Assert.Equal("Phase.Combat", combat.GetId());
            Assert.True(def.HasTransition(def.GetStateDef("Phase.Explore"), combat));
            Assert.True(def.HasTransition(combat, def.GetStateDef("Hub")));
            Assert.False(def.HasTransition(combat, def.GetStateDef("Shop")));
        }
    }
}
