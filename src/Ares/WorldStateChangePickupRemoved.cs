/*
 * Describes a pickup being removed from the world. It builds on the generic entity-removed change
 * and adds a change id used for prediction. IsSameAsPredicted accepts only another pickup removal
 * that passes the base comparison and also has the same handle and change id.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangePickupRemoved : WorldStateChangeEntityRemoved
    {
        /// <summary>
        /// An alias of the base EntityHandle set through the constructor.
        /// </summary>
        public EntityHandle PickupHandle => base.EntityHandle;
        public WorldStateChangeId WorldStateChangeId { get; private set; } = WorldStateChangeId.Invalid;

        public WorldStateChangePickupRemoved(EntityHandle pickupHandle, WorldStateChangeId worldStateChangeId) : base(pickupHandle)
        {
            WorldStateChangeId = worldStateChangeId;
        }

        public override WorldStateChangeId GetWorldStateChangeId()
        {
            return WorldStateChangeId;
        }

        public override bool IsSameAsPredicted(WorldStateChange worldStateChangePredicted)
        {
            if (worldStateChangePredicted is WorldStateChangePickupRemoved worldStateChangePredictedTyped)
            {
                // The base comparison runs first, and the handle and change id are then checked
                // here as well; all three must hold.
                return base.IsSameAsPredicted(worldStateChangePredictedTyped) && this.PickupHandle == worldStateChangePredictedTyped.PickupHandle && this.WorldStateChangeId == worldStateChangePredictedTyped.WorldStateChangeId;
            }
            return false;
        }

        public override WorldStateChange CreatePredictionWrapper(PredictionFlowType predictionFlowType)
        {
            return new WorldStateChangePredictionWrapper<WorldStateChangePickupRemoved>(this, predictionFlowType);
        }

        public override string ToString()
        {
            // Prints only the handle, not the change id.
            return $"{nameof(WorldStateChangePickupRemoved)}-PickupHandle:{PickupHandle}";
        }
    }
}
