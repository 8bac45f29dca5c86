/*
 * Serves mock player data, the character sheet and progress entries for one local player from the
 * offline save file rather than over HTTP. Every access goes through TryValidatePlayerSave, which
 * rejects other player ids and loads the completed save, falling back to the backup, at most once
 * until DeletePlayer resets that state. Each change writes the whole save file; a failed write
 * arms a timer, and RetryWritingPlayerSaveFile, when called repeatedly, retries up to five times
 * half a second apart before raising a file IO failure event. SetPlayerId must come first, as
 * every check compares against that id.
 */
using System;
using System.Collections.Generic;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares.Networking {
	/// <summary>
	/// This class is used to manage the currently local client's offline mock http data
	/// For offline runs, it is expected that player saves are locally stored
	/// For online runs, mock http data is persistant
	/// </summary>
	public sealed class MockDataControllerClientOffline : MockDataControllerClient {
        OfflineModeSystem.State.IReadonly offlineRo;
        EventSystemState events;

        /// <summary>
        /// Empty until SetPlayerId; while empty, requests with a non-empty id fail validation.
        /// </summary>
        string playerId = string.Empty;
		/// <summary>
		/// Null until loaded or created; DeletePlayer sets it back to null.
		/// </summary>
		PlayerSaveFile playerSaveFile = null;
		/// <summary>
		/// Blocks further load attempts after one fails; only DeletePlayer clears it.
		/// </summary>
		bool hasFailedToLoadFile = false;
		ExpirationTimer writeRetryTimer = new ExpirationTimer(true);
		/// <summary>
		/// Retry budget for failed writes, reset to NumWriteRetries by the first failure and spent
		/// one per retry.
		/// </summary>
		int numWriteRetriesRemaining = 0;
		const int NumWriteRetries = 5;
		const float TimeBetweenWriteRetriesSecs = 0.5f;

		public MockDataControllerClientOffline(OfflineModeSystem.State.IReadonly setOfflineRo, EventSystemState setEvents, AssetLibrary setAssetLibrary, MessagingSystem.State setMessaging, string setRootSaveDirOverride = "") : base(setAssetLibrary, setMessaging, setRootSaveDirOverride) {
            offlineRo = setOfflineRo;
            events = setEvents;
		}

		/// <summary>
		/// Set-once: the first non-empty id sticks and later calls are ignored.
		/// </summary>
		public void SetPlayerId(string setPlayerId) {
			if (string.IsNullOrEmpty(playerId) && !string.IsNullOrEmpty(setPlayerId)) {
				playerId = setPlayerId;
			}
		}

		/// <summary>
		/// Records a connect or disconnect entry with the run seed, timestamp, level and xp, then
		/// writes the file; does nothing when the save cannot be validated.
		/// </summary>
		public void AddProgressReportEntry(EventOnRunConnected eventOnRunConnected) {
			if (!TryValidatePlayerSave(playerId)) {
				return;
			}

			if (playerSaveFile == null) {
				return;
			}

			var offlineProgressReportEntry = new OfflineProgressReportEntry(
				eventOnRunConnected.IsOnConnected
					? OfflineProgressReportEntry.Type.RunConnect
					: OfflineProgressReportEntry.Type.RunDisconnect,
				eventOnRunConnected.RunSeed,
				eventOnRunConnected.TimeStampUtc,
				eventOnRunConnected.Level,
				eventOnRunConnected.Xp);
			playerSaveFile.OfflineProgressReport.AddEntry(offlineProgressReportEntry);
			WritePlayerSaveFile();
		}

		protected override bool TryGetPlayerDataFromMockFile(string playerId, out PlayerDataWrapper playerData) {
			if (TryValidatePlayerSave(playerId)) {
				playerData = playerSaveFile.PlayerData;
				return true;
			}
			playerData = null;
			return false;
		}
		
		/// <summary>
		/// Without a valid save for the local player, the data is not stored.
		/// </summary>
		protected override void SavePlayerDataMockFile(string playerId, PlayerDataWrapper playerData) {
			if (TryValidatePlayerSave(playerId)) {
				playerSaveFile.SetPlayerData(playerData);
				WritePlayerSaveFile();
			}
		}

		/// <summary>
		/// Compares ids case-insensitively. Only when the completed save file is deleted does it
		/// clear the in-memory save and the failed-load flag, so the next access tries to load
		/// again.
		/// </summary>
		protected override bool DeletePlayer(string playerId) {
			if (!this.playerId.Equals(playerId, StringComparison.InvariantCultureIgnoreCase)) {
				Log.Error(LogGroups.Engine, "MockDataControllerClientOffline accessing non-local player [DDI] expected: " + this.playerId + ", request: " + playerId);
				return false;
			}
			bool didDeleteSaveCompletedFile = OfflineModeSystemHelper.DeletePlayerSaveCompletedFile(offlineRo);
			if (!didDeleteSaveCompletedFile) {
				return false;
			}

			playerSaveFile = null;
			hasFailedToLoadFile = false;
			return true;
		}

		/// <summary>
		/// Yields at most one sheet, the single sheet held by the save.
		/// </summary>
		protected override IEnumerable<CharacterSheetWrapper> GetAllCharacterSheetsForPlayer(string playerId) {
			if (TryValidatePlayerSave(playerId)) {
				yield return playerSaveFile.CharacterSheet;
			}
		}

		/// <summary>
		/// characterId is only asserted against the stored sheet, never used to choose one.
		/// </summary>
		protected override bool TryGetCharacterSheetFromMockFile(string playerId, string characterId, out CharacterSheetWrapper characterSheet) {
			if (TryValidatePlayerSave(playerId)) {
				characterSheet = playerSaveFile.CharacterSheet;
				Log.Assert(LogGroups.Networking, characterId.Equals(characterSheet.characterId, StringComparison.InvariantCultureIgnoreCase));
				return true;
			}
			characterSheet = null;
			return false;
		}

		/// <summary>
		/// With createIfDoesntExist and no save in memory, a new save with empty player data and
		/// progress report is built around the sheet. This happens before any load is attempted, so
		/// a file on disk is not read on this path.
		/// </summary>
		protected override void SaveMockCharacterSheet(string playerId, string characterId, CharacterSheetWrapper characterSheet, bool createIfDoesntExist) {
			Log.Assert(LogGroups.Networking, playerId.Equals(characterSheet.playerId, StringComparison.InvariantCultureIgnoreCase));
			Log.Assert(LogGroups.Networking, characterId.Equals(characterSheet.characterId, StringComparison.InvariantCultureIgnoreCase));

			if (createIfDoesntExist && playerSaveFile == null) {
				playerSaveFile = new PlayerSaveFile(
					new PlayerSaveFileHeader(playerId, characterId, OfflineType.OfflineMode, 0, default(DateTimeOffset), 0),
					new PlayerDataWrapper(),
					characterSheet,
					new OfflineProgressReport()
					);
			}

			if (TryValidatePlayerSave(playerId)) {
				playerSaveFile.SetCharacterSheet(characterSheet);
				WritePlayerSaveFile();
			}
		}



		/// <summary>
		/// True only for the local player id, compared case-insensitively, with a save in memory.
		/// The first miss calls LoadPlayerSaveFile; if that yields nothing, hasFailedToLoadFile
		/// stops further loads, and the error is logged only when the completed file exists.
		/// </summary>
		private bool TryValidatePlayerSave(string playerId) {
			if (!this.playerId.Equals(playerId, StringComparison.InvariantCultureIgnoreCase)) {
				Log.Error(LogGroups.Engine, "MockDataControllerClientOffline accessing non-local player [DDI] expected: " + this.playerId + ", request: " + playerId);
				return false;
			}

			if (playerSaveFile == null && !hasFailedToLoadFile) {
				LoadPlayerSaveFile();
				if (playerSaveFile == null) {
					hasFailedToLoadFile = true;
					if (ReplaySystem.IO.File.Exists(this.offlineRo.GetPlayerSaveCompletedFilePath())) { // Player does not have completed save file because they're either newly created, or deleted on win/lose
						Log.Error(LogGroups.Engine, "MockDataControllerClientOffline failed to load player save file [DDI] " + this.playerId);
					}
				}
			}

			if (playerSaveFile == null) {
				return false;
			}

			Log.Assert(LogGroups.Networking, playerId.Equals(playerSaveFile.CharacterSheet.playerId, StringComparison.InvariantCultureIgnoreCase));
			return true;
		}

		/// <summary>
		/// Tries the completed save, then the backup file; on success the header is marked
		/// OfflineMode.
		/// </summary>
		private void LoadPlayerSaveFile() {
			PlayerSaveFile playerSaveFile;
            byte[] playerSaveFileData;
            var success = OfflineModeSystemHelper.TryGetCompletedPlayerSaveFile(offlineRo, out playerSaveFile, out playerSaveFileData);
			if (!success) {
				Log.Info(LogGroups.Save, "Failed to load the .plr file so now trying to load the backup .plr file");
				success = OfflineModeSystemHelper.TryGetPlayerSaveFile(offlineRo.GetPlayerSaveBackupFilePath(),
                    out playerSaveFile, out playerSaveFileData);
				if (!success) {
					Log.Info(LogGroups.Save, "Failed to load the backup .plr file");
				}
			}

			if (success) {
				this.playerSaveFile = playerSaveFile;
				this.playerSaveFile.Header.SetOfflineType(OfflineType.OfflineMode);
			}
		}

		/// <summary>
		/// With no save in memory it reports success. The header's save count is bumped only after
		/// a successful write. A failure outside a retry resets the budget to five and starts the
		/// 0.5 s timer, even if retries were already pending; failures during retries leave
		/// scheduling to RetryWritingPlayerSaveFile.
		/// </summary>
		private bool WritePlayerSaveFile(bool retrying = false) {
			var success = true;
			
			if(playerSaveFile != null) {
				success = OfflineModeSystemHelper.WritePlayerSaveToCompletedFile(playerSaveFile, offlineRo);
				if(success) {
					playerSaveFile.Header.IncrOfflineSaveCount();
				} else if(!retrying) {
					numWriteRetriesRemaining = NumWriteRetries;
					writeRetryTimer.StartTimer(TimeBetweenWriteRetriesSecs);
				}
			}

			return success;
		}
		
		/// <summary>
		/// Does work only when retries remain and the timer has expired, so it must be polled. Each
		/// pass spends one retry: after the first failure up to five retries follow, and if the
		/// fifth fails an EventFileIoFailed is raised instead of restarting the timer.
		/// </summary>
		public void RetryWritingPlayerSaveFile() {
			if(numWriteRetriesRemaining <= 0) {
				return;
			}
			
			if(!writeRetryTimer.IsTimerExpired()) {
				return;
			}
			writeRetryTimer.StopTimer();
			
			numWriteRetriesRemaining--;
			if(WritePlayerSaveFile(true)) {
				numWriteRetriesRemaining = 0;
			} else {
				if(numWriteRetriesRemaining <= 0) {
					events.AddEvent(EventFileIoFailed.Create(EventFileIoFailed.FailureType.OfflineModifyingPlayerSave, ""));
				} else {
					writeRetryTimer.StartTimer(TimeBetweenWriteRetriesSecs);
				}
			}
		}
	}
}
