/*
 * Configures a merchant: its name key, whether it only sells, its stock of PurchasableData and the
 * interactable it is reached through.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class MerchantData : BaseData, INameable
    {
        // ----------- INameable -------------------------------------------------
        [SerializeField]
        private string merchantDisplayName = string.Empty;
        public string NameKey => merchantDisplayName;

        /// <summary>
        /// Combines the Unity object name, the name key and Guid; for an asset named Smith with key
        /// k and Guid g this gives "MerchantData-Smith (k g)".
        /// </summary>
        public string DebugName => $"MerchantData-{base.name} ({NameKey} {Guid})";
        // ----------- End INameable ---------------------------------------------

        [SerializeField]
        private bool sellOnly;
        public bool SellOnly => sellOnly;
        [SerializeField]
        private List<PurchasableData> merchantInventory = new List<PurchasableData>();
        public IReadOnlyList<PurchasableData> MerchantInventory => merchantInventory;
        [SerializeField, AssertNotNull]
        private InteractableData interactableEndpoint;
        public InteractableData InteractableEndpoint => interactableEndpoint;
    }
}
