/*
 * Event record announcing that a quest reward makes an item draft available to a player unit. It
 * holds the player and draft-context handles plus the quest and draft data. The parameterless
 * constructor leaves both handles invalid and ItemDraftData null, so such an instance is only
 * filled in once CopyTo copies a populated one into it.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeItemDraftQuestRewardAvailable : WorldStateChange, ICopyTo<WorldStateChangeItemDraftQuestRewardAvailable>
    {
        // Stats
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle DraftContextHandle { get; private set; } = EntityHandle.InvalidEntity;
        public QuestData QuestData { get; private set; }
        public ItemDraftData ItemDraftData { get; private set; } = null;

        public WorldStateChangeItemDraftQuestRewardAvailable(){}

        public WorldStateChangeItemDraftQuestRewardAvailable(
            EntityHandle setPlayerUnitHandle,
            EntityHandle setDraftContextHandle,
            QuestData setQuestData,
            ItemDraftData setItemDraftData)
        {
            // Only the two handles are asserted; the quest and draft data are stored without any
            // check.
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid);
            Log.Assert(LogGroups.Gameplay, setDraftContextHandle.IsValid);

            PlayerUnitHandle = setPlayerUnitHandle;
            DraftContextHandle = setDraftContextHandle;
            QuestData = setQuestData;
            ItemDraftData = setItemDraftData;
        }

        /// <summary>
        /// Overwrites all four properties of dest with this instance's values and returns dest
        /// itself.
        /// </summary>
        public WorldStateChangeItemDraftQuestRewardAvailable CopyTo(WorldStateChangeItemDraftQuestRewardAvailable dest)
        {
            dest.PlayerUnitHandle = PlayerUnitHandle;
            dest.DraftContextHandle = DraftContextHandle;
            dest.QuestData = QuestData;
            dest.ItemDraftData = ItemDraftData;
            return dest;
        }
    }
}
