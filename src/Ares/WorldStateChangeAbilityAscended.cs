/*
 * Records that a source entity's ability has been replaced by another, naming the ability data ids
 * before and after, and turns them into a debug string. The constructor asserts that the handle is
 * valid and both ids are non-empty, then stores the three values, which only this class can set.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares {
    public sealed class WorldStateChangeAbilityAscended : WorldStateChange {
        public EntityHandle   SourceEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public string FromAbilityDataId { get; private set; } = string.Empty;
        public string ToAbilityDataId   { get; private set; } = string.Empty;
        
        public WorldStateChangeAbilityAscended(EntityHandle sourceEntityHandle, string fromAbilityDataId, string toAbilityDataId) {
            Log.Assert(LogGroups.Gameplay, sourceEntityHandle.IsValid, "Expected sourceEntityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(fromAbilityDataId), "Expected fromAbilityDataId to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(toAbilityDataId), "Expected toAbilityDataId to be valid");

            SourceEntityHandle = sourceEntityHandle;
            FromAbilityDataId = fromAbilityDataId;
            ToAbilityDataId = toAbilityDataId;
        }

        /// <summary>
        /// The output has the form
        /// "WorldStateChangeAbilityAscended-SourceEntityHandle:...-FromAbilityDataId:...-ToAbilityDataId:...".
        /// </summary>
        public override string ToString() {
            return $"{nameof(WorldStateChangeAbilityAscended)}-SourceEntityHandle:{SourceEntityHandle}" +
                   $"-FromAbilityDataId:{FromAbilityDataId}-ToAbilityDataId:{ToAbilityDataId}";
        }
    }
}
