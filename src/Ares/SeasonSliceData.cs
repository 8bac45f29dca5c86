using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares
{
    public sealed class SeasonSliceData : BaseData
    {
        public DateTimeUtcWrapper RelativeStartDateTimeUtc => relativeStartDateTimeUtc;
        public DateTimeUtcWrapper RelativeStartDateTimeDevUtc => relativeStartDateTimeDevUtc;
        public PlayerRecordVariableData SliceActivePlayerRecord => sliceActivePlayerRecord;
        public PlayerRecordVariableData SliceActivatedThisSeasonPlayerRecord => sliceActivatedThisSeasonPlayerRecord;
        
#if UNITY_EDITOR
        [DateTimeDataDrawer]
#endif
        [SerializeField] private DateTimeUtcWrapper relativeStartDateTimeUtc;
#if UNITY_EDITOR
        [DateTimeDataDrawer]
#endif
        [SerializeField] private DateTimeUtcWrapper relativeStartDateTimeDevUtc;
        [Space]
        [SerializeField, AssertNotNull] private PlayerRecordVariableData sliceActivePlayerRecord = null;
        [SerializeField, AssertNotNull] private PlayerRecordVariableData sliceActivatedThisSeasonPlayerRecord = null;
    }
}
