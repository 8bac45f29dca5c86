/*
 * Event record that shifts the ability cooldowns of one unit by Amount, and its scope is decided
 * by which of two constructors builds it. Handlers need to read ApplyToAllAbilityCooldowns first,
 * because AbilityInUseHandle stays invalid whenever that flag is true.
 */
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares
{
    // This wsc will either apply the cooldown reduction/increase to all abilities a unit has or to one in particular.
    public class WorldStateChangeModifyAbilityCooldowns : WorldStateChange
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public bool ApplyToAllAbilityCooldowns { get; private set; }
        public Handle<AbilityInUse> AbilityInUseHandle { get; private set; } = Handle<AbilityInUse>.Invalid;
        /// <summary>
        /// Not asserted, so any int is stored, including zero and negative values.
        /// </summary>
        public int Amount { get; private set; }

        /// <summary>
        /// Whole-unit form: sets the flag to true and leaves AbilityInUseHandle at its invalid
        /// default.
        /// </summary>
        public WorldStateChangeModifyAbilityCooldowns(EntityHandle unitEntityHandle, int amount)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Must pass valid unitEntityHandle");

            UnitEntityHandle = unitEntityHandle;
            ApplyToAllAbilityCooldowns = true;
            Amount = amount;
        }

        /// <summary>
        /// Single-ability form: both handles must be valid, and the flag is set to false.
        /// </summary>
        public WorldStateChangeModifyAbilityCooldowns(EntityHandle unitEntityHandle, Handle<AbilityInUse> abilityInUseHandle, int amount)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Must pass valid unitEntityHandle");
            Log.Assert(LogGroups.Gameplay, abilityInUseHandle.IsValid, "Must pass valid abilityInUseHandle");

            UnitEntityHandle = unitEntityHandle;
            AbilityInUseHandle = abilityInUseHandle;
            ApplyToAllAbilityCooldowns = false;
            Amount = amount;
        }

        public override string ToString()
        {
            // Shows only the unit, not the amount or the scope.
            return $"{nameof(WorldStateChangeModifyAbilityCooldowns)}-UnitEntityHandle:{UnitEntityHandle}";
        }
    }
}
