/*
 * Holds one player's place in a login queue: a position, a pending-placement flag and two
 * timestamps stored as strings. Each getter turns a null or empty timestamp into DateTime.MinValue
 * and parses any other text with DateTime.Parse, which throws on bad input.
 */
using System;
namespace LansaLix.Ares.Networking {
    [Serializable]
    public sealed class LoginQueueEntry {
        public string playerId = "";
        public string dateTimeEntered = "";
        public string dateTimeLastSeen = "";
        public bool pendingPlacement;
        public int currentPosition;

        public DateTime GetDateTimeEntered() {
            if (string.IsNullOrEmpty(dateTimeEntered)) {
                return DateTime.MinValue;
            }
            return DateTime.Parse(dateTimeEntered);
        }

        public DateTime GetDateTimeLastSeen() {
            if (string.IsNullOrEmpty(dateTimeLastSeen)) {
                return DateTime.MinValue;
            }
            return DateTime.Parse(dateTimeLastSeen);
        }
    }
}
