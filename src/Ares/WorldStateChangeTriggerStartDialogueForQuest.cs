/*
 * Announces that a player unit should start the acceptance dialogue for a quest at an
 * interactable, and takes part in prediction. Besides the two handles it carries the quest data, a
 * follow-up flag and a WorldStateChangeId, which GetWorldStateChangeId returns. IsSameAsPredicted
 * decides whether an incoming change matches a predicted one. CreatePredictionWrapper wraps the
 * instance in a generic prediction wrapper tagged with the flow type.
 */
namespace LansaLix.Ares 
{
    public sealed class WorldStateChangeTriggerStartDialogueForQuest : WorldStateChangeSupportsPrediction
    {
        /// <summary>
        /// questReadyToAccept is not checked, so it may be null. ToString reads its DebugName and
        /// would then throw a NullReferenceException.
        /// </summary>
        public WorldStateChangeTriggerStartDialogueForQuest(EntityHandle interactableHandle, EntityHandle playerUnitHandle, LansaLix.Ares.SharedSOs.QuestData questReadyToAccept, bool isFollowUp, WorldStateChangeId worldStateChangeId)
        {
            Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid, "Expected interactableHandle to be valid");
            Log.Assert(LogGroups.Gameplay, playerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");

            InteractableHandle = interactableHandle;
            PlayerUnitHandle = playerUnitHandle;
            QuestReadyToAccept = questReadyToAccept;
            WorldStateChangeId = worldStateChangeId;
            IsFollowUp = isFollowUp;
        }
        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public WorldStateChangeId WorldStateChangeId { get; private set; } = WorldStateChangeId.Invalid;
        public LansaLix.Ares.SharedSOs.QuestData QuestReadyToAccept { get; private set; }
        public bool IsFollowUp { get; private set; }

        public override WorldStateChangeId GetWorldStateChangeId() { return WorldStateChangeId; }

        /// <summary>
        /// Only another instance of this class can match. The handles, the quest and the id must
        /// all agree, and the quest is compared with QuestData's == operator. IsFollowUp is not
        /// compared, so two changes that differ only in that flag count as the same.
        /// </summary>
        public override bool IsSameAsPredicted(WorldStateChange worldStateChangePredicted) {
            if (worldStateChangePredicted is WorldStateChangeTriggerStartDialogueForQuest worldStateChangePredictedCasted) {
                if (InteractableHandle.Equals(worldStateChangePredictedCasted.InteractableHandle) &&
                    PlayerUnitHandle.Equals(worldStateChangePredictedCasted.PlayerUnitHandle) &&
                    QuestReadyToAccept == worldStateChangePredictedCasted.QuestReadyToAccept &&
                    WorldStateChangeId.Equals(worldStateChangePredictedCasted.WorldStateChangeId)) {
                    return true;
                }
            }

            return false;
        }

        public override WorldStateChange CreatePredictionWrapper(PredictionFlowType predictionFlowType) 
        {
            // Builds a new wrapper around this instance on every call and passes the flow type
            // through to it.
            return new WorldStateChangePredictionWrapper<WorldStateChangeTriggerStartDialogueForQuest>(this, predictionFlowType);
        }

        public override string ToString() {
            return $"{nameof(WorldStateChangeTriggerStartDialogueForQuest)}-InteractableHandle:{InteractableHandle}-PlayerUnitHandle:{PlayerUnitHandle}-QuestReadyToAccept:{QuestReadyToAccept.DebugName}";
        }
    }
}
