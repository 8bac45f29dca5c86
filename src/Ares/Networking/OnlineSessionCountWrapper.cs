/*
 * Pairs a player id with that player's count of online sessions.
 */
using System;

namespace LansaLix.Ares.Networking {
    [Serializable]
    public class OnlineSessionCountWrapper {
        public string playerId = "";
        public int sessionCount;
    }
}
