using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// An accolade kept in a player record. Managed superlatives are updated by SuperlativeHelper
    /// on each player record update of their UpdateReason that passes FilterParameters.
    /// </summary>
    [LocTable("SoSuperlativeDataStringTable")]
    public sealed class SuperlativeData : BaseData, INameable
    {
        [Localize(false)]
        [SerializeField] private string displayName = string.Empty;
        [SerializeField] private AssetReferenceSprite assetAddressIcon64;
        [SerializeField][AssertNotNull] private PlayerRecordVariableData playerRecord;
        [SerializeField] private SuperlativeType superlativeType;
        [SerializeField] private SuperlativeTimeWindowType timeWindow = SuperlativeTimeWindowType.Run;
        [Tooltip("Updated by the game on UpdateReason; otherwise the player record is written elsewhere")]
        [SerializeField] private bool isManaged = true;
        [SerializeField] private FilteredPlayerRecordUpdateReason updateReason;
        [SerializeField] private FilteredPlayerRecordUpdateFilterParameters filterParameters = new FilteredPlayerRecordUpdateFilterParameters();

        public string NameKey => displayName;
        public string DebugName => $"{nameof(SuperlativeData)}-{name} ({NameKey} {Guid})";
        public string AssetAddressIcon64 => assetAddressIcon64?.RuntimeKey as string ?? string.Empty;
        public PlayerRecordVariableData PlayerRecord => playerRecord;
        public SuperlativeType SuperlativeType => superlativeType;
        public SuperlativeTimeWindowType TimeWindow => timeWindow;
        /// <summary>
        /// An echoed value is the record's current value, so only tracked values have a window.
        /// </summary>
        public bool CanHaveTimeWindow => superlativeType != SuperlativeType.EchoPlayerRecord;
        public bool IsManaged => isManaged;
        public FilteredPlayerRecordUpdateReason UpdateReason => updateReason;
        public FilteredPlayerRecordUpdateFilterParameters FilterParameters => filterParameters;
    }
}
