/*
 * Deletes or resets a player's backend data, and downloads a player save from the backend.
 * DeletePlayerData first checks that the player service exists, the game is in the main menu and
 * no network-mode switch is pending. It then resets the network mode and the offline mock data.
 * After that it either deletes everything on the backend, or resets the first character and
 * rebuilds the offline save through DownloadPlayerSave. Every backend call reports through a
 * callback, and a TaskCompletionSource turns that callback into something the method can await.
 * After either branch succeeds, party state and the save game are cleared.
 */
using LansaLix.Ares.Networking;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using System.Collections.Generic;
using System.Threading.Tasks;
using static LansaLix.LogGroups;

namespace LansaLix
{
    public static class NetworkSystemHelper
    {
        /// <summary>
        /// Returns false on any failed precondition or backend call and undoes nothing. The network
        /// mode and offline mock data are reset before the backend calls, so a later failure leaves
        /// them reset.
        /// </summary>
        public static async Task<bool> DeletePlayerData(
            bool clearOfflinePlayerSave,
            bool deleteAll,
            NetworkSystem.State network,
            GameFsmSystem.State.IReadonly gameFsmRo,
            PartySystem.State party,
            IPlayerAccountSystemStateReadonly playerAccount,
            MessagingSystem.State messaging,
            SaveGameSystem.State saveGame,
            OfflineModeSystem.State offline,
            AssetLibrary assetLibrary)
        {
            Log.Info(Engine, $"DeletePlayerData clearOfflinePlayerSave {clearOfflinePlayerSave}, deleteAll {deleteAll}");

            if (network.PlayerService == null)
            {
                Log.Warning(Engine, $"DeleteAllPlayerData failed: PlayerService not available");
                return false;
            }

            if (gameFsmRo.GetGameState() != GameState.MainMenu)
            {
                Log.Warning(Engine, $"DeleteAllPlayerData failed: Not in MainMenu, in {gameFsmRo.GetGameState()}");
                return false;
            }

            // A non-null NextNetworkMode marks a pending switch between online and solo, and this
            // method will not reset the mode in the middle of that switch.
            if (network.NextNetworkMode != null)
            {
                Log.Warning(Engine, $"DeleteAllPlayerData failed: Transitioning between online and solo network modes: CurrentNetworkMode {network.CurrentNetworkMode}, NextNetworkMode {network.NextNetworkMode}");
                return false;
            }

            // Reset network mode
            network.CurrentNetworkMode = NetworkMode.Default;
            network.NextNetworkMode = null;

            // Clear offline data
            if (network.MockDataControllerClientOfflineSoloRun != null &&
                network.MockDataControllerClientOfflineSoloRun.IsInitialized())
            {
                network.MockDataControllerClientOfflineSoloRun.Clear();
            }

            // These values are captured before any backend work because the party fields are
            // cleared near the end, and the leave message still needs the old id, members and
            // name.
            var currentPartyId = party.PartyId;
            var currentPartyMembers = party.Members;
            var currentCharacterDisplayName = playerAccount.CurrentCharacterDisplayName;

            var playerService = network.PlayerService.GetCur(network);

            if (deleteAll)
            {
                // Delete all data
                var request = new BackendPlayerService.PlayerDeleteAllRequestData
                {
                    playerId = playerAccount.PlayerId
                };

                // SetResult completes the task with the callback's RequestResult, which lets the
                // await below resume. A second call to SetResult on the same source would throw.
                var tcs = new TaskCompletionSource<RequestResult>();
                playerService.DeleteAllPlayerData(request, result => tcs.SetResult(result));
                var result = await tcs.Task.RecPlayAwait(5000);
                if (!result.Success)
                {
                    Log.Warning(Engine, $"DeleteAllPlayerData failed: Backend call failed {result.Error}");
                    return false;
                }

                // In this branch the offline player save is only cleared when asked. The reset
                // branch overwrites it through SavePlayerState instead.
                if (clearOfflinePlayerSave)
                {
                    offline.ClearPlayerSave();
                }

            }
            else
            {
                // Reset character leaving account alive
                string characterId = string.Empty;

                {
                    // Only the first character in the list is reset. For characters A and B, only
                    // A's id is used.
                    var charactersListTcs = new TaskCompletionSource<(RequestResult result, CharacterSheetListWrapper.IAbbreviated characters)>();
                    playerService.GetCharactersAbbreviated(new BackendPlayerService.PlayerRequestData { playerId = playerAccount.PlayerId },
                        (result, characters) => charactersListTcs.SetResult((result, characters)));
                    var charactersResponse = await charactersListTcs.Task.RecPlayAwait(5000);
                    var (result, charactersList) = charactersResponse;
                    // A null list becomes an empty array, so the Count check below treats a
                    // missing list the same as an empty one.
                    IList<CharacterSheetWrapper.IAbbreviated> characters = charactersList == null ?
                        (IList<CharacterSheetWrapper.IAbbreviated>)System.Array.Empty<CharacterSheetWrapper.IAbbreviated>() :
                        new List<CharacterSheetWrapper.IAbbreviated>(charactersList.GetEnumerableCharactersAbbreviated());
                    if (!result.Success || characters.Count < 1)
                    {
                        Log.Warning(Engine, $"DeleteAllPlayerData failed: GetCharacterSheets failed {result.Error}");
                        return false;
                    }
                    characterId = characters[0].CharacterId;
                    Log.Info(Engine, "DeletePlayerData reset " + playerAccount.PlayerId + ", " + characterId);
                }

                {
                    var tcs = new TaskCompletionSource<RequestResult>();
                    // The character is reset to the default character class given by the global
                    // game data.
                    playerService.ResetPlayerData(playerAccount.PlayerId, characterId, assetLibrary.GetOrLoadGlobalGameData().GetDefaultCharacterClassData().Guid, (result) => tcs.SetResult(result));
                    var result = await tcs.Task.RecPlayAwait(5000);
                    if (!result.Success)
                    {
                        Log.Warning(Engine, $"ResetPlayerData failed: Backend call failed {result.Error}");
                        return false;
                    }
                }

                // Clear offline save data and get fresh data from Backend
                var (success, error, playerData, characterWrapper) = await DownloadPlayerSave(playerAccount.PlayerId, characterId, network, 1f).RecPlayAwait(5000);
                // Rebuilding the offline save needs both the player data and the character sheet,
                // so a null sheet counts as failure even when success is true.
                if (!success || characterWrapper == null)
                {
                    Log.Warning(Engine, $"DeleteAllPlayerData failed: GetPlayerData failed {error}");
                    return false;
                }

                OfflineModeSystem.SavePlayerState(playerData, characterWrapper, network, offline, assetLibrary);
            }

            // Clear party data
            party.PartyId = string.Empty;
            // Members becomes an empty array, not null. The Length check below reads the captured
            // old array, not this one.
            party.Members = new PartyMember[0];

            // Leave party if we're in one
            if (currentPartyMembers.Length > 0)
            {
                messaging.SendPartyLeave(currentPartyId, currentPartyMembers, currentCharacterDisplayName);
            }

            // Clear save game data
            saveGame.DeleteSaveGame();

            return true;
        }

