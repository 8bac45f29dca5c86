/*
 * Ties WorldStateChangeModifyAbilityCooldowns to its own event type and overrides the expected
 * pool size to 40.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitAbilityCooldownsModified : EventWorldStateChange<WorldStateChangeModifyAbilityCooldowns, EventOnUnitAbilityCooldownsModified>
    {
        public override int GetGenericPoolMaxExpectedSize() => 40; // Small estimate
    }
}
