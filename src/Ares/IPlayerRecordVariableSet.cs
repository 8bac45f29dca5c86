/*
 * Two contracts for a player-record variable set: one gives id, data type, Base64 encoding and
 * compaction, while the separate generic one gets and sets values by position.
 */
namespace LansaLix.Ares
{
    public interface IPlayerRecordVariableSet : IVerifyHash
    {
        short SetId { get; }
        PlayerRecordVariableDataType DataType { get; }
        bool TimeHorizoned { get; }
        string ToBase64();
        void CompactData();
        bool HasAnyData();
        int NumElements();
    }

    public interface IPlayerRecordVariableSet<T>
    {
        void SetValue(int position, T value);
        T GetValue(int position);
    }
}
