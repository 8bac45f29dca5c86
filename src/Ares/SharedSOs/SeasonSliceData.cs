/*
 * Slice of a season holding two relative start times, one plain and one with Dev in its name, and
 * two player record variables that must be assigned: one for the slice being active and one for
 * its activation this season. Each is exposed as a read-only property over its serialized field.
 */
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Contains metadata for a particular slice of a Season
    /// </summary>
    public sealed class SeasonSliceData : BaseData
    {
        [SerializeField]
        private DateTimeUtcWrapper relativeStartDateTimeUtc;

        [SerializeField]
        private DateTimeUtcWrapper relativeStartDateTimeDevUtc;

        [AssertNotNull]
        [SerializeField]
        private PlayerRecordVariableData sliceActivePlayerRecord = null;

        [AssertNotNull]
        [SerializeField]
        private PlayerRecordVariableData sliceActivatedThisSeasonPlayerRecord = null;

        public DateTimeUtcWrapper RelativeStartDateTimeUtc => relativeStartDateTimeUtc;

        public DateTimeUtcWrapper RelativeStartDateTimeDevUtc => relativeStartDateTimeDevUtc;

        public PlayerRecordVariableData SliceActivePlayerRecord => sliceActivePlayerRecord;

        public PlayerRecordVariableData SliceActivatedThisSeasonPlayerRecord => sliceActivatedThisSeasonPlayerRecord;
    }
}
