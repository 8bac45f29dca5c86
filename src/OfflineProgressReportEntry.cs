/*
 * Records one connect or disconnect event of a run: the kind, the run seed, a Unix time in whole
 * seconds, and a level and xp value. It can be stored as JSON or as a fixed-width binary record.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace LansaLix
{
    [Serializable]
    public sealed class OfflineProgressReportEntry
    {
        public enum Type : byte
        {
            None,
            RunConnect,
            RunDisconnect,
        }

        [JsonProperty("typ")]
        public Type entryType;

        [JsonProperty("sed")]
        public int runSeed;

        [JsonProperty("tim")]
        public long timeStampUtcSecs;

        [JsonProperty("lvl")]
        public int level;

        [JsonProperty("xp")]
        public int xp;

        public DateTimeOffset TimeStampUtc => DateTimeOffset.FromUnixTimeSeconds(timeStampUtcSecs);

        public OfflineProgressReportEntry()
        {
        }

        public OfflineProgressReportEntry(Type setEntryType, int setRunSeed, DateTimeOffset setTimeStampUtc, int setLevel, int setXp)
        {
            entryType = setEntryType;
            runSeed = setRunSeed;
            // ToUnixTimeSeconds drops any fraction of a second, so TimeStampUtc returns a
            // whole-second value.
            timeStampUtcSecs = setTimeStampUtc.ToUnixTimeSeconds();
            level = setLevel;
            xp = setXp;
        }

        public void Serialize(BinaryWriter writer)
        {
            // This writes a fixed 21-byte record: a 1-byte type, Int32 seed, Int64 time, Int32
            // level and Int32 xp. Deserialize must read the fields in this exact order.
            writer.Write((byte)entryType);
            writer.Write(runSeed);
            writer.Write(timeStampUtcSecs);
            writer.Write(level);
            writer.Write(xp);
        }

        public void Deserialize(BinaryReader reader)
        {
            entryType = (Type)reader.ReadByte();
            runSeed = reader.ReadInt32();
            timeStampUtcSecs = reader.ReadInt64();
            level = reader.ReadInt32();
            xp = reader.ReadInt32();
        }
    }
}
