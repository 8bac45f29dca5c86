/*
 * Records a stretch a player spent offline: player id, description, the went-offline and
 * back-online times, and progress entries, all under short JSON keys. The full constructor stamps
 * CurrentVersion and turns both offsets into round-trip UTC strings. The two getters parse those
 * strings back and give DateTimeOffset.MinValue for text that does not parse.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking {
    public sealed class OfflineCheatingReportWrapper {
        [JsonProperty("ver")] public int version;
        /// <summary>
        /// A const is not serialized, so only the "ver" field carries the version into the JSON.
        /// </summary>
        public const int CurrentVersion = 0;

        [JsonProperty("plr")] public string playerId = string.Empty;
        [JsonProperty("dsc")] public string description = string.Empty;
        [JsonProperty("off")] public string timeStampWentOfflineUtc = string.Empty;
        [JsonProperty("onl")] public string timeStampBackOnlineUtc = string.Empty;

        /// <summary>
        /// Both collections start non-empty-safe (an empty list and a new object), but the full
        /// constructor stores its arguments as passed, null included.
        /// </summary>
        [JsonProperty("ent")] public List<OfflineProgressReportEntry> entries = new List<OfflineProgressReportEntry>();

        [JsonProperty("add")] public OfflineProgressReportAdditionalEntries additionalEntries = new OfflineProgressReportAdditionalEntries();

        public OfflineCheatingReportWrapper() { }

        /// <summary>
        /// Times are stored as ISO 8601 strings built from the UTC value of each offset, so they
        /// carry a UTC marker.
        /// </summary>
        public OfflineCheatingReportWrapper(string setPlayerId, string setDescription, DateTimeOffset setTimeStampWentOfflineUtc, DateTimeOffset setTimeStampBackOnlineUtc, List<OfflineProgressReportEntry> setEntries, OfflineProgressReportAdditionalEntries setAdditionalEntries) {
            version = CurrentVersion;
            playerId = setPlayerId;
            description = setDescription;
            // Converting to UtcDateTime first means that, for example, 10:00 at +02:00 is stored
            // as 08:00 with a trailing Z.
            timeStampWentOfflineUtc = setTimeStampWentOfflineUtc.UtcDateTime.ToString("o"); // NOTE : "o" is ISO 8601 date time
            timeStampBackOnlineUtc = setTimeStampBackOnlineUtc.UtcDateTime.ToString("o"); // NOTE : "o" is ISO 8601 date time
            entries = setEntries;
            additionalEntries = setAdditionalEntries;
        }

        public DateTimeOffset GetTimeStampWentOfflineUtc() {
            // RoundtripKind keeps a trailing Z as DateTimeKind.Utc instead of shifting the value
            // to local time. Null, empty or unreadable text makes TryParse fail.
            if (!DateTime.TryParse(timeStampWentOfflineUtc, null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime dt)) {
                return DateTimeOffset.MinValue;
            }

            // This uses the implicit DateTime-to-DateTimeOffset conversion. A Utc-kind value gets
            // a zero offset, while text with no zone marker parses as Unspecified and is given the
            // local offset.
            return dt;
        }

        public DateTimeOffset GetTimeStampBackOnlineUtc() {
            if (!DateTime.TryParse(timeStampBackOnlineUtc, null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime dt)) {
                return DateTimeOffset.MinValue;
            }

            return dt;
        }
    }
}
