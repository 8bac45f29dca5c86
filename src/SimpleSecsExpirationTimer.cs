/*
 * Expiry timer in whole Unix seconds. stopTimeSecs uses long.MaxValue to mean cleared and
 * long.MinValue to mean forced expiry. Both queries pass their result through the replay helper
 * along with a previous-value field, so recorded runs can reproduce timer outcomes.
 */
using System;
using LansaLix.ReplaySystem;

namespace LansaLix {
    ///////////////////////////////////////////////////
    public sealed class SimpleSecsExpirationTimer {
        public SimpleSecsExpirationTimer(bool setUtc, ReplayEntryType setReplayEntryTypeIsExpired, ReplayEntryType setReplayEntryTypeStopTime) {
            utc = setUtc;
            replayEntryTypeIsExpired = setReplayEntryTypeIsExpired;
            replayEntryTypeStopTime = setReplayEntryTypeStopTime;
        }

        public void Clear() {
            stopTimeSecs = long.MaxValue;
        }

        public void Restart(int durationSecs) {
            // Both branches give the same Unix seconds, because ToUnixTimeSeconds counts from the
            // UTC instant.
            stopTimeSecs = !utc ? DateTimeOffset.Now.AddSeconds(durationSecs).ToUnixTimeSeconds() : DateTimeOffset.UtcNow.AddSeconds(durationSecs).ToUnixTimeSeconds();
        }

        public void SetExpired() {
            stopTimeSecs = long.MinValue;
        }

        /// <summary>
        /// True after Restart and after SetExpired, because MinValue is below MaxValue; false only
        /// while cleared.
        /// </summary>
        public bool IsRunning() {
            return stopTimeSecs < long.MaxValue;
        }

        public bool IsExpired() {
            long nowTimeSecs = utc ? DateTimeOffset.UtcNow.ToUnixTimeSeconds() : DateTimeOffset.Now.ToUnixTimeSeconds();
            // The comparison is strict, so a timer restarted with 5 s at t = 100 reports expired
            // only from t = 106. A cleared timer never expires.
            bool expired = stopTimeSecs < nowTimeSecs;
            ReplayHelper.Replay.RecPlaySimpleSecsExpirationTimerExpired(replayEntryTypeIsExpired, ref expired, ref expiredPrev);

            return expired;
        }

        public long GetStopTimeInSecs() {
            var stopTimeSecs = this.stopTimeSecs;
            ReplayHelper.Replay.RecPlaySimpleSecsExpirationTimerStopTime(replayEntryTypeStopTime, ref stopTimeSecs, ref stopTimeSecsPrev);
            return stopTimeSecs;
        }

        private bool utc;
        private long stopTimeSecs = long.MaxValue;
        private ReplayEntryType replayEntryTypeIsExpired;
        private ReplayEntryType replayEntryTypeStopTime;
        private bool expiredPrev;
        private long stopTimeSecsPrev;
    }
}
