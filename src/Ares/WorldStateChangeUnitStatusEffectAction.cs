/*
 * Describes one proc action of a status effect on a unit. It keeps the unit, an optional context
 * target, the effect data, the proc type, the specific ProcEffect and whether the pause is
 * skipped.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeUnitStatusEffectAction: WorldStateChange
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle ContextTargetUnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public StatusEffectData StatusEffectData { get; private set; }
        public ProcType ProcType { get; private set; }
        public bool SkipPause { get; private set; }
        public StatusEffectData.ProcEffect ProcEffect { get; private set; }

        public WorldStateChangeUnitStatusEffectAction(EntityHandle unitEntityHandle, EntityHandle contextTargetUnitEntityHandle,
            StatusEffectData setStatusEffectData, ProcType procType, bool skipPause,
            StatusEffectData.ProcEffect procEffect)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Must pass valid entity handle");
            // The context target has to be valid only when ProcTypeUtil says the proc type expects
            // one. For other proc types it may stay InvalidEntity.
            Log.Assert(LogGroups.Gameplay, !ProcTypeUtil.DoesExpectValidContextTarget(procType) || contextTargetUnitEntityHandle.IsValid,
                "Expected contextTargetUnitEntityHandle to be valid");
            // NONE is rejected, so every recorded action has a concrete proc type.
            Log.Assert(LogGroups.Gameplay, procType != ProcType.NONE, "Expected procType to be valid");
            UnitEntityHandle = unitEntityHandle;
            ContextTargetUnitEntityHandle = contextTargetUnitEntityHandle;
            StatusEffectData = setStatusEffectData;
            ProcType = procType;
            SkipPause = skipPause;
            ProcEffect = procEffect;
        }

        public override string ToString()
        {
            // Prints StatusEffectData through its own ToString rather than DebugName, and leaves
            // out ProcEffect. Two entries can therefore log the same text while carrying different
            // proc effects.
            return $"{nameof(WorldStateChangeUnitStatusEffectAction)}-UnitEntityHandle:{UnitEntityHandle}-ContextTargetUnitEntityHandle:{ContextTargetUnitEntityHandle}-StatusEffect:{StatusEffectData}-ProcType:{ProcType}-SkipPause:{SkipPause}";
        }
    }
}
