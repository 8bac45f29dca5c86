/*
 * Describes damage dealt to a unit, built on the hp/energy/shield-updated base: the target handle
 * and damage amount are aliases of the base's UnitEntityHandle and Value, while this type adds the
 * source, crit and dodge flags, shield bypass, the hp/energy/shield state before the hit, and the
 * action, ability, status effect and lootable data involved.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeDamageUnit : BaseWorldStateChangeUnitHpEnergyShieldUpdated
    {
        public EntityHandle SourceEntityHandle { get; set; } = EntityHandle.InvalidEntity;
        /// <summary>
        /// Reads the base UnitEntityHandle, which the base constructor gets from
        /// setTargetEntityHandle.
        /// </summary>
        public EntityHandle TargetUnitHandle => UnitEntityHandle;

        /// <summary>
        /// Reads the base Value, which the base constructor gets from setDamageAmount.
        /// </summary>
        public int DamageAmount => Value;
        public bool IsCriticalHit { get; private set; }
        public bool WasDodged { get; private set; }
        public ActionData ActionData { get; private set; }
        public AbilityData AbilityData { get; private set; }
        public StatusEffectData StatusEffectData { get; private set; }
        public ILootable LootableData { get; private set; }

        public bool IgnoresShields { get; private set; }
        /// <summary>
        /// The state before the hit; the base holds the state after, so both can be compared.
        /// </summary>
        public HpEnergyShield PreviousHpEnergyShield { get; private set; }

        public WorldStateChangeDamageUnit(
            EntityHandle setSourceEntityHandle, 
            EntityHandle setTargetEntityHandle,
            Team setTargetTeam, 
            bool setIsTargetInActiveCombat,
            int setDamageAmount,
            HpEnergyShield setPreviousHpEnergyShield,
            HpEnergyShield setHpEnergyShield,
            bool setIsCriticalHit,
            bool setWasDodged,
            bool setIgnoresShields,
            ActionData setActionData,
            AbilityData setAbilityData,
            StatusEffectData setStatusEffectData,
            ILootable setLootableData,
            GameplayChangeContext setContext)
            : base(setTargetEntityHandle, setTargetTeam, setIsTargetInActiveCombat, setDamageAmount, setHpEnergyShield, setContext, WorldStateChangeId.Invalid)
        {
            // Only the source handle is asserted here; the base receives the target handle, team,
            // combat flag, amount, new state, context and WorldStateChangeId.Invalid.
            Log.Assert(LogGroups.Gameplay, setSourceEntityHandle.IsValid);
            SourceEntityHandle = setSourceEntityHandle;
            IsCriticalHit = setIsCriticalHit;
            WasDodged = setWasDodged;
            IgnoresShields = setIgnoresShields;
            PreviousHpEnergyShield = setPreviousHpEnergyShield;
            ActionData = setActionData;
            AbilityData = setAbilityData;
            StatusEffectData = setStatusEffectData;
            LootableData = setLootableData;
        }

        public override string ToString()
        {
            // ActionData is read without a null check, so it must be set for this to work;
            // ability, status effect and lootable print "(none)" when null.
            return $"{nameof(WorldStateChangeDamageUnit)}-TargetUnitHandle:{TargetUnitHandle}-SourceEntityHandle:{SourceEntityHandle}-TargetUnitTeam:{UnitTeam}-IsInActiveCombat:{IsInActiveCombat}-DamageAmount:{DamageAmount}-IsCriticalHit:{IsCriticalHit}-WasDodged:{WasDodged}-ActionData:{ActionData.DebugName}-AbilityData:{AbilityData?.DebugName ?? "(none)"}-StatusEffectData:{StatusEffectData?.DebugName ?? "(none)"}-LootableData:{LootableData?.DebugName ?? "(none)"}";
        }
    }
}
