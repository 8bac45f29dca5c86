/*
 * Abstract base for world state changes that can be predicted and later matched. Subclasses supply
 * an id, an equality test against a predicted change, and a wrapper for a given prediction flow
 * type.
 */
namespace LansaLix.Ares
{
    public abstract class WorldStateChangeSupportsPrediction : WorldStateChange
    {
        public abstract WorldStateChangeId GetWorldStateChangeId();

        public abstract bool IsSameAsPredicted(WorldStateChange worldStateChangePredicted);
        
        public abstract WorldStateChange CreatePredictionWrapper(PredictionFlowType predictionFlowType);
    }
};
