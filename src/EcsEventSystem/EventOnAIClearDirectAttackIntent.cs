using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Ties WorldStateChangeAiActionDirectAttackIntentCleared to its own event type and overrides
    /// the expected pool size to 50.
    /// </summary>
    public sealed class EventOnAIClearDirectAttackIntent : EventWorldStateChange<WorldStateChangeAiActionDirectAttackIntentCleared, EventOnAIClearDirectAttackIntent>
    {
        public override int GetGenericPoolMaxExpectedSize() => 50;
    }
}
