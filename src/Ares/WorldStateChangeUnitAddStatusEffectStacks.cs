/*
 * Records, as a world state change, that stacks of a status effect were added to a target unit. It
 * holds the target and caster handles, the target's team, the active-combat flag, the effect data,
 * the handle of the effect instance, the number of stacks added and the new stack total. The
 * constructor checks its inputs with Log.Assert and sets every value once; the class has no other
 * setters. ToString builds a debug line from these values.
 */
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeUnitAddStatusEffectStacks : WorldStateChange
    {
        public EntityHandle TargetUnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle CasterUnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public Team TargetUnitTeam { get; private set; }
        public bool IsInActiveCombat { get; private set; }
        public StatusEffectData StatusEffectData { get; private set; }
        public string SourceAbilityGuid { get; private set; }
        public Handle<StatusEffect> StatusEffectInstanceHandle { get; private set; } = Handle<StatusEffect>.Invalid;
        public int StacksAdded { get; private set; } = -1;
        public int NewStacksValue { get; private set; } = -1;


        public WorldStateChangeUnitAddStatusEffectStacks(EntityHandle targetUnitEntityHandle, EntityHandle casterUnitEntityHandle, Team setTargetUnitTeam, bool setIsInActiveCombat, Handle<StatusEffect> statusEffectInstanceHandle, StatusEffectData statusEffectData, int stacksAdded, int newStacksValue, string setSourceAbilityGuid = null)
        {
            Log.Assert(LogGroups.Gameplay, targetUnitEntityHandle.IsValid, "Expected valid unitEntityHandle value");
            Log.Assert(LogGroups.Gameplay, statusEffectInstanceHandle.IsValid, "Expected valid statusEffectInstanceHandle value");
            // stacksAdded must be above zero, while newStacksValue may be zero. For example,
            // stacksAdded 3 with newStacksValue 5 passes, and stacksAdded 0 fails this check.
            Log.Assert(LogGroups.Gameplay, stacksAdded > 0, "Expected valid stacksAdded value");
            Log.Assert(LogGroups.Gameplay, newStacksValue >= 0, "Expected valid newStacksValue value");

            TargetUnitEntityHandle = targetUnitEntityHandle;
            // The caster handle is not validity-checked, so it may hold
            // EntityHandle.InvalidEntity.
            CasterUnitEntityHandle = casterUnitEntityHandle;
            TargetUnitTeam = setTargetUnitTeam;
            IsInActiveCombat = setIsInActiveCombat;
            StatusEffectInstanceHandle = statusEffectInstanceHandle;
            StatusEffectData = statusEffectData;
            StacksAdded = stacksAdded;
            NewStacksValue = newStacksValue;
            // SourceAbilityGuid stays null when the optional argument is omitted.
            SourceAbilityGuid = setSourceAbilityGuid;
        }

        public override string ToString()
        {
            // SourceAbilityGuid is left out of this string. StatusEffectData.DebugName is read
            // directly, so StatusEffectData must be non-null when this runs.
            return $"{nameof(WorldStateChangeUnitAddStatusEffectStacks)}-{nameof(TargetUnitEntityHandle)}:{TargetUnitEntityHandle}-{nameof(CasterUnitEntityHandle)}:{CasterUnitEntityHandle}-{nameof(TargetUnitTeam)}:{TargetUnitTeam}-{nameof(IsInActiveCombat)}:{IsInActiveCombat}-{nameof(StatusEffectInstanceHandle)}:{StatusEffectInstanceHandle}-{nameof(StatusEffectData)}:{StatusEffectData.DebugName}-{nameof(StacksAdded)}:{StacksAdded}-{nameof(NewStacksValue)}:{NewStacksValue}";
        }
    }
}
