using System;
using System.Collections.Generic;

namespace LansaLix.Ares.Networking
{
	/// <summary>
	/// The backend's answer to a game placement: the game session to join and where it runs, or a
	/// failed placement (port -1, no player session). desktopPlayerSessions maps each reserved
	/// player id to its player session id.
	/// </summary>
	[Serializable]
	public sealed class GamePlacementWrapper
	{
		public string placementId = "";
		public string gameSessionId = "";
		public string playerSessionId = "";
		public string ip = "";
		public int port = -1;
		public Dictionary<string, string> desktopPlayerSessions = new Dictionary<string, string>();
		public bool useLoginQueue;
		public bool isMissingWebSocketConnection;
		public bool partyHubPending;

		public GamePlacementWrapper()
		{
		}
	}
}
