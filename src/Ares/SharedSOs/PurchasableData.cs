using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// An entry of a merchant's inventory: either an item or a player record, its cost, and the
    /// conditions that unhide and unlock it.
    /// </summary>
    public sealed class PurchasableData : BaseData
    {
        [SerializeField] private List<PurchasableDataCurrencyCost> purchasableCost = new List<PurchasableDataCurrencyCost>();
        /// <summary>
        /// Only one of the two is set: the item or the player record sold.
        /// </summary>
        [SerializeField] private LootData purchasableItem;
        [SerializeField] private PurchasablePlayerRecord purchasablePlayerRecord;
        [SerializeField] private List<PlayerRecordCondition> unhideConditions = new List<PlayerRecordCondition>();
        [SerializeField] private List<PlayerRecordCondition> unlockConditions = new List<PlayerRecordCondition>();

        public string DebugName => $"{nameof(PurchasableData)}-{name} ({Guid})";
        public IReadOnlyList<PurchasableDataCurrencyCost> PurchasableCost => purchasableCost;
        public IReadOnlyList<PlayerRecordCondition> UnhideConditions => unhideConditions;
        public IReadOnlyList<PlayerRecordCondition> UnlockConditions => unlockConditions;

        public bool TryGetPurchasableItem(out LootData item)
        {
            item = purchasableItem;
            return item != null;
        }

        public bool TryGetPurchasablePlayerRecord(out PurchasablePlayerRecord playerRecord)
        {
            playerRecord = purchasablePlayerRecord;
            return playerRecord != null;
        }
    }
}
