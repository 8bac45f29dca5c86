/*
 * Records that a player finished picking up loot: the player handle, the loot handle, the item
 * data id, a draft-notification flag and a change id. The change supports prediction.
 * GetWorldStateChangeId exposes the stored id, and IsSameAsPredicted decides whether this change
 * matches a predicted one of the same type by comparing all five fields. CreatePredictionWrapper
 * wraps this instance with a flow type.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangePickUpLootComplete : WorldStateChangeSupportsPrediction
    {
        public EntityHandle PlayerEntHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle LootEntHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string ItemDataId { get; private set; } = string.Empty;
        public bool NotifyAsDraft { get; private set; }

        /// <summary>
        /// Returned by GetWorldStateChangeId and part of the prediction comparison; it stays
        /// Invalid only if the caller passes Invalid.
        /// </summary>
        public WorldStateChangeId WorldStateChangeId { get; private set; } = WorldStateChangeId.Invalid;

        public WorldStateChangePickUpLootComplete(EntityHandle setPlayerEntHandle, EntityHandle setLootHandle, string setItemDataId, bool setNotifyAsDraft, WorldStateChangeId worldStateChangeId)
        {
            // The asserts carry empty messages, so only the check itself identifies a failure.
            Log.Assert(LogGroups.Gameplay, setPlayerEntHandle.IsValid, "");
            Log.Assert(LogGroups.Gameplay, setLootHandle.IsValid, "");

            PlayerEntHandle = setPlayerEntHandle;
            LootEntHandle = setLootHandle;
            ItemDataId = setItemDataId;
            NotifyAsDraft = setNotifyAsDraft;
            WorldStateChangeId = worldStateChangeId;
        }

        public override WorldStateChangeId GetWorldStateChangeId()
        {
            return WorldStateChangeId;
        }

        public override bool IsSameAsPredicted(WorldStateChange worldStateChangePredicted)
        {
            // A predicted change of any other type never matches.
            if (worldStateChangePredicted is WorldStateChangePickUpLootComplete worldStateChangePredictedTyped)
            {
                // Every field must match; for example, identical handles, item id and change id
                // with a different NotifyAsDraft still return false. ItemDataId is compared as
                // string values.
                return (this.PlayerEntHandle == worldStateChangePredictedTyped.PlayerEntHandle
                    && this.LootEntHandle == worldStateChangePredictedTyped.LootEntHandle
                    && this.ItemDataId == worldStateChangePredictedTyped.ItemDataId
                    && this.NotifyAsDraft == worldStateChangePredictedTyped.NotifyAsDraft
                    && this.WorldStateChangeId == worldStateChangePredictedTyped.WorldStateChangeId);
            }
            return false;
        }

        public override WorldStateChange CreatePredictionWrapper(PredictionFlowType predictionFlowType)
        {
            // The wrapper is typed to this class and holds this instance along with the given flow
            // type.
            return new WorldStateChangePredictionWrapper<WorldStateChangePickUpLootComplete>(this, predictionFlowType);
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangePickUpLootComplete)}-PlayerEntHandle:{PlayerEntHandle}-LootEntHandle:{LootEntHandle}-ItemDataId:{ItemDataId}-NotifyAsDraft:{NotifyAsDraft}-WorldStateChangeId:{WorldStateChangeId}";
        }
    }
}