        /// <summary>
        /// Polls until the player service and an authentication token are available, then fetches
        /// player data and a character sheet. The tuple holds a success flag, error text (empty on
        /// success) and whatever was fetched so far. Player data can therefore come back together
        /// with a failure.
        /// </summary>
        public static async Task<(bool success, string error, PlayerDataWrapper playerData, CharacterSheetWrapper characterWrapper)>
            DownloadPlayerSave(string playerId, string characterId, NetworkSystem.State network, float maxTimeWaitForAuthenticationSecs)
        {
            // Elapsed time is measured from this value, and the limit must be strictly exceeded.
            // With a limit of 1 and half-second polls, the check at about 1.0 still passes, so
            // failure comes at the next check, around 1.5.
            var timeBeganWaiting = UnityTime.Time.time;

            bool CheckWaitForAuthenticationTimeUp()
            {
                var elapsed = UnityTime.Time.time - timeBeganWaiting;
                return elapsed > maxTimeWaitForAuthenticationSecs;
            }

            // Readiness is tested before the timeout, so a session that is already authenticated
            // gets through even with a limit of zero.
            while (true)
            {
                // Can't get player data until we get a valid Player Service (null in single-player mode) and are authenticated
                if (network.PlayerService != null &&
                    network.HttpRequest != null &&
                    network.HttpRequest.Default.HasAuthenticationToken())
                {
                    break;
                }

                if (CheckWaitForAuthenticationTimeUp())
                {
                    return (false, "Authentication failed", null, null);
                }

                await Task.Delay(500).RecPlayAwait(5000);
            }

            var playerDataTcs = new TaskCompletionSource<(RequestResult result, PlayerDataWrapper player)>();
            // Only one attempt is requested, and the callback's reason argument is discarded.
            network.PlayerService.GetCur(network).GetPlayerData(
                new BackendPlayerService.PlayerRequestData { playerId = playerId },
                maxAttempts: 1,
                (result, playerWrapper, reason) => playerDataTcs.SetResult((result, playerWrapper)));
            var (resultPlayer, playerDataWrapper) = await playerDataTcs.Task.RecPlayAwait(5000);
            if (!resultPlayer.Success || playerDataWrapper == null)
            {
                return (false, resultPlayer.Error.ToString(), null, null);
            }

            // Without a characterId, the first character in the account's list is used. An account
            // with no characters still succeeds and returns player data with a null character.
            if (string.IsNullOrEmpty(characterId))
            {
                var charactersListTcs = new TaskCompletionSource<(RequestResult result, CharacterSheetListWrapper.IAbbreviated characters)>();
                network.PlayerService.GetCur(network).GetCharactersAbbreviated(new BackendPlayerService.PlayerRequestData { playerId = playerId },
                    (result, characters) => charactersListTcs.SetResult((result, characters)));
                var charactersResponse = await charactersListTcs.Task.RecPlayAwait(5000);
                var (result, charactersList) = charactersResponse;
                if (!result.Success)
                {
                    return (false, result.Error.ToString(), playerDataWrapper, null);
                }

                IList<CharacterSheetWrapper.IAbbreviated> characters = charactersList == null ?
                    (IList<CharacterSheetWrapper.IAbbreviated>)System.Array.Empty<CharacterSheetWrapper.IAbbreviated>() :
                    new List<CharacterSheetWrapper.IAbbreviated>(charactersList.GetEnumerableCharactersAbbreviated());
                if (characters.Count > 0)
                {
                    characterId = characters[0].CharacterId;
                }

                // Reached when the list was empty or the first character's id was empty.
                if (string.IsNullOrEmpty(characterId))
                {
                    return (true, string.Empty, playerDataWrapper, null);
                }
            }

            var characterTcs = new TaskCompletionSource<(RequestResult result, CharacterSheetWrapper character)>();
            network.PlayerService.GetCur(network).GetCharacterSheet(
                new BackendPlayerService.PlayerRequestData { playerId = playerId, characterId = characterId },
                (result, character, reason) => characterTcs.SetResult((result, character)));
            var character1 = await characterTcs.Task.RecPlayAwait(5000);
            var (resultCharacter, characterWrapper) = character1;

            // Unlike the player-data step, a successful result with a null character sheet is not
            // treated as a failure here.
            if (!resultCharacter.Success)
            {
                return (false, resultCharacter.Error.ToString(), playerDataWrapper, null);
            }

            return (true, string.Empty, playerDataWrapper, characterWrapper);
        }
    }
}
