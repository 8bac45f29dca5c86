/*
 * Serializable snapshot of fleets. Each Fleet has ids, an alias, a utilization counter set and
 * FleetInstance entries, and each instance lists its GameSessionData and ServerActivity records;
 * FleetsWrapper holds the top-level array.
 */
using System;

namespace LansaLix.Ares.Networking;

[Serializable]
public class FleetUtilziation
{
	public int activeGameSessionCount;

	public int activeServerProcessCount;

	public int currentPlayerSessionCount;
}
[Serializable]
public class Fleet
{
	public string fleetId = "";

	public string fleetType = "";

	public string aliasName = "";

	/// <summary>
	/// This field has no initializer, so it stays null unless set, unlike the array fields, which
	/// start empty.
	/// </summary>
	public FleetUtilziation utilization;

	public FleetInstance[] instances = new FleetInstance[0];
}
[Serializable]
public class FleetInstance
{
	public string instanceId = "";

	public string instanceType = "";

	public string ipAddress = "";

	public string region = "";

	public GameSessionData[] gameSessions = new GameSessionData[0];

	public ServerActivity[] serverActivities = new ServerActivity[0];
}
[Serializable]
public class ServerActivity
{
	public int seed;

	public string worldType = "";

	public string gameSessionId = "";

	public string serverInstanceId = "";

	public string stageProgressionDataId = "";
}
public class FleetsWrapper
{
	public Fleet[] fleets = new Fleet[0];
}
