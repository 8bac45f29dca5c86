/*
 * Ties WorldStateChangeHealUnit to its own event type through the prediction-supporting base, with
 * pool size 35.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitHealed : EventWorldStateChangeSupportsPrediction<WorldStateChangeHealUnit, EventOnUnitHealed>
    {
        public override int GetGenericPoolMaxExpectedSize() => 35; // Small estimate
    }
}
