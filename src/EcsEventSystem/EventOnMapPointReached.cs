/*
 * Eleven pooled event types over ability, item, stage chunk, stage objective, player record and
 * trinket world state changes, all built on EventWorldStateChange. Six of them override
 * GetGenericPoolMaxExpectedSize with their own figure, and the other five keep the base value.
 * None adds state, so every instance comes from the inherited Create and holds one world state
 * change.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnAbilityDrafted : EventWorldStateChange<WorldStateChangeAbilityDrafted, EventOnAbilityDrafted>
    {
    }

    public sealed class EventOnAbilityAscended : EventWorldStateChange<WorldStateChangeAbilityAscended, EventOnAbilityAscended>
    {
        /// <summary>
        /// Ascended, upgraded and unlocked ability events share the figure 50.
        /// EventOnAbilityDrafted above keeps the base value.
        /// </summary>
        public override int GetGenericPoolMaxExpectedSize() { return 50; }

    }

    public sealed class EventOnAbilityUpgraded : EventWorldStateChange<WorldStateChangeAbilityUpgraded, EventOnAbilityUpgraded>
    {
        public override int GetGenericPoolMaxExpectedSize() { return 50; }

    }

    public sealed class EventOnAbilityUnlocked : EventWorldStateChange<WorldStateChangeAbilityUnlocked, EventOnAbilityUnlocked>
    {
        public override int GetGenericPoolMaxExpectedSize() { return 50; }
    }

    public sealed class EventOnItemUnlocked : EventWorldStateChange<WorldStateChangeItemUnlocked, EventOnItemUnlocked>
    {
    }

    public sealed class EventOnStageChunkAdded : EventWorldStateChange<WorldStateChangeStageChunkAdded, EventOnStageChunkAdded>
    {
        /// <summary>
        /// 1000 is the largest figure in this group, above the 256 for unlocked chunks and the 400
        /// for player record updates.
        /// </summary>
        public override int GetGenericPoolMaxExpectedSize() { return 1000; }

    }

    public sealed class EventOnStageChunkUnlocked : EventWorldStateChange<WorldStateChangeStageChunkUnlocked, EventOnStageChunkUnlocked>
    {
        public override int GetGenericPoolMaxExpectedSize() { return 256; }
    }

    public sealed class EventOnStageObjectivesComplete : EventWorldStateChange<WorldStateChangeStageObjectivesComplete, EventOnStageObjectivesComplete>
    {
    }

    public sealed class EventOnPlayerRecordUpdated : EventWorldStateChange<WorldStateChangePlayerRecordUpdated, EventOnPlayerRecordUpdated>
    {
        /// <summary>
        /// Only the record-updated event gets 400. The patch-applied event below keeps the base
        /// figure.
        /// </summary>
        public override int GetGenericPoolMaxExpectedSize() { return 400; }

    }

    public sealed class EventOnTrinketsUnlockedUpdated : EventWorldStateChange<WorldStateChangeTrinketsUnlockedUpdated, EventOnTrinketsUnlockedUpdated>
    {
    }


    public sealed class EventOnPlayerRecordPatchApplied : EventWorldStateChange<WorldStateChangePlayerRecordPatchApplied, EventOnPlayerRecordPatchApplied>
    {
    }
}
