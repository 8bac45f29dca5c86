/*
 * Defines a stat through localization keys for its name, replacement string and description, an
 * accent colour, a primary-stat flag and two addressable icon sizes. Core-stat membership is not
 * stored here; it is decided by passing the inherited Guid to StatDataGuids.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;

namespace LansaLix.Ares
{
    [PublicAPI]
    [LocTable("SoStatDataStringTable")]
    public sealed class StatData : BaseData, INameable, IDescribeable
    {
        public string NameKey => this.statName;

        [SerializeField, Localize(isLocKeyAllowed: false)]
        string statName = string.Empty;

        /// <summary>
        /// Defaults to Color.clear, which is fully transparent, until it is set in the inspector.
        /// </summary>
        [SerializeField]
        Color accentColor = Color.clear;

        [SerializeField, Localize(isLocKeyAllowed: false)]
        string replacementString = string.Empty;
        public string ReplacementStringKey => this.replacementString;

        [SerializeField, Localize(isLocKeyAllowed: false), Description]
        string description = string.Empty;
        public string DescriptionKey => this.description;

        [SerializeField, Header("Primary stats require the following fields to be set")]
        bool isPrimaryStat;

        [SerializeField]
        AssetReferenceSprite assetAddressIcon24;
        [SerializeField]
        AssetReferenceSprite assetAddressIcon32;

        /// <summary>
        /// Each icon property gives the string runtime key of its sprite reference, or an empty
        /// string when the reference is null or its key is not a string.
        /// </summary>
        public string AssetAddressIcon24 => this.assetAddressIcon24?.RuntimeKey as string ?? string.Empty;
        public string AssetAddressIcon32 => this.assetAddressIcon32?.RuntimeKey as string ?? string.Empty;

        public Color Color => this.accentColor;

        public bool IsCoreStat()
        {
            return StatDataGuids.IsCoreStat(Guid);
        }

        public bool IsPrimaryStat()
        {
            return this.isPrimaryStat;
        }
    }
}
