/*
 * Prediction-aware counterpart of EventWorldStateChange. Besides the world state change, each
 * event records a PredictionFlowType and a PredictionId. Callers supply only the change and the
 * flow type. Create derives the id from the change's own GetWorldStateChangeId, and it is never
 * passed in. All three properties have private setters, so Create is the only writer.
 */
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public abstract class EventWorldStateChangeSupportsPrediction<TWorldStateChange, TDerived> : Event<TDerived>
        where TWorldStateChange : LansaLix.Ares.WorldStateChangeSupportsPrediction
        where TDerived : EventWorldStateChangeSupportsPrediction<TWorldStateChange, TDerived>, new()
    {
        public TWorldStateChange WorldStateChange { get; private set; }
        public LansaLix.Ares.PredictionFlowType PredictionFlowType { get; private set; }
        /// <summary>
        /// Invalid is the value an instance has at construction. Create overwrites it along with
        /// the other two properties, so none of them keeps a value from an earlier use.
        /// </summary>
        public PredictionId PredictionId { get; private set; } = LansaLix.PredictionId.Invalid;

        public static TDerived Create(TWorldStateChange worldStateChange, LansaLix.Ares.PredictionFlowType predictionFlowType)
        {
            var inst = GetFromPool<TDerived>();
            inst.WorldStateChange = worldStateChange;
            inst.PredictionId = new PredictionId(worldStateChange.GetWorldStateChangeId());
            inst.PredictionFlowType = predictionFlowType;
            return inst;
        }

        public override Event CreateCopy()
        {
            // The copy's PredictionId is not taken from this event. Create recomputes it from the
            // same world state change.
            return Create(WorldStateChange, PredictionFlowType);
        }

        public override string ToString()
        {
            // Joins the type name, change, id and flow type with dashes, for example
            // "EventOnItemSwapCanceled-" followed by the change, id and flow type texts.
            return string.Format("{0}-{1}-{2}-{3}", typeof(TDerived).Name, WorldStateChange, PredictionId, PredictionFlowType);
        }
    }
}
