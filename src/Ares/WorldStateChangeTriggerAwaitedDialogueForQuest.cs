/*
 * Asks for an awaited NPC dialogue tied to a quest to start for a player at an interactable, at a
 * given ink knot. It takes part in prediction through its WorldStateChangeId. IsSameAsPredicted
 * compares it with a predicted change and requires every stored field to agree. The change serves
 * as its own prediction wrapper.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeTriggerAwaitedDialogueForQuest : WorldStateChangeSupportsPrediction
    {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public NpcDialogueEventData NpcDialogueEventData { get; private set; }
        public string InkKnot { get; private set; } = string.Empty;
        /// <summary>
        /// Stored as passed and not asserted, so it may still be WorldStateChangeId.Invalid.
        /// </summary>
        public WorldStateChangeId WorldStateChangeId { get; private set; } = WorldStateChangeId.Invalid;

        public WorldStateChangeTriggerAwaitedDialogueForQuest(EntityHandle playerUnitHandle, EntityHandle interactableHandle, NpcDialogueEventData npcDialogueEventData, string inkKnot, WorldStateChangeId worldStateChangeId)
        {
            Log.Assert(LogGroups.Gameplay, playerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid, "Expected interactableHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(inkKnot), "Expected inkKnot to be valid");

            PlayerUnitHandle = playerUnitHandle;
            InteractableHandle = interactableHandle;
            NpcDialogueEventData = npcDialogueEventData;
            InkKnot = inkKnot;
            WorldStateChangeId = worldStateChangeId;
        }
        
        public override WorldStateChangeId GetWorldStateChangeId()
        {
            return WorldStateChangeId;
        }

        public override bool IsSameAsPredicted(WorldStateChange worldStateChangePredicted)
        {
            // Any other runtime type falls through to false, and so does null, because a type
            // pattern never matches null.
            if (worldStateChangePredicted is WorldStateChangeTriggerAwaitedDialogueForQuest predictedWorldStateChange)
            {
                // Checks run in order: player handle, interactable handle, dialogue data, knot,
                // then id, and the first mismatch ends in false. The data is compared with ==, and
                // the knot with ordinal string equality.
                if (PlayerUnitHandle.Equals(predictedWorldStateChange.PlayerUnitHandle))
                {
                    if (InteractableHandle.Equals(predictedWorldStateChange.InteractableHandle))
                    {
                        if (NpcDialogueEventData == predictedWorldStateChange.NpcDialogueEventData)
                        {
                            if (InkKnot == predictedWorldStateChange.InkKnot)
                            {
                                // The id decides the result only once all four other fields match;
                                // two otherwise identical changes with different ids, for example,
                                // are not the same.
                                return WorldStateChangeId.Equals(predictedWorldStateChange.WorldStateChangeId);
                            }
                        }
                    }
                }
            }
            
            return false;
        }

        public override WorldStateChange CreatePredictionWrapper(PredictionFlowType predictionFlowType)
        {
            // Returns the same instance for every PredictionFlowType and creates no wrapper
            // object.
            return this;
        }

        public override string ToString()
        {
            // Debug text shows the dialogue data's DevName with its Guid in parentheses.
            return $"{nameof(WorldStateChangeTriggerAwaitedDialogueForQuest)}-PlayerUnitHandle:{PlayerUnitHandle}-InteractableHandle:{InteractableHandle}-NpcDialogueEventData:{NpcDialogueEventData.DevName} ({NpcDialogueEventData.Guid})-InkKnot:{InkKnot}";
        }
    }
}
