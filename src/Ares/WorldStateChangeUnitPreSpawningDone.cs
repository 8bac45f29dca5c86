/*
 * Records that a unit finished its pre-spawn phase, passing along the handles of status effects
 * applied during that phase.
 */
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeUnitPreSpawningDone : WorldStateChange
    {
        public EntityHandle UnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public List<Handle<StatusEffect>> PrespawnAppliedStatusEffects { get; private set; }

        public WorldStateChangeUnitPreSpawningDone(EntityHandle setUnitHandle, List<Handle<StatusEffect>> setPrespawnAppliedStatusEffects)
        {
            Log.Assert(LogGroups.Gameplay, setUnitHandle.IsValid, "Expected setUnitHandle to be valid");

            UnitHandle = setUnitHandle;
            // The list reference is stored as given, not copied, so later changes to that list by
            // the caller show through this property.
            PrespawnAppliedStatusEffects = setPrespawnAppliedStatusEffects; 
        }

        public override string ToString()
        {
            // Count is read directly, so the list must be non-null when this string is built.
            return $"{nameof(WorldStateChangeUnitPreSpawningDone)}-{nameof(UnitHandle)}:{UnitHandle}-{nameof(PrespawnAppliedStatusEffects)}.Count:{PrespawnAppliedStatusEffects.Count}";
        }
    }
}
