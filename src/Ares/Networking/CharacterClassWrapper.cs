/*
 * Player-save blob naming a character's class by id, plus a second class id stored under "dcid"
 * for daily-challenge restoration. The IReadonly view exposes only the id.
 */
using System;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking
{
	[Serializable]
	public sealed class CharacterClassWrapper : IPlayerSaveJsonBlob, CharacterClassWrapper.IReadonly
	{

		public interface IReadonly
		{
			string Id { get; }
		}

		// IPlayerSaveJsonBlob interface
		[JsonProperty("ver")] public int version;
		public int Version
		{
			get => version;
			set => version = value;
		}

		public int? OriginalVersion { get; set; }
		
		// IReadonly interface
		public string Id => id;

		[JsonProperty("id")] public string id = "";
		[JsonProperty("dcid")] public string characterClassIdForDailyChallengeRestoration = string.Empty;
		
		public CharacterClassWrapper()
		{
		}

		/// <summary>
		/// Sets the version and both ids exactly as given; null arguments are stored as null,
		/// replacing the empty defaults.
		/// </summary>
		public CharacterClassWrapper(int setVersion, string setId, string setIdForDailyChallengeRestoration)
		{
			version = setVersion;
			id = setId;
			characterClassIdForDailyChallengeRestoration = setIdForDailyChallengeRestoration;
		}
	}
}
