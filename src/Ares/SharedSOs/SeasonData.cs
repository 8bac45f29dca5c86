/*
 * Season asset that ties a localized name and UTC start and end times to slice assets, player
 * record variables, reward lists and a premium pass. Most properties expose these fields directly,
 * while the three addressable icons are turned into their RuntimeKey strings. PremiumPassId is
 * read from the premium pass asset's Guid, not from a stored field.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using System;
using System.Collections.Generic;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Contains metadata for a particular Season
    /// </summary>
    public sealed class SeasonData : BaseData, INameable
    {
        [Localize(true)]
        [SerializeField]
        [Space]
        private string seasonName = string.Empty;

        [SerializeField]
        private DateTimeUtcWrapper startDateTimeUtc;

        [SerializeField]
        private DateTimeUtcWrapper endDateTimeUtc;

        /// <summary>
        /// The default slice is held apart from seasonSlices; nothing here requires it to also
        /// appear in that list.
        /// </summary>
        [SerializeField]
        [AssertNotNull]
        private SeasonSliceData defaultSeasonSlice = null;

        [Space]
        [SerializeField]
        [AssertNotNull]
        private PlayerRecordVariableData seasonActivePlayerRecord = null;

        [SerializeField]
        private List<SeasonSliceData> seasonSlices = new List<SeasonSliceData>();

        [Space]
        [SerializeField]
        [AssertNotNull]
        private SeasonRewardListData seasonRewardListData = null;

        [SerializeField]
        [AssertNotNull]
        private SeasonPremiumPassData seasonPremiumPassData = null;

        [AssertNotNull]
        [Space]
        [SerializeField]
        private SeasonAchievementRewardListData seasonAchievementRewardListData = null;

        /// <summary>
        /// The header gives the expected sizes: 128 px for the selection icon and 166 px for the
        /// screen icon.
        /// </summary>
        [Header("Season Icons - First is 128px, second is 166px")]
        [SerializeField]
        private AssetReferenceSprite assetAddressSeasonPassSelectionIcon = null;

        [SerializeField]
        private AssetReferenceSprite assetAddressSeasonScreenIcon = null;

        [SerializeField]
        private AssetReferenceSprite assetAddressSeasonBanner = null;

        public string NameKey => seasonName;

        public string SeasonName => seasonName;

        public DateTimeUtcWrapper StartDateTimeUtc => startDateTimeUtc;

        public DateTimeUtcWrapper EndDateTimeUtc => endDateTimeUtc;

        public PlayerRecordVariableData SeasonActivePlayerRecord => seasonActivePlayerRecord;

        /// <summary>
        /// Returns the live list, so changes made by callers alter the asset's data.
        /// </summary>
        public List<SeasonSliceData> SeasonSlices => seasonSlices;

        public SeasonSliceData DefaultSeasonSlice => defaultSeasonSlice;

        public SeasonRewardListData SeasonRewardListData => seasonRewardListData;

        public SeasonAchievementRewardListData SeasonAchievementRewardListData => seasonAchievementRewardListData;

        /// <summary>
        /// Reads seasonPremiumPassData directly, so the pass must be assigned, as its AssertNotNull
        /// marks, before this property is used.
        /// </summary>
        public string PremiumPassId => seasonPremiumPassData.Guid;

        /// <summary>
        /// Each icon address is the reference's RuntimeKey as a string, or empty when unassigned or
        /// not a string.
        /// </summary>
        public string AssetAddressSeasonPassSelectionIcon => assetAddressSeasonPassSelectionIcon?.RuntimeKey as string ?? String.Empty;

        public string AssetAddressSeasonScreenIcon => assetAddressSeasonScreenIcon?.RuntimeKey as string ?? String.Empty;

        public string AssetAddressSeasonBanner => assetAddressSeasonBanner?.RuntimeKey as string ?? String.Empty;
    }
}
