using System;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking
{
	/// <summary>
	/// The id and salted hash of the player's latest run save, as the backend keeps them.
	/// </summary>
	[Serializable]
	public sealed class SaveGame
	{
		[JsonProperty("svi")] public int saveGameId;
		[JsonProperty("svh")] public int saveGameSaltedHash;

		public SaveGame()
		{
		}
	}

	[Serializable]
	public sealed class SaveGameWrapper
	{
		[JsonProperty("svg")] public SaveGame saveGame = new SaveGame();

		public SaveGameWrapper()
		{
		}
	}
}
