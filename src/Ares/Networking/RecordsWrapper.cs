using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking
{
	/// <summary>
	/// One player record variable set, its values encoded as Base64 by the set itself.
	/// </summary>
	[Serializable]
	public sealed class RecordVariableSet
	{
		[JsonProperty("id")]  public short setId;
		[JsonProperty("typ")] public PlayerRecordVariableDataType setDataType;
		[JsonProperty("dat")] public string base64EncodedData = "";

		public RecordVariableSet()
		{
		}
	}

	/// <summary>
	/// The hub dialogue events rolled for a character, and the run count when they were saved.
	/// </summary>
	[Serializable]
	public sealed class RolledDialogueEvents
	{
		[JsonProperty("run")] public int runsCompletedWhenEventsWereSaved;
		[JsonProperty("evt")] public List<string> rolledEventGuids = new List<string>();

		public RolledDialogueEvents()
		{
		}
	}

	/// <summary>
	/// Saved blob holding the player record of a player or of a character. Only the character
	/// record carries the rolled dialogue events and the intro flag.
	/// </summary>
	[Serializable]
	public sealed class RecordsWrapper : IPlayerSaveJsonBlob, RecordsWrapper.IReadonly
	{
		public interface IReadonly
		{
			bool IntroRunCompleted { get; }
		}

		// IPlayerSaveJsonBlob interface
		[JsonProperty("ver")] public int version;
		public int Version
		{
			get => version;
			set => version = value;
		}

		public int? OriginalVersion { get; set; }

		[JsonProperty("pat")] public int patchVersion;
		[JsonProperty("vss")] public RecordVariableSet[] variableSets = new RecordVariableSet[0];
		[JsonProperty("rde")] public RolledDialogueEvents rolledDialogueEvents = new RolledDialogueEvents();
		[JsonProperty("irc")] public bool introRunCompleted;

		// IReadonly interface
		public bool IntroRunCompleted => introRunCompleted;

		public RecordsWrapper()
		{
		}

		public RecordsWrapper(int setVersion, int setPatchVersion, RecordVariableSet[] setVariableSets, RolledDialogueEvents setRolledDialogueEvents, bool setIntroRunCompleted)
		{
			version = setVersion;
			patchVersion = setPatchVersion;
			variableSets = setVariableSets;
			rolledDialogueEvents = setRolledDialogueEvents;
			introRunCompleted = setIntroRunCompleted;
		}
	}
}
