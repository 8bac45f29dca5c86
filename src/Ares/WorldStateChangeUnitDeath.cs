/*
 * Records a unit's death together with its context. That context is the team, whether combat was
 * active, whether death effects are skipped, the most recent attacker, invulnerability, the
 * position at death and the IsCombatGunk flag. The constructor asserts a valid unit handle, then
 * copies every argument into properties with private setters.
 */
using FixedPointy;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeUnitDeath : WorldStateChange
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public Team Team { get; private set; }
        public bool IsInActiveCombat { get; private set; }
        public bool SkipDeathEffects { get; private set; }
        /// <summary>
        /// The attacker handle is not checked, so it may be EntityHandle.InvalidEntity.
        /// </summary>
        public EntityHandle MostRecentAttackerHandle { get; private set; } = EntityHandle.InvalidEntity;
        public bool IsInvulnerable { get; private set; }
        /// <summary>
        /// FixVec2 from FixedPointy stores the position in fixed-point numbers rather than floats.
        /// </summary>
        public FixVec2 PositionOnDeath { get; private set; }
        public bool IsCombatGunk { get; private set; }

        public WorldStateChangeUnitDeath(EntityHandle setUnitEntityHandle, Team setTeam, bool setIsInActiveCombat, bool setSkipDeathEffects, EntityHandle setMostRecentAttackerHandle, bool setIsInvulnerable, FixVec2 setPositionOnDeath, bool setIsCombatGunk)
        {
            Log.Assert(LogGroups.Gameplay, setUnitEntityHandle.IsValid, "Expected setUnitEntityHandle to be valid");
            // Team.None is rejected, so every death carries a real team.
            Log.Assert(LogGroups.Gameplay, setTeam != Team.None, "Expected setTeam to be valid");

            UnitEntityHandle = setUnitEntityHandle;
            Team = setTeam;
            IsInActiveCombat = setIsInActiveCombat;
            SkipDeathEffects = setSkipDeathEffects;
            MostRecentAttackerHandle = setMostRecentAttackerHandle;
            IsInvulnerable = setIsInvulnerable;
            PositionOnDeath = setPositionOnDeath;
            IsCombatGunk = setIsCombatGunk;
        }

        public override string ToString()
        {
            // Lists every stored value for logging, including the position at death.
            return $"{nameof(WorldStateChangeUnitDeath)}-{nameof(UnitEntityHandle)}:{UnitEntityHandle}-{nameof(Team)}:{Team}-{nameof(IsInActiveCombat)}:{IsInActiveCombat}-{nameof(SkipDeathEffects)}{SkipDeathEffects}-{nameof(MostRecentAttackerHandle)}:{MostRecentAttackerHandle}-{nameof(IsInvulnerable)}:{IsInvulnerable}-{nameof(PositionOnDeath)}:{PositionOnDeath}-{nameof(IsCombatGunk)}:{IsCombatGunk}";
        }
    }
}
