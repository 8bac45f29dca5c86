/*
 * Ties WorldStateChangePickupRemoved to its own event type through the prediction-supporting base,
 * with an expected pool size of 35.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnPickupRemoved : EventWorldStateChangeSupportsPrediction<WorldStateChangePickupRemoved, EventOnPickupRemoved>
    {
        public override int GetGenericPoolMaxExpectedSize() => 35; // Small estimate
    }
}
