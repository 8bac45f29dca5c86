/*
 * Serialized data for a helper entry: localized title and description keys, an optional small
 * sprite used as its icon, a player record variable and two flags. The numerator and denominator
 * stat fields are marked to display only when useCounterBacking is true, but their properties
 * return them whatever the flag holds.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares.SharedSOs
{
    [LocTable("SoHelperDataStringTable")]
    public sealed class HelperData : BaseData, INameable, IDescribeable, IAssetAddressIcon
    {
        public string NameKey => this.titleKey;
        public string DescriptionKey => this.descriptionKey;

        [Description]
        [LocalizeAttribute(false)]
        [SerializeField]
        private string titleKey = string.Empty;

        [Description]
        [SerializeField]
        [LocalizeAttribute(false)]
        private string descriptionKey = string.Empty;

        /// <summary>
        /// Data saved under the name assetAddressArt keeps loading into this field.
        /// </summary>
        [FormerlySerializedAs("assetAddressArt")]
        [SerializeField] private AssetReferenceSprite assetAddressSmall;
        /// <summary>
        /// Uses the sprite reference's runtime key only when it is a string; a missing reference or
        /// a non-string key gives an empty string.
        /// </summary>
        public string AssetAddressIcon => this.assetAddressSmall?.RuntimeKey as string ?? string.Empty;

        [SerializeField]
        private PlayerRecordVariableData playerRecord;

        public PlayerRecordVariableData PlayerRecord => this.playerRecord;

        [SerializeField]
        private bool useCounterBacking = false;
        public bool UseCounterBacking => this.useCounterBacking;

        [DisplayIfTrue("useCounterBacking")]
        [SerializeField] private StatData numeratorStatData;
        public StatData NumeratorStatData => this.numeratorStatData;

        [SerializeField]
        [DisplayIfTrue("useCounterBacking")] private StatData denominatorStatData;
        public StatData DenominatorStatData => this.denominatorStatData;

        [SerializeField]
        private bool isStatHelper = false;
        public bool IsStatHelper => this.isStatHelper;
    }
}
