/*
 * An event data asset with a display name, a description, an icon, a background prefab and a list
 * of choices, plus two integer chance values. Asset references are exposed as address strings, and
 * choices are exposed through a read-only view.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares
{
    public sealed class SeaBreachEventData : BaseData, INameable, IDescribeable
    {
        public string NameKey => eventDisplayName;
        public string DescriptionKey => eventDescription;

        /// <summary>
        /// Combines the Unity object name, the name key and the Guid, for example
        /// "SeaBreachEventChoice-Storm (key 1a2b)".
        /// </summary>
        public string DebugName => $"SeaBreachEventChoice-{name} ({NameKey} {Guid})";

        public IReadOnlyList<SeaBreachEventChoice> EventChoices => eventChoices;
        /// <summary>
        /// This and the next property yield an empty string when the reference is unset or its
        /// RuntimeKey is not a string.
        /// </summary>
        public string AssetAddressIcon => assetAddressIcon?.RuntimeKey as string ?? string.Empty;
        public string AssetAddressBackgroundPrefab => assetAddressBackgroundPrefab?.RuntimeKey as string ?? string.Empty;
        /// <summary>
        /// Both chance values are returned as plain ints, with no range check in this class.
        /// </summary>
        public int BaseChance => baseChance;
        public int ChanceAdjustmentOnFailure => chanceAdjustmentOnFailure;

        [SerializeField, Localize(false)] private string eventDisplayName = string.Empty;
        [SerializeField, Description, Localize(false)] private string eventDescription = string.Empty;
        [SerializeField] private AssetReferenceSprite assetAddressIcon;
        [SerializeField, AssertNotNull] private List<SeaBreachEventChoice> eventChoices = new List<SeaBreachEventChoice>();
        [SerializeField] private AssetReference assetAddressBackgroundPrefab;
        [SerializeField] private int baseChance;
        [SerializeField] private int chanceAdjustmentOnFailure;
    }
}
