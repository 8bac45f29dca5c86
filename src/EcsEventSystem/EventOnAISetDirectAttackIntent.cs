using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Ties WorldStateChangeAiActionDirectAttackIntentSet to its own event type, adding no members.
    /// </summary>
    public sealed class EventOnAISetDirectAttackIntent  : EventWorldStateChange<WorldStateChangeAiActionDirectAttackIntentSet, EventOnAISetDirectAttackIntent>
    {
        
    }
}
