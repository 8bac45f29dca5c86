/*
 * Pooled event for a WorldStateChangeItemSwapCanceled, built on the prediction-aware base, so
 * Create also takes a PredictionFlowType.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem; 

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnItemSwapCanceled : EventWorldStateChangeSupportsPrediction<WorldStateChangeItemSwapCanceled, EventOnItemSwapCanceled>
    {
    }
}
