/*
 * Ties WorldStateChangeAddCurrencyToUnit to its own event type through the prediction-supporting
 * base, with pool size 64.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitGainedCurrency : EventWorldStateChangeSupportsPrediction<WorldStateChangeAddCurrencyToUnit, EventOnUnitGainedCurrency>
    {
        public override int GetGenericPoolMaxExpectedSize() => 64;
    }
}
