/*
 * Prediction-aware pooled event for a WorldStateChangePickUpLootComplete. It replaces the base
 * pool size figure with 32.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnPickUpLootCompleted : EventWorldStateChangeSupportsPrediction<WorldStateChangePickUpLootComplete, EventOnPickUpLootCompleted>
    {
        public override int GetGenericPoolMaxExpectedSize() { return 32; }
    }
}
