/*
 * Abstract base for world-state changes that report an entity being removed. It takes part in
 * prediction but identifies a match by the entity handle alone.
 */
#define LANSALIX_LOGGING_ENABLED


namespace LansaLix.Ares
{
    public abstract class WorldStateChangeEntityRemoved : WorldStateChangeSupportsPrediction
    {
        public EntityHandle EntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        /// <summary>
        /// Asserts that the handle is valid before storing it.
        /// </summary>
        public WorldStateChangeEntityRemoved(EntityHandle entityHandle)
        {
            Log.Assert(LogGroups.Gameplay, entityHandle.IsValid, "Expected entityHandle to be valid");

            EntityHandle = entityHandle;
        }

        /// <summary>
        /// Removal carries no change id and always reports Invalid, so IsSameAsPredicted relies on
        /// the handle.
        /// </summary>
        public override WorldStateChangeId GetWorldStateChangeId()
        {
            return WorldStateChangeId.Invalid;
        }

        /// <summary>
        /// Any removal subclass matches when the handles are equal, so two different subclasses
        /// that remove the same entity handle count as the same change.
        /// </summary>
        public override bool IsSameAsPredicted(WorldStateChange worldStateChangePredicted)
        {
            if (worldStateChangePredicted is WorldStateChangeEntityRemoved other)
            {
                return EntityHandle == other.EntityHandle;
            }

            return false;
        }

        /// <summary>
        /// Returns this instance itself instead of a wrapper and ignores the flow type.
        /// </summary>
        public override WorldStateChange CreatePredictionWrapper(PredictionFlowType predictionFlowType)
        {
            return this;
        }

        public override string ToString()
        {
            return $"{"WorldStateChangeEntityRemoved"}-EntityHandle:{EntityHandle}";
        }
    }
}
