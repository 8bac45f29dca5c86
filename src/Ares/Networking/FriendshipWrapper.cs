/*
 * Save blob recording friendship progress with NPCs. FriendshipWrapper implements
 * IPlayerSaveJsonBlob with a version and an array of FriendshipState entries, each pairing an NPC
 * guid with points and a level. The JsonProperty attributes map fields to short keys such as
 * "frp", so renaming a field keeps the stored format but changing a key does not.
 */
using System;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking;

[Serializable]
public sealed class FriendshipState
{
	[JsonProperty("npc")]
	public string npcGuid = string.Empty;

	[JsonProperty("frp")]
	public int friendshipPoints;

	[JsonProperty("frl")]
	public int friendshipLevel;

	public FriendshipState()
	{
	}

	public FriendshipState(string setNpcGuid, int setFriendshipPoints, int setFriendshipLevel)
	{
		npcGuid = setNpcGuid;
		friendshipPoints = setFriendshipPoints;
		friendshipLevel = setFriendshipLevel;
	}
}
public class FriendshipWrapper : IPlayerSaveJsonBlob
{
	[JsonProperty("ver")]
	public int version;

	[JsonProperty("frs")]
	public FriendshipState[] friendshipStates = new FriendshipState[0];

	public int Version
	{
		get
		{
			return version;
		}
		set
		{
			version = value;
		}
	}

	public int? OriginalVersion { get; set; }

	public FriendshipWrapper()
	{
	}

	public FriendshipWrapper(int setVersion, FriendshipState[] setFriendshipStates)
	{
		version = setVersion;
		friendshipStates = setFriendshipStates;
	}
}
