/*
 * Wraps plain inventory items, each holding only a data id under the JSON key "id", and exposes
 * them through IInventoryItemWrapper. The first-item accessors read index 0: an empty array gives
 * an empty data id, the level is always 1, and TryGetFirstItem returns false with a null item.
 */
using System;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking {
    [Serializable]
    public sealed class PlainItem {
        [JsonProperty("id")]                        public string dataId = "";

        public PlainItem() { }

        public PlainItem(string setDataId) {
            dataId = setDataId;
        }
    }

    [Serializable]
    public sealed class PlainItemWrapper : IInventoryItemWrapper {
        [JsonProperty("itm")]                       public PlainItem[] items = new PlainItem[0];

        public EntityType GetEntityType() => EntityType.PlainItem;
        public bool IsEmpty() => items.Length == 0;

        public string GetFirstDataId() => IsEmpty() ? string.Empty : items[0].dataId;
        public int GetFirstItemLevel() => 1;

        /// <summary>
        /// A null entry at index 0 also returns false, because the result tests the item rather
        /// than the array length.
        /// </summary>
        public bool TryGetFirstItem(out PlainItem outItem) {
            outItem = null;
            if (items.Length != 0) {
                outItem = items[0];
            }

            return (outItem != null);
        }
    }
}
