/*
 * Player-save blob holding a character's display name under "dis", versioned through the "ver"
 * field. The IReadonly view lets other code read the name without a setter.
 */
using System;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking
{
	[Serializable]
	public class CharacterIdentityWrapper : IPlayerSaveJsonBlob, CharacterIdentityWrapper.IReadonly
	{
		public interface IReadonly
		{
			string DisplayName     { get; }
		}

		// IPlayerSaveJsonBlob interface
		[JsonProperty("ver")] public   int version;
		public int Version
		{
			get => version;
			set => version = value;
		}

		public int? OriginalVersion { get; set; }
		
		// IReadonly interface
		public string DisplayName     => displayName;

		[JsonProperty("dis")] public string displayName = "";

		public CharacterIdentityWrapper()
		{
		}

		/// <summary>
		/// A null setDisplayName is stored as-is, replacing the empty default.
		/// </summary>
		public CharacterIdentityWrapper(int setVersion, string setDisplayName)
		{
			version = setVersion;
			displayName = setDisplayName;
		}
	}
}
