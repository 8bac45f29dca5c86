/*
 * Session payloads: GameSessionData carries a session id, its GameParameter array, a player count
 * and an endpoint. GameSessionsWrapper lists these, and GameSessionDataWrapper holds JSON strings.
 */
using System;

namespace LansaLix.Ares.Networking;

public class GameSessionDataWrapper
{
	public string dailyChallengeJson = "";

	public string partyInformationJson = "";
}
[Serializable]
public class GameSessionData
{
	public string gameSessionId = "";

	public GameParameter[] gameParameters = new GameParameter[0];

	public int playerCount;

	public string ipAddress = "";

	public int port;
}
public class GameSessionsWrapper
{
	public GameSessionData[] gameSessions = new GameSessionData[0];
}
