/*
 * Deserialized list of friends' activity: each entry holds the friend's ids, display name, party
 * sizes, an optional PartyWrapper, ranked difficulty and a hub flag.
 */
namespace LansaLix.Ares.Networking;

public class FriendActivityListWrapper
{
	public FriendActivityWrapper[] friendsActivities = new FriendActivityWrapper[0];
}
public class FriendActivityWrapper
{
	public string playerId = "";

	public string characterDisplayName = "";

	public string partyId = "";

	public string activeHubGameSessionId = "";

	public int rankedModeDifficultyLevel;

	public int partyMaxSize;

	public int partyCurrentSize;

	public bool isInHub;

	public PartyWrapper party;
}
