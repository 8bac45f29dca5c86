/*
 * Player-save JSON blob holding a version number and the current level's duration in seconds,
 * written by Newtonsoft under the short keys "ver" and "cld".
 */
using Newtonsoft.Json;
using System;

namespace LansaLix.Ares.Networking
{
    [Serializable]
    public class AnalyticsReferenceWrapper : IPlayerSaveJsonBlob
    {
        [JsonProperty("ver")]
        public int version;

        [JsonProperty("cld")]
        public long currentLevelDurationSeconds; // in seconds

        public AnalyticsReferenceWrapper() { }

        public AnalyticsReferenceWrapper(int setVersion, long setCurrentLevelDurationSeconds)
        {
            version = setVersion;
            currentLevelDurationSeconds = setCurrentLevelDurationSeconds;
        }

        /// <summary>
        /// Version reads and writes the version field, so the property and the field always hold
        /// the same value.
        /// </summary>
        public int Version { get => version; set => version = value; }
        public int? OriginalVersion { get; set; }
    }
}
