using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;

namespace LansaLix.Ares
{
    public sealed class SeasonData : BaseData, INameable
    {
        public string NameKey => seasonName;
        public string SeasonName => seasonName;
        public DateTimeUtcWrapper StartDateTimeUtc => startDateTimeUtc;
        public DateTimeUtcWrapper EndDateTimeUtc => endDateTimeUtc;
        public PlayerRecordVariableData SeasonActivePlayerRecord => seasonActivePlayerRecord;
        public List<SeasonSliceData> SeasonSlices => seasonSlices;
        public SeasonSliceData DefaultSeasonSlice => defaultSeasonSlice;
        public SeasonRewardListData SeasonRewardListData => seasonRewardListData;
        public SeasonAchievementRewardListData SeasonAchievementRewardListData => seasonAchievementRewardListData;
        public string PremiumPassId => seasonPremiumPassData.Guid;
        
        public string AssetAddressSeasonPassSelectionIcon => assetAddressSeasonPassSelectionIcon?.RuntimeKey as string ?? string.Empty;
        public string AssetAddressSeasonScreenIcon => assetAddressSeasonScreenIcon?.RuntimeKey as string ?? string.Empty;
        public string AssetAddressSeasonBanner => assetAddressSeasonBanner?.RuntimeKey as string ?? string.Empty;
        
        [Space]
        [SerializeField, Localize(true)] private string seasonName = string.Empty;
#if UNITY_EDITOR
        [DateTimeDataDrawer]
#endif
        [SerializeField] private DateTimeUtcWrapper startDateTimeUtc;
#if UNITY_EDITOR
        [DateTimeDataDrawer]
#endif
        [SerializeField] private DateTimeUtcWrapper endDateTimeUtc;
        [SerializeField] private List<SeasonSliceData> seasonSlices = new List<SeasonSliceData>();
        [SerializeField, AssertNotNull] private SeasonSliceData defaultSeasonSlice;

        [Space]
        [SerializeField, AssertNotNull] private PlayerRecordVariableData seasonActivePlayerRecord = null;
        [Space]
        [SerializeField, AssertNotNull] private SeasonRewardListData seasonRewardListData;
        [SerializeField, AssertNotNull] private SeasonPremiumPassData seasonPremiumPassData;
        [Space]
        [SerializeField, AssertNotNull] private SeasonAchievementRewardListData seasonAchievementRewardListData;
        
        [Header("Season Icons - First is 128px, second is 166px")]
        [SerializeField] private AssetReferenceSprite assetAddressSeasonPassSelectionIcon;
        [SerializeField] private AssetReferenceSprite assetAddressSeasonScreenIcon;
        [SerializeField] private AssetReferenceSprite assetAddressSeasonBanner;
    }
}
