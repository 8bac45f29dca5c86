/*
 * Wraps a prediction-capable world state change with a PredictionFlowType value, so both travel as
 * one world state change and the wrapped instance stays unchanged.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangePredictionWrapper<TWorldStateChange> : WorldStateChange where TWorldStateChange : WorldStateChangeSupportsPrediction
    {
        public TWorldStateChange WorldStateChange { get; private set; }
        public PredictionFlowType PredictionFlowType { get; private set; }

        public WorldStateChangePredictionWrapper(TWorldStateChange worldStateChange, PredictionFlowType predictionFlowType)
        {
            WorldStateChange = worldStateChange;
            PredictionFlowType = predictionFlowType;
        }
        
        public override string ToString()
        {
            // Appends the runtime type name of the wrapped change and the flow type to the base
            // string.
            return $"{base.ToString()}-{WorldStateChange.GetType().Name}-{PredictionFlowType}";
        }
    }
}
