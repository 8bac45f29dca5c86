/*
 * Event record for the start of an item draft: who drafts, in which draft context, the draft data,
 * the offered items, and whether a reroll is allowed and at what currency cost. The constructor
 * takes its own copy of the offered items. CopyTo moves every value into a reusable destination
 * instance, with the item list copied item by item rather than shared.
 */
using FixedPointy;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeItemDraftStarted : WorldStateChange, ICopyTo<WorldStateChangeItemDraftStarted>
    {
        // Stats
        public EntityHandle PlayerEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle DraftContextHandle { get; private set; } = EntityHandle.InvalidEntity;
        public LansaLix.Ares.SharedSOs.ItemDraftData ItemDraftData { get; private set; }
        public bool IsRerollAllowed { get; private set; } = false;
        public CurrencyType RerollCostCurrencyType { get; private set; }
        public int RerollCostAmount { get; private set; }
        /// <summary>
        /// Starts as an empty list so that a default-constructed instance, such as a CopyTo
        /// destination, already has a list to receive items.
        /// </summary>
        public List<ItemDraftHelper.DraftableItemDesc> DraftableItems { get; private set; } = new List<ItemDraftHelper.DraftableItemDesc>();

        public WorldStateChangeItemDraftStarted(){}

        public WorldStateChangeItemDraftStarted(
            EntityHandle setPlayerHandle,
            EntityHandle setDraftContextHandle,
            LansaLix.Ares.SharedSOs.ItemDraftData setItemDraftData,
            IEnumerable<ItemDraftHelper.DraftableItemDesc> setDraftableItems,
            bool setIsRerollAllowed,
            CurrencyType setRerollCostCurrencyType,
            int setRerollCostAmount)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerHandle.IsValid);
            Log.Assert(LogGroups.Gameplay, setDraftContextHandle.IsValid);
            PlayerEntityHandle = setPlayerHandle;
            DraftContextHandle = setDraftContextHandle;
            ItemDraftData = setItemDraftData;
            // Copying into a new list means later changes to the caller's sequence leave this
            // event's offer alone; a null sequence would make the List constructor throw.
            DraftableItems = new List<ItemDraftHelper.DraftableItemDesc>(setDraftableItems);
            IsRerollAllowed = setIsRerollAllowed;
            RerollCostCurrencyType = setRerollCostCurrencyType;
            RerollCostAmount = setRerollCostAmount;
        }

        public WorldStateChangeItemDraftStarted CopyTo(WorldStateChangeItemDraftStarted dest)
        {
            dest.PlayerEntityHandle = PlayerEntityHandle;
            dest.DraftContextHandle = DraftContextHandle;
            dest.ItemDraftData = ItemDraftData;
            // This is a List-to-List CopyTo, because List<T>'s own CopyTo only targets arrays. The
            // items go into dest's existing list, so the two instances never share one list
            // object.
            this.DraftableItems.CopyTo(dest.DraftableItems);
            dest.IsRerollAllowed = IsRerollAllowed;
            dest.RerollCostCurrencyType = RerollCostCurrencyType;
            dest.RerollCostAmount = RerollCostAmount;
            return dest;
        }
    }
}
