/*
 * Builds the client game-state machine definition once, in the static constructor, starting in
 * GameState.Init. GameState values are added with no parent, RunState values under
 * GameState.World, and TurnPhase values under RunState.Combat.
 */
using LansaLix.Ares;
using LansaLix.EcsStateMachine;

namespace LansaLix
{
    public static class ClientGameStateFsmDef
    {
        public static StateMachineDef stateMachineDef;

        public enum RunState
        {
            Explore,
            Combat,
            Won,
            Lost,
        }

        static ClientGameStateFsmDef()
        {
            stateMachineDef = new StateMachineDef("ClientGameState", StateMachineDef.GetEnumStateId(GameState.Init));
            stateMachineDef.AddStatesFromEnum<GameState>(null);
            stateMachineDef.AddStatesFromEnum<RunState>(StateMachineDef.GetEnumStateId(GameState.World));
            stateMachineDef.AddStatesFromEnum<TurnPhase>(StateMachineDef.GetEnumStateId(RunState.Combat));
        }
    }
}
