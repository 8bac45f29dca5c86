/*
 * Seven pooled event types for quests starting, being turned in, failing, updating, changing dirty
 * state and changing tracking, plus lore point edits. Each wraps its own world state change
 * through EventWorldStateChange and adds nothing else.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnQuestStarted : EventWorldStateChange<WorldStateChangeQuestStarted, EventOnQuestStarted>
    {
    }

    public sealed class EventOnQuestTurnedIn : EventWorldStateChange<WorldStateChangeQuestTurnedIn, EventOnQuestTurnedIn>
    {
    }

    public sealed class EventOnQuestFailed : EventWorldStateChange<WorldStateChangeQuestFailed, EventOnQuestFailed>
    {
    }

    public sealed class EventOnQuestUpdated : EventWorldStateChange<WorldStateChangeQuestUpdated, EventOnQuestUpdated>
    {
        /// <summary>
        /// In this group only EventOnQuestUpdated overrides the pool figure, with 200. The other
        /// six keep the base value.
        /// </summary>
        public override int GetGenericPoolMaxExpectedSize() { return 200; }
    }

    public sealed class EventOnLorePointsModified : EventWorldStateChange<WorldStateChangeLorePointsModified, EventOnLorePointsModified>
    {
    }

    public sealed class EventOnQuestDirtyChanged : EventWorldStateChange<WorldStateChangeQuestDirtyChanged, EventOnQuestDirtyChanged>
    {
    }

    public sealed class EventOnQuestTrackingChanged : EventWorldStateChange<WorldStateChangeQuestTrackingChanged, EventOnQuestTrackingChanged>
    {
    }
}
