/*
 * Defines a sea breach event: localized name and description keys, icon and background addressable
 * references, its list of choices and two integer chance values. Addressable references are
 * returned as their RuntimeKey string, or empty when unset.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using System;
using System.Collections.Generic;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Describes an event known to the world engine. This is a static definition that exists in data.
    /// </summary>
    public sealed class SeaBreachEventData : BaseData, INameable, IDescribeable
    {
        public string NameKey => eventDisplayName;

        public string DescriptionKey => eventDescription;

        /// <summary>
        /// Combines the SeaBreachEventChoice type name, the asset name, NameKey and Guid; e.g. an
        /// asset "Storm" with key "EV_STORM" and Guid "g1" gives "SeaBreachEventChoice-Storm
        /// (EV_STORM g1)".
        /// </summary>
        public string DebugName => $"{nameof(SeaBreachEventChoice)}-{name} ({NameKey} {Guid})";

        public IReadOnlyList<SeaBreachEventChoice> EventChoices => eventChoices;

        /// <summary>
        /// Returns empty when the reference is unset or its RuntimeKey is not a string, because the
        /// as cast yields null and ?? then substitutes string.Empty.
        /// </summary>
        public string AssetAddressIcon => assetAddressIcon?.RuntimeKey as string ?? string.Empty;

        public string AssetAddressBackgroundPrefab => assetAddressBackgroundPrefab?.RuntimeKey as string ?? string.Empty;

        public int BaseChance => baseChance;

        public int ChanceAdjustmentOnFailure => chanceAdjustmentOnFailure;

        [SerializeField]
        [Localize(false)]
        private string eventDisplayName = string.Empty;

        [SerializeField]
        [Localize(false)]
        [Description]
        private string eventDescription = string.Empty;

        [SerializeField]
        private AssetReferenceSprite assetAddressIcon;

        [SerializeField]
        private AssetReference assetAddressBackgroundPrefab;

        [SerializeField]
        [AssertNotNull]
        private List<SeaBreachEventChoice> eventChoices = new List<SeaBreachEventChoice>();

        [SerializeField]
        private int baseChance;

        [SerializeField]
        private int chanceAdjustmentOnFailure;
    }
}
