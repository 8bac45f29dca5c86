/*
 * Configures a merchant with a display-name key that may be blank, the items it offers, a
 * sell-only flag and the interactable it is attached to.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using LansaLix.UI;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    public sealed class MerchantData : BaseData, INameable
    {
        [SerializeField] string merchantDisplayName = string.Empty; // can be left blank
        [SerializeField] List<PurchasableData> merchantInventory = new List<PurchasableData>();
        [SerializeField] bool sellOnly = false;
        [SerializeField, AssertNotNull] InteractableData interactableEndpoint;

        public string NameKey        => merchantDisplayName;
        /// <summary>
        /// Joins the type name, asset name, NameKey and Guid. For example, with a blank NameKey it
        /// reads "MerchantData-&lt;asset name&gt; ( &lt;guid&gt;)".
        /// </summary>
        public string DebugName      => $"{nameof(MerchantData)}-{name} ({NameKey} {Guid})";
        public bool   SellOnly       => sellOnly;
        public IReadOnlyList<PurchasableData> MerchantInventory => merchantInventory;
        public InteractableData InteractableEndpoint => interactableEndpoint;
    }
}
