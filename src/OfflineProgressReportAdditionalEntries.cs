/*
 * Summarises the runs that no longer fit in the report's entry list as a run count, a total
 * duration in seconds and the latest event, with short JSON names and a matching binary form.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace LansaLix
{
    [Serializable]
    public sealed class OfflineProgressReportAdditionalEntries
    {
        [JsonProperty("nrn")]
        public int numRuns;

        [JsonProperty("dur")]
        public long durationSecs;

        [JsonProperty("ent")]
        public OfflineProgressReportEntry entryLast;

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(numRuns);
            writer.Write(durationSecs);
            // A bool flag comes before the optional entry so that Deserialize knows whether to
            // read one. The layout is Int32, Int64, bool, then the entry if present.
            writer.Write(entryLast != null);
            if (entryLast != null)
            {
                entryLast.Serialize(writer);
            }
        }

        public void Deserialize(BinaryReader reader)
        {
            numRuns = reader.ReadInt32();
            durationSecs = reader.ReadInt64();
            var hasEntryLast = reader.ReadBoolean();
            entryLast = hasEntryLast ? new OfflineProgressReportEntry() : null;
            if (entryLast != null)
            {
                entryLast.Deserialize(reader);
            }
        }

        public string GetHtmlDisplay()
        {
            var sb = new StringBuilder();
            sb.Append($"Num runs: {numRuns}");
            sb.Append("<br />");
            var durationSecsDesc = CoreUtilShared.GetDurationSecsDesc(durationSecs);
            sb.Append($"Duration: " + durationSecsDesc);
            sb.Append("<br />");
            if (entryLast != null)
            {
                // DateTimeOffset.DateTime gives the UTC clock time with an unspecified kind, so
                // the "o" string carries no zone suffix.
                var dateTimeEnd = DateTimeOffset.FromUnixTimeSeconds(entryLast.timeStampUtcSecs).DateTime;
                var dateTimeEndStr = dateTimeEnd.ToString("o");
                sb.Append($"End date: {dateTimeEndStr}");
            }
            else
            {
                sb.Append("End date: None");
            }
            return sb.ToString();
        }
    }
}
