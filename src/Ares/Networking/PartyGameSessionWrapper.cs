/*
 * Lists the game sessions tied to parties, each with its ids, a stage progression id, and current
 * and maximum player counts. The list starts empty.
 */
using System;

namespace LansaLix.Ares.Networking {
    [Serializable]
    public class PartyGameSessionData {
        public string partyId = "";
        public string gameSessionId = "";
        public string stageProgressionDataId = "";

        public int currentPlayerCount;
        public int maxPlayerCount;
    }

    public class PartyGameSessionWrapper {
        public PartyGameSessionData[] partyGameSessions = new PartyGameSessionData[0];

    }
}
