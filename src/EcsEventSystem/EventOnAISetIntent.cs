using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Ties WorldStateChangeAiActionIntentSet to its own event type, with an expected pool size of
    /// 70.
    /// </summary>
    public sealed class EventOnAISetIntent : EventWorldStateChange<WorldStateChangeAiActionIntentSet, EventOnAISetIntent>
    {
        public override int GetGenericPoolMaxExpectedSize() => 70;
    }
}
