/*
 * Event record that a player's swap with a loot entity was canceled, and one that takes part in
 * prediction. It returns the id it was created with from GetWorldStateChangeId and compares itself
 * field by field against a predicted change. It can also wrap itself for a given prediction flow.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeItemSwapCanceled : WorldStateChangeSupportsPrediction
    {
        public EntityHandle PlayerEntHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle LootEntHandle { get; private set; } = EntityHandle.InvalidEntity;

        /// <summary>
        /// Unlike the two handles, the id is not asserted valid, so WorldStateChangeId.Invalid may
        /// be stored.
        /// </summary>
        public WorldStateChangeId WorldStateChangeId { get; private set; } = WorldStateChangeId.Invalid;
        public WorldStateChangeItemSwapCanceled(EntityHandle setPlayerEntHandle, EntityHandle setLootHandle, WorldStateChangeId worldStateChangeId)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerEntHandle.IsValid);
            Log.Assert(LogGroups.Gameplay, setLootHandle.IsValid);
            
            PlayerEntHandle = setPlayerEntHandle;
            LootEntHandle = setLootHandle;
            WorldStateChangeId = worldStateChangeId;
        }

        public override string ToString()
        {
            // The id is left out of this text, so two instances that differ only by id print the
            // same.
            return $"{nameof(WorldStateChangeItemSwapCanceled)}-PlayerEntHandle:{PlayerEntHandle}-LootEntHandle:{LootEntHandle}";
        }

        public override WorldStateChangeId GetWorldStateChangeId()
        {
            return WorldStateChangeId;
        }

        /// <summary>
        /// A predicted change matches only if it is this same type and agrees on the player handle,
        /// loot handle and change id; any other type, or null, gives false.
        /// </summary>
        public override bool IsSameAsPredicted(WorldStateChange worldStateChangePredicted)
        {
            if (worldStateChangePredicted is WorldStateChangeItemSwapCanceled wscItemSwap)
                return PlayerEntHandle == wscItemSwap.PlayerEntHandle &&
                       LootEntHandle == wscItemSwap.LootEntHandle &&
                       WorldStateChangeId == wscItemSwap.WorldStateChangeId;

            return false;
        }

        /// <summary>
        /// Returns a new wrapper around this instance, typed as itself, that carries the given flow
        /// type.
        /// </summary>
        public override WorldStateChange CreatePredictionWrapper(PredictionFlowType predictionFlowType)
        {
            return new WorldStateChangePredictionWrapper<WorldStateChangeItemSwapCanceled>(this, predictionFlowType);
        }
    }
}
