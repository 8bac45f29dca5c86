/*
 * Describes an AI action intent set for a unit: its timing, its intent kind, the ability, a
 * fixed-point world target position, and flags for skipping pause and for being immobile. All
 * values are fixed at construction. The owner handle must be valid and the timing may not be None;
 * the intent, ability, position and flags pass unchecked.
 */
namespace LansaLix.Ares {
    using LansaLix.Ares.SharedSOs;
    using FixedPointy;

    using static LansaLix.LogGroups;

    public sealed class WorldStateChangeAiActionIntentSet : WorldStateChange {
        public EntityHandle OwnerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public AIActionTimingType ActionTiming { get; private set; }
        public AIActionIntentType ActionIntent { get; private set; }
        public AbilityData AbilityData { get; private set; }
        public FixVec2 TargetWorldPos { get; private set; } = FixVec2.Zero;
        public bool SkipsPause { get; private set; }
        public bool IsImmobile { get; private set; }

        public WorldStateChangeAiActionIntentSet( EntityHandle ownerUnitHandle, AIActionTimingType actionTiming, AIActionIntentType actionIntent, AbilityData abilityData, FixVec2 targetWorldPos, bool skipsPause, bool isImmobile ) {
            Log.Assert( Gameplay, ownerUnitHandle.IsValid, "Expected ownerUnitHandle to be valid" );
            Log.Assert( Gameplay, actionTiming != AIActionTimingType.None, "Expected actionTiming to be valid value" );
            OwnerUnitHandle = ownerUnitHandle;
            ActionTiming = actionTiming;
            ActionIntent = actionIntent;
            AbilityData = abilityData;
            TargetWorldPos = targetWorldPos;
            SkipsPause = skipsPause;
            IsImmobile = isImmobile;
        }

        public override string ToString() {
            // Reads AbilityData.DebugName, so the ability must be non-null for logging. Both enums
            // print by name through Enum.GetName, and a value with no named member comes out as
            // empty text.
            return $"{nameof(WorldStateChangeAiActionIntentSet)}-{nameof(OwnerUnitHandle)}:{OwnerUnitHandle}-{nameof(ActionTiming)}:{System.Enum.GetName( typeof( AIActionTimingType ), ActionTiming )}-" +
                   $"{nameof(ActionIntent)}:{System.Enum.GetName( typeof( AIActionIntentType ), ActionIntent )}-{nameof(AbilityData)}:{AbilityData.DebugName}-" +
                   $"{nameof(TargetWorldPos)}:{TargetWorldPos}-{nameof( SkipsPause )}:{SkipsPause}-{nameof( IsImmobile )}:{IsImmobile}";
        }
    }
}
