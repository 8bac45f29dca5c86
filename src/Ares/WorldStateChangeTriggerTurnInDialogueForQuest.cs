/*
 * Announces that a player unit should start the turn-in dialogue for a quest at an interactable,
 * and takes part in prediction. It carries the two handles, the quest data, a follow-up flag and a
 * WorldStateChangeId, which GetWorldStateChangeId returns. IsSameAsPredicted compares it with a
 * predicted change, and CreatePredictionWrapper returns the instance itself rather than a wrapper.
 */
namespace LansaLix.Ares 
{
    public sealed class WorldStateChangeTriggerTurnInDialogueForQuest : WorldStateChangeSupportsPrediction
    {
        /// <summary>
        /// questReadyToTurnIn has no check, yet ToString reads its DebugName, so a null quest makes
        /// ToString throw a NullReferenceException.
        /// </summary>
        public WorldStateChangeTriggerTurnInDialogueForQuest(EntityHandle interactableHandle, EntityHandle playerUnitHandle, LansaLix.Ares.SharedSOs.QuestData questReadyToTurnIn, bool isFollowUp, WorldStateChangeId worldStateChangeId)
        {
            Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid, "Expected interactableHandle to be valid");
            Log.Assert(LogGroups.Gameplay, playerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");

            InteractableHandle = interactableHandle;
            PlayerUnitHandle = playerUnitHandle;
            QuestReadyToTurnIn = questReadyToTurnIn;
            WorldStateChangeId = worldStateChangeId;
            IsFollowUp = isFollowUp;
        }
        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public WorldStateChangeId WorldStateChangeId { get; private set; } = WorldStateChangeId.Invalid;
        public LansaLix.Ares.SharedSOs.QuestData QuestReadyToTurnIn { get; private set; }
        public bool IsFollowUp { get; private set; }

        public override WorldStateChangeId GetWorldStateChangeId() { return WorldStateChangeId; }

        /// <summary>
        /// A null or differently typed argument fails the pattern match and yields false. The
        /// handles, the quest (compared with QuestData's == operator) and the id must all agree.
        /// IsFollowUp plays no part, so a follow-up change and a non-follow-up change whose other
        /// fields are equal still match.
        /// </summary>
        public override bool IsSameAsPredicted(WorldStateChange worldStateChangePredicted) {
            if (worldStateChangePredicted is WorldStateChangeTriggerTurnInDialogueForQuest worldStateChangePredictedCasted) {
                if (InteractableHandle.Equals(worldStateChangePredictedCasted.InteractableHandle) &&
                    PlayerUnitHandle.Equals(worldStateChangePredictedCasted.PlayerUnitHandle) &&
                    QuestReadyToTurnIn == worldStateChangePredictedCasted.QuestReadyToTurnIn &&
                    WorldStateChangeId.Equals(worldStateChangePredictedCasted.WorldStateChangeId)) {
                    return true;
                }
            }

            return false;
        }

        public override WorldStateChange CreatePredictionWrapper(PredictionFlowType predictionFlowType) 
        {
            // predictionFlowType is ignored, and no wrapper object is created.
            return this;
        }

        public override string ToString() {
            return $"{nameof(WorldStateChangeTriggerTurnInDialogueForQuest)}-InteractableHandle:{InteractableHandle}-PlayerUnitHandle:{PlayerUnitHandle}-QuestReadyToTurnIn:{QuestReadyToTurnIn.DebugName}";
        }
    }
}
