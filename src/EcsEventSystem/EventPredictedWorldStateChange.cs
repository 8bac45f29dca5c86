/*
 * Base for events that pair a prediction id with a world state change that supports prediction.
 * TDerived is the concrete event type, so the pool returns that type directly.
 */
namespace LansaLix.EcsEventSystem
{
    public abstract class EventPredictedWorldStateChange<TWorldStateChange, TDerived> : Event<TDerived>
        where TWorldStateChange : LansaLix.Ares.WorldStateChangeSupportsPrediction
        where TDerived : EventPredictedWorldStateChange<TWorldStateChange, TDerived>, new()
    {
        public PredictionId PredictionId { get; private set; }
        public TWorldStateChange WorldStateChange { get; private set; }

        /// <summary>
        /// Subclasses call this from their own Create; only the change's id is asserted valid, and
        /// the prediction id is stored unchecked.
        /// </summary>
        protected static TDerived CreateBase(PredictionId predictionId, TWorldStateChange worldStateChange)
        {
            Log.Assert(LogGroups.Prediction, worldStateChange.GetWorldStateChangeId().IsValid, worldStateChange.GetWorldStateChangeId().ToString());

            TDerived eventDerived = Event.GetFromPool<TDerived>();
            eventDerived.PredictionId = predictionId;
            eventDerived.WorldStateChange = worldStateChange;
            return eventDerived;
        }

        public override string ToString()
        {
            return $"{typeof(TDerived)}-{PredictionId}-{WorldStateChange}";
        }
    }
}
