/*
 * Keeps one PlayerSaveEntry per player id. AddEntry calls UpdateTimeToSave before storing and logs
 * an error rather than replacing an existing id. RemoveEntry ignores unknown ids, and GetEntries
 * exposes the live dictionary read-only.
 */
using System.Collections.Generic;

namespace LansaLix.Ares.Networking
{
	public sealed class PlayerSaveEntries
	{
		private readonly Dictionary<string, PlayerSaveEntry> playerSaveEntryDict = new Dictionary<string, PlayerSaveEntry>();

		public IReadOnlyDictionary<string, PlayerSaveEntry> GetEntries()
		{
			return playerSaveEntryDict;
		}

		public void AddEntry(string playerId, string characterId, PlayerSaveHashes saveHashes)
		{
			if (playerSaveEntryDict.ContainsKey(playerId))
			{
				Log.Error(LogGroups.Networking, "Already an entry for this player " + playerId);
				return;
			}
			
			var entry = new PlayerSaveEntry(playerId, characterId, saveHashes);
			entry.UpdateTimeToSave();
			playerSaveEntryDict.Add(playerId, entry);
		}

		public void RemoveEntry(string playerId)
		{
			playerSaveEntryDict.Remove(playerId);
		}
	}
}
