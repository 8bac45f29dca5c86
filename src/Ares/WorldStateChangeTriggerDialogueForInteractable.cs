/*
 * Records a request for a player unit's interaction with an interactable to start a dialogue, as a
 * world state change that takes part in prediction. It carries the interactable handle, the player
 * unit handle and a WorldStateChangeId, which GetWorldStateChangeId returns. IsSameAsPredicted
 * matches an incoming change against a predicted one field by field. CreatePredictionWrapper
 * returns the instance itself.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeTriggerDialogueForInteractable : WorldStateChangeSupportsPrediction
    {
        public WorldStateChangeTriggerDialogueForInteractable(EntityHandle interactableHandle, EntityHandle playerUnitHandle, WorldStateChangeId worldStateChangeId)
        {
            Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid, "Expected interactableHandle to be valid");
            Log.Assert(LogGroups.Gameplay, playerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");

            InteractableHandle = interactableHandle;
            PlayerUnitHandle = playerUnitHandle;
            WorldStateChangeId = worldStateChangeId;
        }

        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity; 
        public WorldStateChangeId WorldStateChangeId { get; private set; } = WorldStateChangeId.Invalid;

        public override WorldStateChangeId GetWorldStateChangeId() { return WorldStateChangeId; }

        /// <summary>
        /// Only another instance of this exact class can match, so a null argument or any other
        /// type falls through to false. All three fields must be equal: a predicted change with the
        /// same two handles but a different WorldStateChangeId is not a match.
        /// </summary>
        public override bool IsSameAsPredicted(WorldStateChange worldStateChangePredicted) {
            if (worldStateChangePredicted is WorldStateChangeTriggerDialogueForInteractable worldStateChangePredictedCasted) {
                if (InteractableHandle.Equals(worldStateChangePredictedCasted.InteractableHandle) &&
                    PlayerUnitHandle.Equals(worldStateChangePredictedCasted.PlayerUnitHandle) &&
                    WorldStateChangeId.Equals(worldStateChangePredictedCasted.WorldStateChangeId)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the same instance unchanged, so predictionFlowType has no effect on the result.
        /// </summary>
        public override WorldStateChange CreatePredictionWrapper(PredictionFlowType predictionFlowType) 
        {
            return this;
        }

        public override string ToString() {
            return $"{nameof(WorldStateChangeTriggerDialogueForInteractable)}-InteractableHandle:{InteractableHandle}-PlayerUnitHandle:{PlayerUnitHandle}";
        }
    }
}
