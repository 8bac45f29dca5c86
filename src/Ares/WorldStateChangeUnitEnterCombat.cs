/*
 * Records a unit entering combat in a given combat zone, with the turn phase current at that
 * moment and the unit's team. The constructor asserts that both handles are valid and that the
 * team is not Team.None before storing the four values.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeUnitEnterCombat : WorldStateChange
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle CombatZoneEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        /// <summary>
        /// CurrentTurnPhase is not checked; any TurnPhase value is kept as passed.
        /// </summary>
        public TurnPhase CurrentTurnPhase { get; private set; }
        public Team Team { get; private set; }

        public WorldStateChangeUnitEnterCombat(EntityHandle unitEntityHandle, EntityHandle combatZoneEntityHandle, TurnPhase currentTurnPhase, Team team)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Expected unitEntityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, combatZoneEntityHandle.IsValid, "Expected combatZoneEntityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, team != Team.None, "Expected team to be valid");

            UnitEntityHandle = unitEntityHandle;
            CombatZoneEntityHandle = combatZoneEntityHandle;
            CurrentTurnPhase = currentTurnPhase;
            Team = team;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeUnitEnterCombat)}-{nameof(UnitEntityHandle)}:{UnitEntityHandle}-{nameof(CombatZoneEntityHandle)}:{CombatZoneEntityHandle}-{nameof(CurrentTurnPhase)}:{CurrentTurnPhase}-{nameof(Team)}:{Team}";
        }
    }
}
