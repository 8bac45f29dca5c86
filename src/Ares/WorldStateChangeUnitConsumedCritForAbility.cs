/*
 * Records that a unit used up a critical hit for one ability in use. It carries the unit handle,
 * the handle of that ability instance and its AbilityData. The constructor asserts that both
 * handles are valid and sets all three values once.
 */
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeUnitConsumedCritForAbility : WorldStateChange
    {
        public EntityHandle UnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public Handle<AbilityInUse> AbilityInUseHandle { get; private set; } = Handle<AbilityInUse>.Invalid;
        public AbilityData AbilityData { get; private set; }

        public WorldStateChangeUnitConsumedCritForAbility(EntityHandle setUnitHandle, Handle<AbilityInUse> setAbilityInUseHandle, AbilityData setAbilityData)
        {
            Log.Assert(LogGroups.Gameplay, setUnitHandle.IsValid, "Expected setUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setAbilityInUseHandle.IsValid, "Expected setAbilityInUseHandle to be valid");

            UnitHandle = setUnitHandle;
            AbilityInUseHandle = setAbilityInUseHandle;
            // AbilityData is not checked here, but ToString reads its DebugName, so it must be
            // non-null before the event is logged.
            AbilityData = setAbilityData;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeUnitConsumedCritForAbility)}-{nameof(UnitHandle)}:{UnitHandle}-{nameof(AbilityInUseHandle)}:{AbilityInUseHandle}-{nameof(AbilityData)}:{AbilityData.DebugName}";
        }
    }
}
