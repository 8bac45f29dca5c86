/*
 * Serializable record of one player's activity: player, server instance, character, party and
 * session identifiers plus a timestamp, defaulting to empty strings and DateTime.MinValue.
 */
using System;

namespace LansaLix.Ares.Networking
{
    [Serializable]
    public sealed class Activity
    {
        public string playerId = "";
        public string playerDisplayName = "";
        public string serverInstanceId = "";
        public string characterId = "";
        public string characterDisplayName = "";
        public string partyId = "";
        public string playerSessionId = "";
        public DateTime timestamp = DateTime.MinValue;
    }
}
