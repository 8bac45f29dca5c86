/*
 * Records that a status effect finished its action on the unit it is attached to. It carries the
 * caster, the attached unit and its team, the effect data, and the pause settings after the proc:
 * the SkipPause flag and a StatusEffectProcPauseType.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeUnitFinishStatusEffectAction : WorldStateChange
    {
        public EntityHandle CasterEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle AttachedUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public Team UnitTeam { get; private set; }
        public StatusEffectData StatusEffectData { get; private set; }
        public bool SkipPause { get; private set; }
        public StatusEffectProcPauseType StatusEffectProcPauseType { get; private set; }

        public WorldStateChangeUnitFinishStatusEffectAction(EntityHandle casterEntityHandle, EntityHandle attachedUnitHandle, Team unitTeam, StatusEffectData statusEffectData, bool skipPause, StatusEffectProcPauseType setStatusEffectProcPauseType)
        {
            // Only the attached unit and its team are asserted. The caster handle may be invalid
            // and StatusEffectData may be null.
            Log.Assert(LogGroups.Gameplay, attachedUnitHandle.IsValid, "Expected attachedUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, unitTeam != Team.None, "Expected unitTeam to be valid");
            
            CasterEntityHandle = casterEntityHandle;
            AttachedUnitHandle = attachedUnitHandle;
            UnitTeam = unitTeam;
            StatusEffectData = statusEffectData;
            SkipPause = skipPause;
            StatusEffectProcPauseType = setStatusEffectProcPauseType;
        }

        public override string ToString()
        {
            // StatusEffectData?.DebugName keeps this string buildable when StatusEffectData is
            // null.
            return $"{nameof(WorldStateChangeUnitFinishStatusEffectAction)}-{nameof(CasterEntityHandle)}:{CasterEntityHandle}-{nameof(AttachedUnitHandle)}:{AttachedUnitHandle}-{nameof(UnitTeam)}:{UnitTeam}-{nameof(StatusEffectData)}:{StatusEffectData?.DebugName}-{nameof(SkipPause)}:{SkipPause}--{nameof(StatusEffectProcPauseType)}:{StatusEffectProcPauseType}";
        }
    }
}
