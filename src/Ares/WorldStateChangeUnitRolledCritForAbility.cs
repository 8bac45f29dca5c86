/*
 * Records a crit roll by a unit for one active use of an ability, pairing the unit handle with the
 * AbilityInUse handle and the ability's data.
 */
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeUnitRolledCritForAbility: WorldStateChange
    {
        public EntityHandle UnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public Handle<AbilityInUse> AbilityInUseHandle { get; private set; } = Handle<AbilityInUse>.Invalid;
        public AbilityData AbilityData { get; private set; }

        /// <summary>
        /// Both handles are asserted valid, but AbilityData is not checked. ToString reads its
        /// DebugName, so AbilityData needs to be non-null when this is logged.
        /// </summary>
        public WorldStateChangeUnitRolledCritForAbility(EntityHandle setUnitHandle, Handle<AbilityInUse> setAbilityInUseHandle, AbilityData setAbilityData)
        {
            Log.Assert(LogGroups.Gameplay, setUnitHandle.IsValid, "Expected setUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setAbilityInUseHandle.IsValid, "Expected setAbilityInUseHandle to be valid");
            UnitHandle = setUnitHandle;
            AbilityInUseHandle = setAbilityInUseHandle;
            AbilityData = setAbilityData;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeUnitRolledCritForAbility)}-UnitHandle:{UnitHandle}-AbilityInUseHandle:{AbilityInUseHandle}-AbilityData:{AbilityData.DebugName}";
        }
    }
}
