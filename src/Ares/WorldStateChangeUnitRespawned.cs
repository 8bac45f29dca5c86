/*
 * Describes a unit respawning, extending the shared HP, energy and shield update with the combat
 * zone handle, the unit's character class and the name of its starting AI state.
 */
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeUnitRespawned: BaseWorldStateChangeUnitHpEnergyShieldUpdated
    {
        public EntityHandle CombatZoneHandle { get; private set; } = EntityHandle.InvalidEntity;
        public CharacterClassType CharacterClassType { get; private set; }
        /// <summary>
        /// Starts empty and is then overwritten with whatever string the caller passes.
        /// </summary>
        public string InitialAIState { get; private set; } = string.Empty;

        /// <summary>
        /// Passes a fixed 0 and WorldStateChangeId.Invalid to the base, so a respawn never takes
        /// those base values from its caller. None of the handles here is asserted.
        /// </summary>
        public WorldStateChangeUnitRespawned(EntityHandle entityHandle, EntityHandle combatZoneHandle, Team setUnitTeam, bool setIsInActiveCombat,
            CharacterClassType characterClassType, string initialAIState, HpEnergyShield hpEnergyShield, GameplayChangeContext context) :
            base(entityHandle, setUnitTeam, setIsInActiveCombat, 0, hpEnergyShield, context, WorldStateChangeId.Invalid)
        {
            CombatZoneHandle = combatZoneHandle;
            CharacterClassType = characterClassType;
            InitialAIState = initialAIState;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeUnitRespawned)}-{GetStatsString()}-UnitHandle:{UnitEntityHandle}-CombatZoneHandle:{CombatZoneHandle}-UnitTeam:{UnitTeam}-IsInActiveCombat:{IsInActiveCombat}-CharacterClassType:{CharacterClassType}-InitialAIState:{InitialAIState}";
        }
    }
}
