/*
 * Records that a unit's attempt to play an ability failed. It identifies the ability by its string
 * id and optionally gives an error message key. Only the entity handle is asserted, so both
 * strings may be null.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeUnitPlayAbilityFailed : WorldStateChange
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string AbilityDataId { get; private set; }
        public string ErrorMessageKey { get; private set; }

        public WorldStateChangeUnitPlayAbilityFailed(EntityHandle setEntityHandle, string abilityDataId, string errorMessageKey = null)
        {
            Log.Assert(LogGroups.Gameplay, setEntityHandle.IsValid, "Must pass valid entity handle");

            UnitEntityHandle   = setEntityHandle;
            AbilityDataId      = abilityDataId;
            ErrorMessageKey    = errorMessageKey;
        }

        public override string ToString()
        {
            // ErrorMessageKey is not included in this debug string.
            return $"{nameof(WorldStateChangeUnitPlayAbilityFailed)}-{nameof(UnitEntityHandle)}:{UnitEntityHandle}-{nameof(AbilityDataId)}:{AbilityDataId}";
        }
    }
}
