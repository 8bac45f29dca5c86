using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Ties WorldStateChangeAiActionIntentCleared to its own event type, with an expected pool size
    /// of 70.
    /// </summary>
    public sealed class EventOnAIClearIntent : EventWorldStateChange<WorldStateChangeAiActionIntentCleared, EventOnAIClearIntent>
    {
        public override int GetGenericPoolMaxExpectedSize() => 70;
    }
}
