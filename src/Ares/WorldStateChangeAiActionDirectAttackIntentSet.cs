/*
 * Describes a direct-attack intent chosen for an AI unit: the owning unit, the intent kind, the
 * ability, and three fixed-point distances. Two distances give the ability's maximum reach, with
 * and without moving, and the third is the preferred distance from the target. Every value is set
 * once in the constructor and is read-only outside it. Only the owner handle is asserted; the
 * ability and distances are stored as passed.
 */
namespace LansaLix.Ares {
    using LansaLix.Ares.SharedSOs;
    using FixedPointy;

    using static LansaLix.LogGroups;

    public sealed class WorldStateChangeAiActionDirectAttackIntentSet : WorldStateChange {
        public EntityHandle OwnerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public AIActionIntentType ActionIntent { get; private set; }
        public AbilityData AbilityData { get; private set; }

        public Fix MaxAbilityDistance { get; private set; } = Fix.Zero;
        public Fix MaxAbilityDistanceWithoutMoving { get; private set; } = Fix.Zero;
        public Fix PreferredDistanceFromTarget { get; private set; } = Fix.Zero;

        public WorldStateChangeAiActionDirectAttackIntentSet( EntityHandle ownerUnitHandle, AIActionIntentType actionIntent, AbilityData abilityData, Fix maxAbilityDistance, Fix maxAbilityDistanceWithoutMoving, Fix preferredDistanceFromTarget ) {
            Log.Assert( Gameplay, ownerUnitHandle.IsValid, "Expected ownerUnitHandle to be valid" );
            OwnerUnitHandle = ownerUnitHandle;
            ActionIntent = actionIntent;
            AbilityData = abilityData;
            MaxAbilityDistance = maxAbilityDistance;
            MaxAbilityDistanceWithoutMoving = maxAbilityDistanceWithoutMoving;
            PreferredDistanceFromTarget = preferredDistanceFromTarget;
        }

        public override string ToString() {
            // Reads AbilityData.DebugName, so AbilityData must be non-null when this is logged.
            // Enum.GetName prints an intent value with no named member as empty text.
            return $"{nameof(WorldStateChangeAiActionDirectAttackIntentSet)}-{nameof(OwnerUnitHandle)}:{OwnerUnitHandle}-{nameof(ActionIntent)}:{System.Enum.GetName( typeof( AIActionIntentType ), ActionIntent )}-" +
                   $"{nameof( AbilityData )}:{AbilityData.DebugName}-{nameof( MaxAbilityDistance )}:{MaxAbilityDistance}-" +
                  $"{nameof( MaxAbilityDistanceWithoutMoving )}:{MaxAbilityDistanceWithoutMoving}-{nameof( PreferredDistanceFromTarget )}:{PreferredDistanceFromTarget}";
        }
    }
}
