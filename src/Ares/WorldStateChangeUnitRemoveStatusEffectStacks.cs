/*
 * Records that stacks were removed from one status effect instance on a unit, as a
 * WorldStateChange that only its constructor fills in. The constructor checks and stores the
 * target, caster, team, combat flag, the instance handle with its data, and the removed and
 * resulting stack counts. ToString renders all of these for logs. Nothing outside the constructor
 * assigns the properties, so a built object keeps the values it was created with.
 */
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeUnitRemoveStatusEffectStacks : WorldStateChange
    {
        public Team TargetUnitTeam { get; private set; }
        public EntityHandle TargetUnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        /// <summary>
        /// Unlike the target and instance handles, the caster handle is not asserted, so it may
        /// stay InvalidEntity.
        /// </summary>
        public EntityHandle CasterUnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public Handle<StatusEffect> StatusEffectInstanceHandle { get; private set; } = Handle<StatusEffect>.Invalid;
        public StatusEffectData StatusEffectData { get; private set; }
        /// <summary>
        /// The -1 defaults are always replaced in the constructor, which asserts that both counts
        /// are zero or more. A NewStacksValue of 0 is therefore accepted, and both counts are
        /// stored as given, with neither derived from the other.
        /// </summary>
        public int StacksRemoved { get; private set; } = -1;
        public int NewStacksValue { get; private set; } = -1;
        public bool IsInActiveCombat { get; private set; }

        public WorldStateChangeUnitRemoveStatusEffectStacks(EntityHandle targetUnitEntityHandle, EntityHandle casterUnitEntityHandle, Team setTargetUnitTeam, bool setIsInActiveCombat, Handle<StatusEffect> statusEffectInstanceHandle, StatusEffectData statusEffectData, int stacksRemoved, int newStacksValue)
        {
            Log.Assert(LogGroups.Gameplay, targetUnitEntityHandle.IsValid, $"Expected valid targetUnitEntityHandle value for status {statusEffectData}");
            Log.Assert(LogGroups.Gameplay, statusEffectInstanceHandle.IsValid, $"Expected valid statusEffectInstanceHandle value for status {statusEffectData}");
            Log.Assert(LogGroups.Gameplay, stacksRemoved >= 0, $"Expected valid stacksRemoved value for status {statusEffectData}");
            Log.Assert(LogGroups.Gameplay, newStacksValue >= 0, $"Expected valid newStacksValue value for status {statusEffectData}");
            TargetUnitEntityHandle = targetUnitEntityHandle;
            CasterUnitEntityHandle = casterUnitEntityHandle;
            TargetUnitTeam = setTargetUnitTeam;
            IsInActiveCombat = setIsInActiveCombat;
            StatusEffectInstanceHandle = statusEffectInstanceHandle;
            StatusEffectData = statusEffectData;
            StacksRemoved = stacksRemoved;
            NewStacksValue = newStacksValue;
        }

        public override string ToString()
        {
            // Reads StatusEffectData.DebugName, so StatusEffectData needs to be non-null when this
            // is logged, and the constructor does not assert that.
            return $"{nameof(WorldStateChangeUnitRemoveStatusEffectStacks)}-TargetUnitEntityHandle:{TargetUnitEntityHandle}-CasterUnitEntityHandle:{CasterUnitEntityHandle}-TargetUnitTeam:{TargetUnitTeam}-IsInActiveCombat:{IsInActiveCombat}-StatusEffectInstanceHandle:{StatusEffectInstanceHandle}-StatusEffectData:{StatusEffectData.DebugName}-StacksRemoved:{StacksRemoved}-NewStacksValue:{NewStacksValue}";
        }
    }
}
