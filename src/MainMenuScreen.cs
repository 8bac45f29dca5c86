/*
 * Runs the main menu screen. On registration it copies shared system states into a Components bag
 * and decides from backend status (auth token, suspension, build match, online flag) whether Play
 * is shown. It wires every visual button and hover callback to handlers that queue events, and
 * starts the menu music. A Play press goes through OnConfirmPlayButtonSelected, which lets only
 * one async attempt run at a time. That attempt refreshes resume-run info, may reconcile an
 * offline character with the online account, then either enters the world (new character, intro
 * run, hub, rejoin or save game) or shows an error dialog. Dialog answers come back through
 * TaskCompletionSource objects, and retries happen by scheduling a fresh confirm call through
 * AddCallback.
 */
using System;
using FMODUnity;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using static LansaLix.Ares.Networking.BackendPlayerService;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Steamworks;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Main menu screen bound to ScreenName.MainMenu. Its handlers share one field,
    /// confirmPlayButtonTask, which tracks the Play attempt in flight; all other per-call data
    /// travels in a Components instance.
    /// </summary>
    [ScreenName(ScreenName.MainMenu)]
    public sealed class MainMenuScreen : BaseScreen<MainMenuScreenVisual, MainMenuScreen.Components>
    {
        /// <summary>
        /// Bag of references to shared system states, filled from the application state in
        /// InitInternal and read by every handler of this screen.
        /// </summary>
        public sealed class Components : BaseScreen<MainMenuScreenVisual, Components>.Components
        {
            /// <summary>
            /// Starts empty and is overwritten in InitInternal. OnRegisterVisual compares it with
            /// the backend build number and searches it for "editor" and "unknown".
            /// </summary>
            public string buildNumber = string.Empty;

            public ClientConfig.IReadonly clientConfig;
            public AssetLibrary assetLibrary;
            public GlobalGameData globalGameData;
            public ClientAssetDB clientAssetDb;
            public NetworkSystem.State network;
            public IPlayerAccountSystemState playerAccount;
            public PreferencesSystem.State preferences;
            public PartySystem.State party;
            public LoadWorldSystem.State loadWorldState;
            public SaveGameSystem.State saveGame;
            public GameFsmSystem.State.IReadonly gameFsmRo;
            public MessagingSystem.State messaging;

            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                buildNumber = appState.BuildNumber;
                clientConfig = appState.GetClientConfigRo();
                assetLibrary = appState.AssetLibrary;
                // Unlike the plain assignments around it, this line goes through
                // GetOrLoadGlobalGameData. The result supplies the default character class and the
                // first-run stage used when joining.
                globalGameData = assetLibrary.GetOrLoadGlobalGameData();
                clientAssetDb = appState.ClientAssetDB;
                playerAccount = appState.PlayerAccount;
                network = appState.Network;
                preferences = appState.Preferences;
                party = appState.Party;
                loadWorldState = appState.LoadWorld;
                saveGame = appState.SaveGame;
                gameFsmRo = appState.GameFsm;
                messaging = appState.Messaging;
            }

            /// <summary>
            /// MemberwiseClone is a shallow copy: the clone gets its own field slots, but those
            /// fields point at the same system state objects. Changes made through the clone, such
            /// as clearing the party or the offline save, are therefore seen everywhere.
            /// </summary>
            public Components Copy()
            {
                return (Components)MemberwiseClone();
            }
        }

        /// <summary>
        /// Format handed to LocalizationHelper.Localize for suspension end times, old offline save
        /// times and the online/offline timestamps in the out-of-date dialog. It gives
        /// year-month-day followed by a 24-hour hour and minute.
        /// </summary>
        const string DateTimeFormat = "yyyy-MM-dd HH:mm";

        /// <summary>
        /// Entity handle built from 0. It is passed as the owner of every hover tooltip event this
        /// screen raises.
        /// </summary>
        public static readonly EntityHandle MainMenuEntityHandle = new EntityHandle(0);
        /// <summary>
        /// Steam app ids checked one by one with SteamApps.IsDlcInstalled in OnRegisterVisual. Only
        /// when every listed id is installed does hasAllDlcs stay true.
        /// </summary>
        static readonly List<int> DlcIdsList = new List<int>
        {
            2766440,
            2616410,
            2616400
        };

        /// <summary>
        /// Task of the Play attempt in flight. It blocks overlapping attempts in
        /// OnConfirmPlayButtonSelected and is also read by the confirmation spinner predicate, so
        /// the spinner clears once the attempt completes.
        /// </summary>
        Task confirmPlayButtonTask;

        public override ScreenName GetScreenName()
        {
            return ScreenName.MainMenu;
        }

        public override string GetVisualSceneToLoad()
        {
            return "MainMenu";
        }

        public override string GetVisualResourceName()
        {
            return "MainMenuScreenVisual";
        }

        /// <summary>
        /// Stops the menu music and removes the gamepad UI layer that OnRegisterVisual added as its
        /// last step.
        /// </summary>
        protected override void DeinitializeInternal(Components comps)
        {
            comps.audioRequest.StopMusic();
            comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
        }

        /// <summary>
        /// Computes whether Play may be shown, hooks every visual callback and runs the startup
        /// checks, possibly opening a quit-only error dialog. It finishes by starting music and
        /// registering the gamepad layer.
        /// </summary>
        protected override void OnRegisterVisual(MainMenuScreenVisual visual, Components comps)
        {
            // Starts true and is only ever narrowed: auth failure or suspension clear it here, and
            // the AND below also requires an up-to-date, online client.
            bool showPlayButton = true;
            if (comps.network.AuthTokenRetrievalFailed)
            {
                showPlayButton = false;
            }
            else if (PlayerAccountSystemHelper.IsSuspended(comps.network))
            {
                // A suspended player gets the suspension dialog, but the menu itself stays open
                // with Play hidden.
                NotifyOfSuspension(comps);
                showPlayButton = false;
            }

            // In client simulation replay the current character is fixed to "replay" for both id
            // and display name, and a replay placement notification is raised.
            if (comps.clientConfig.GetServerType() == ServerConfig.ServerType.ClientSimulationReplay)
            {
                comps.playerAccount.SetCurrentCharacter("replay");
                comps.playerAccount.SetCurrentCharacterDisplayName("replay");
                LoadWorldSystem.GenerateReplayPlacementNotification(comps.events);
            }

            // Each visual callback hands its work to AddCallback, and the lambda receives a
            // Components instance to queue events on. The Play callback reports whether a name was
            // typed, the name itself, whether an existing run will be abandoned and whether the
            // save was made offline.
            visual.OnPlayButtonSelected = (hasCharacterName, desiredCharacterName, abandonExistingRun, wasSaveGameOffline) =>
            {
                AddCallback(o =>
                {
                    // Abandoning a run needs confirmation first. Abandon schedules the confirm
                    // path with abandonExistingRun true, while Cancel and Escape do nothing.
                    if (abandonExistingRun)
                    {
                        SimpleDialogScreenVisual.OpenParams dialogOpenParams = new SimpleDialogScreenVisual.OpenParams
                        {
                            titleDialogType = DialogType.MainMenu_RunWillBeAbandoned,
                            button1Callback = () =>
                            {
                                // The fourth argument is false because overwriting the online
                                // player has not been confirmed at this point.
                                AddCallback(b => { OnConfirmPlayButtonSelected(hasCharacterName, desiredCharacterName, abandonExistingRun, false, visual, b); });
                            },
                            button1Option = DialogOptionType.Abandon,
                            button2Callback = () => { },
                            button2Option = DialogOptionType.Cancel,
                            escapeHotkeyAction = SimpleDialogScreenVisual.EscapeHotkeyAction.Button2,
                        };
                        o.events.AddEvent(EventScreenOpen.Create(ScreenName.GeneralDialog, dialogOpenParams));
                    }
                    else if (wasSaveGameOffline)
                    {
                        // A run saved in offline mode only opens an informational dialog here; no
                        // play attempt starts.
                        o.events.AddEvent(EventScreenOpen.Create(ScreenName.GeneralDialog, new SimpleDialogScreenVisual.OpenParams(DialogType.MainMenu_OfflineModeRunResume)));
                    }
                    else
                    {
                        // The plain case: no run is abandoned and the save was not offline, so
                        // confirmation starts at once.
                        OnConfirmPlayButtonSelected(hasCharacterName, desiredCharacterName, abandonExistingRun, false, visual, o);
                    }
                });
            };
            visual.OnSettingsButtonSelected = () =>
            {
                AddCallback(q =>
                {
                    q.events.AddEvent(EventOpenSettingsScreen.Create());
                });
            };
            visual.OnCreditsButtonSelected = () =>
            {
                AddCallback(r =>
                {
                    // Music is stopped before switching to the Credits game state.
                    r.audioRequest.StopMusic();
                    r.events.AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.Credits, GameStateParamsNone.ImmutableInst)));
                });
            };
            visual.OnQuitButtonSelected = () =>
            {
                AddCallback(s =>
                {
                    ClientApplicationHelper.QuitGame();
                });
            };
            visual.OnOnlineModeButtonSelected = () =>
            {
                AddCallback(t =>
                {
                    // Opens the offline mode modal with no open parameters.
                    t.events.AddEvent(EventScreenOpen.Create(ScreenName.OfflineModal, null));
                });
            };
            visual.OnCharacterClassHovered = (characterClassData, ui) =>
            {
                AddCallback(v =>
                {
                    // Class tooltips anchor LeftCenter and pass the right position first. The
                    // villain, book and mutator handlers below use RightCenter and vary the
                    // position order.
                    v.events.AddEvent(EventHoverUI.Create(MainMenuEntityHandle, characterClassData, ui.RightTooltipPos, ui.LeftTooltipPos, TooltipAnchor.LeftCenter));
                });
            };

            visual.OnVillainHovered = (villainData, ui) =>
            {
                AddCallback(w =>
                {
                    w.events.AddEvent(EventHoverUI.Create(MainMenuEntityHandle, villainData, null, null, ui.RightTooltipPos, ui.LeftTooltipPos, TooltipAnchor.RightCenter));
                });
            };

            visual.OnBookHovered = (book, ui) =>
            {
                AddCallback(x =>
                {
                    // Book tooltips show the book's target stage, using its name and description
                    // keys. Here the left position is passed before the right one.
                    x.events.AddEvent(EventHoverUI.Create(MainMenuEntityHandle, book.TargetStage.NameKey, book.TargetStage.DescriptionKey, null, ui.LeftTooltipPos, ui.RightTooltipPos, TooltipAnchor.RightCenter));
                });
            };

            visual.OnMutatorHovered = (mutatorData, pos) =>
            {
                AddCallback(z =>
                {
                    // Mutators get a single position, so it is passed for both tooltip slots.
                    z.events.AddEvent(EventHoverUI.Create(MainMenuEntityHandle, mutatorData, pos, pos, TooltipAnchor.RightCenter));
                });
            };

            visual.OnUnhovered = () =>
            {
                AddCallback(@as =>
                {
                    @as.events.AddEvent(EventUnhoverUI.Create());
                });
            };

            visual.OnDlcButtonSelected = (dlcUrl) =>
            {
                AddCallback(bb =>
                {
                    // Opens the DLC page in the Steam web overlay when it is enabled; otherwise
                    // Application.OpenURL opens it outside the game.
                    if (SteamUtils.IsOverlayEnabled)
                    {
                        SteamFriends.OpenWebOverlay(dlcUrl);
                    }
                    else
                    {
                        Application.OpenURL(dlcUrl);
                    }
                });
            };

            bool isSimReplayServer = comps.clientConfig.GetServerType() == ServerConfig.ServerType.ClientSimulationReplay;
            // If HttpRequest is null, each of these flags falls back to false and the backend
            // build number to an empty string.
            bool isOnDeckValid = comps.network.HttpRequest?.Default.IsOnDeckVersionAllowed() ?? false;
            bool isGameOnline = comps.network.HttpRequest?.Default.IsGameOnline() ?? false;
            // Replay mode counts as having a token, so the missing-token error never fires there.
            bool hasAuthToken = (comps.network.HttpRequest?.Default.HasAuthenticationToken() ?? false) || isSimReplayServer;
            string bestAvailableBuildNumber = comps.network.HttpRequest?.Default.GetBackendBuildNumber() ?? string.Empty;
                                         // Out of date means the local build differs from the
                                         // backend's, the build is not an editor or unknown one,
                                         // the on-deck version is not allowed and this is not
                                         // replay. For example, local "120" against backend "121"
                                         // is out of date, but "120-editor" never is. When the
                                         // backend build is empty, any real build differs.
                                         bool isClientOutOfDate = !comps.buildNumber.Contains("editor") &&
                                        !comps.buildNumber.Contains("unknown") &&
                                        comps.buildNumber != bestAvailableBuildNumber &&
                                        !isOnDeckValid &&
                                        !isSimReplayServer;
            // Example: a valid token and matching build with isGameOnline false still hides Play.
            showPlayButton = (showPlayButton && !isClientOutOfDate && isGameOnline);

            visual.Initialize(showPlayButton, comps.offline.IsOfflineMode(),
                              comps.buildNumber, comps.loadWorldState.ResumeRunInfo,
                              comps.input, comps.clientAssetDb, comps.events.GetEventDB(), comps.assetLibrary);
            // A tooltip left open from before is dismissed, but only when the network has a valid
            // local entity.
            if (comps.screens.IsScreenOpenAndVisible(ScreenName.Tooltip, out _))
            {
                if (comps.network.LocalEntityHandle.IsValid)
                {
                    comps.events.AddEvent(EventUnhoverUI.Create());
                }
            }

            // Only one startup error dialog opens, in priority order: missing auth token, then
            // out-of-date client, then maintenance. Each one quits the game when its button is
            // pressed.
            if (!hasAuthToken)
            {
                // A specific reason recorded during token retrieval wins over the generic
                // communication error.
                if (comps.network.AuthTokenRetrievalFailedReason != DialogType.NONE)
                {
                    this.DisplayErrorAndExit(comps, comps.network.AuthTokenRetrievalFailedReason);
                }
                else
                {
                    this.DisplayErrorAndExit(comps, DialogType.Network_CommunicationError);
                }
            }
            else if (isClientOutOfDate)
            {
                this.DisplayErrorAndExit(comps, DialogType.Network_ClientOutOfDate);
            }
            else if (!isGameOnline)
            {
                this.DisplayErrorAndExit(comps, DialogType.MainMenu_DownForMaintenance);
            }

            EventReference screenMusic = visual.GetScreenMusic();
            // Music plays only when the visual supplies a non-null event reference.
            if (!screenMusic.IsNull)
            {
                comps.audioRequest.PlayMusic(screenMusic.Guid);
            }


            bool hasAllDlcs = true;
            // Stops at the first id that is not installed.
            foreach (int id in DlcIdsList)
            {
                if (!SteamApps.IsDlcInstalled((AppId) id))
                {
                    hasAllDlcs = false;
                    break;
                }
            }

            // While the game is offline, the visual is told all DLCs are present whatever Steam
            // reports. For example, isGameOnline false with one DLC missing still passes true.
            visual.SetHasAllDlcs(!isGameOnline || hasAllDlcs);

            comps.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));
        }

        /// <summary>
        /// Single entry point for Play attempts, also re-entered from dialog callbacks. A press
        /// while the previous attempt is still running is logged and dropped.
        /// </summary>
        void OnConfirmPlayButtonSelected(bool hasCharacterName, string desiredCharacterName, bool abandonExistingRun, bool hasConfirmedOverwritingOnlinePlayer, MainMenuScreenVisual visual, Components comps)
        {
            if (confirmPlayButtonTask != null && !confirmPlayButtonTask.IsCompleted)
            {
                Log.Info(LogGroups.UI, "OnConfirmPlayButtonSelected ignored because confirmPlayButtonTask isn't done");
                return;
            }

            // The task is stored, not awaited, so the caller returns at once while the attempt
            // continues asynchronously.
            confirmPlayButtonTask = OnConfirmPlayButtonSelectedAsync(hasCharacterName, desiredCharacterName, abandonExistingRun, hasConfirmedOverwritingOnlinePlayer, visual, comps);
        }

        /// <summary>
        /// One Play attempt. It resets UI and party, shows a spinner while resume info is fetched
        /// and the offline character reconciled, then adds a placement wait and branches on the
        /// resume result. Every branch that starts no placement raises GamePlacementAborted so the
        /// wait ends.
        /// </summary>
        async Task OnConfirmPlayButtonSelectedAsync(bool hasCharacterName, string desiredCharacterName, bool abandonExistingRun, bool hasConfirmedOverwritingOnlinePlayer, MainMenuScreenVisual visual, Components comps)
        {
            comps = comps.Copy(); //  comps is on the stack so we need to copy it now since this method can exit before this function or after
            // UI and party are reset before any network work so a new attempt starts from no
            // selection and an empty party.
            visual.DeactivateInputField();
            visual.CloseResumeRunUI();
            NavigationHelper.ClearNavigationSelectable();
            comps.party.ClearParty();

            // The start sound is read from the visual up front and reused by every join branch
            // below.
            EventReference startGameSfx = visual.GetStartGameButtonSfx();

            // Captured by the spinner predicate's closure. Setting it true ends the spinner before
            // the placement spinner takes over; the predicate also ends once confirmPlayButtonTask
            // completes.
            bool confirmationSpinnerDone = false;

            comps.screens.LoadingWaits.AddWait(new WaitForPredicate("PlayButtonConfirmationSpinner", predCtx => confirmationSpinnerDone || confirmPlayButtonTask != null && confirmPlayButtonTask.IsCompleted, null, LoadingScreen.DisplayStyle.Spinner));

            // Turns the callback-based RefreshResumeRunInfo into an awaitable. The callback sets
            // the result exactly once.
            TaskCompletionSource<ResumeRunInfo> resumeRunInfoTcs = new TaskCompletionSource<ResumeRunInfo>();
            LoadWorldSystemHelper.RefreshResumeRunInfo(comps.loadWorldState, comps.network, comps.playerAccount, comps.saveGame, comps.offline, comps.clientConfig, 4, comps.offline.AllowOldPlayerSave, hasConfirmedOverwritingOnlinePlayer, resumeRunInfo =>
            {
                resumeRunInfoTcs.SetResult(resumeRunInfo);
            });
            ResumeRunInfo resumeRunInfo = await resumeRunInfoTcs.Task.RecPlayAwait();
            ResumeRunInfo.ResultType result = resumeRunInfo.Result;

            // Abandoning turns any resume result into EnterHub, so JoinHubWithCharacter runs with
            // abandonExistingRun true. For example, ResumeSaveGame with abandon set enters the
            // hub.
            if (abandonExistingRun)
            {
                if (result == ResumeRunInfo.ResultType.ResumeExisting || result == ResumeRunInfo.ResultType.ResumeSaveGame || result == ResumeRunInfo.ResultType.SaveGameWasOffline)
                {
                    result = ResumeRunInfo.ResultType.EnterHub;
                }
            }

            // When IsAnError holds for the result, the offline-character step is skipped and
            // canProceed is already true, so the error reaches the error cases of the switch. For
            // any other result, CreateOnlineCharacterFromOfflineCharacter decides.
            bool canProceed = result.IsAnError();
            if (!canProceed)
            {
                // The lambda repeats this attempt with the same arguments. It is used after the
                // offline save is cleared so resume info is rebuilt.
                canProceed = await CreateOnlineCharacterFromOfflineCharacter(() => OnConfirmPlayButtonSelected(hasCharacterName, desiredCharacterName, abandonExistingRun, hasConfirmedOverwritingOnlinePlayer, visual, comps), comps);
            }

            // Stopping here adds no placement wait, so clearing the spinner flag is enough to drop
            // the loading overlay.
            if (!canProceed)
            {
                confirmationSpinnerDone = true;
                return;
            }

            if (result == ResumeRunInfo.ResultType.OfflineOutOfDate)
            {
                // The prompt may schedule a new attempt whose fourth argument is the player's
                // choice of keeping the offline data over the online one.
                await PromptOfflineOutOfDate(resumeRunInfo.OfflineOutOfDate, overwriteOnlinePlayer => OnConfirmPlayButtonSelected(hasCharacterName, desiredCharacterName, abandonExistingRun, overwriteOnlinePlayer, visual, comps), comps).RecPlayAwait();
                confirmationSpinnerDone = true;
                return;
            }

            confirmationSpinnerDone = true;

            // The placement spinner ends when either GamePlacementAborted or ConnectToWorld is
            // raised. On a timeout of 40, HandlePlacementRequestWaitDone abandons the pending
            // placement.
            comps.screens.LoadingWaits.AddWait(new WaitForLabelDoneAny(new[] { WaitForLabelDone.Label.GamePlacementAborted, WaitForLabelDone.Label.ConnectToWorld }, 40f, (_, isTimeout, timeOutSecs) =>
            {
                HandlePlacementRequestWaitDone(comps.loadWorldState, isTimeout, timeOutSecs);
            }, LoadingScreen.DisplayStyle.Spinner));

            switch (result)
            {
                case ResumeRunInfo.ResultType.CreateCharacter:
                    // A usable typed name creates the character immediately. Otherwise the name
                    // field is shown and the placement wait is released.
                    if (hasCharacterName && desiredCharacterName.Length > 0)
                    {
                        await CreateCharacterAndJoinRun(desiredCharacterName, resumeRunInfo, startGameSfx, comps).RecPlayAwait();
                    }
                    else
                    {
                        visual.ShowNameField();
                        comps.events.AddEvent(EventWaitLabelDone.Create(WaitForLabelDone.Label.GamePlacementAborted));
                    }

                    break;
                case ResumeRunInfo.ResultType.EnterIntroRun:
                    comps.events.AddEvent(EventPlaySound.Create(startGameSfx));
                    // An intro run joins the first-run stage from global game data, passing the
                    // offline-mode flag.
                    LoadWorldSystemHelper.JoinFirstRunWithCharacter(resumeRunInfo.Character.CharacterId, resumeRunInfo.Character.CharacterIdentityRo.DisplayName, resumeRunInfo.Character.PartyId, comps.globalGameData.GetWorldGenFirstRunStage().Guid, comps.offline.IsOfflineMode(), comps.playerAccount, comps.preferences, comps.party, comps.events);
                    break;
                case ResumeRunInfo.ResultType.EnterHub:
                // A save made offline enters the hub the same way EnterHub does.
                case ResumeRunInfo.ResultType.SaveGameWasOffline:
                    comps.events.AddEvent(EventPlaySound.Create(startGameSfx));
                    LoadWorldSystemHelper.JoinHubWithCharacter(resumeRunInfo.Character.CharacterId, resumeRunInfo.Character.CharacterIdentityRo.DisplayName, resumeRunInfo.Character.PartyId, abandonExistingRun, comps.playerAccount, comps.preferences, comps.party, comps.events);
                    break;
                case ResumeRunInfo.ResultType.ResumeExisting:
                    comps.events.AddEvent(EventPlaySound.Create(startGameSfx));
                    // Rejoining uses the ids stored in the player's recorded activity instead of
                    // the character record.
                    LoadWorldSystemHelper.RejoinExistingWorld(resumeRunInfo.PlayerActivity.characterId, resumeRunInfo.PlayerActivity.characterDisplayName, resumeRunInfo.PlayerActivity.playerSessionId, resumeRunInfo.PlayerActivity.partyId, comps.party, comps.playerAccount, comps.events);
                    break;
                case ResumeRunInfo.ResultType.ResumeSaveGame:
                    // A daily challenge save cannot be resumed in offline mode; the player sees a
                    // dialog and placement is aborted.
                    if (comps.offline.IsOfflineMode() && resumeRunInfo.IsSaveGameDailyChallenge)
                    {
                        comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams(DialogType.MainMenu_DailyChallengeOnline)));
                        comps.events.AddEvent(EventWaitLabelDone.Create(WaitForLabelDone.Label.GamePlacementAborted));
                    }
                    else
                    {
                        comps.events.AddEvent(EventPlaySound.Create(startGameSfx));
                        LoadWorldSystemHelper.JoinSaveGame(resumeRunInfo.Character.PlayerId, resumeRunInfo.Character.CharacterId, resumeRunInfo.Character.CharacterIdentityRo.DisplayName, resumeRunInfo.Character.PartyId, resumeRunInfo.SaveGameId, resumeRunInfo.IsSaveGameInHub, resumeRunInfo.IsSaveGameDailyChallenge, comps.offline.IsOfflineMode(), resumeRunInfo.SaveGamePartyId, resumeRunInfo.OtherPlayerIds, comps.playerAccount, comps.party, comps.saveGame, comps.events);
                    }
                    break;
                case ResumeRunInfo.ResultType.ForceSaveGame:
                    // With no character record, a character named "Save Game" is created first.
                    // CreateCharacterAndJoinRun then joins the save through its ForceSaveGame
                    // branch.
                    if (resumeRunInfo.Character == null)
                    {
                        await CreateCharacterAndJoinRun("Save Game", resumeRunInfo, startGameSfx, comps).RecPlayAwait();
                    }
                    else
                    {
                        comps.events.AddEvent(EventPlaySound.Create(startGameSfx));
                        LoadWorldSystemHelper.JoinSaveGame(resumeRunInfo.Character.PlayerId, resumeRunInfo.Character.CharacterId, resumeRunInfo.Character.CharacterIdentityRo.DisplayName, resumeRunInfo.Character.PartyId, resumeRunInfo.SaveGameId, resumeRunInfo.IsSaveGameInHub, resumeRunInfo.IsSaveGameDailyChallenge, comps.offline.IsOfflineMode(), resumeRunInfo.SaveGamePartyId, resumeRunInfo.OtherPlayerIds, comps.playerAccount, comps.party, comps.saveGame, comps.events);
                    }
                    break;
                case ResumeRunInfo.ResultType.ErrorPlayerActivity:
                case ResumeRunInfo.ResultType.ErrorSaveGame:
                case ResumeRunInfo.ResultType.ErrorCharacterSheet:
                case ResumeRunInfo.ResultType.ErrorPlayerData:
                    // All four load errors share one dialog; the exact result is logged as a
                    // warning.
                    comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams(DialogType.MainMenu_CannotLoadPlayer)));
                    comps.events.AddEvent(EventWaitLabelDone.Create(WaitForLabelDone.Label.GamePlacementAborted));
                    Log.Warning(LogGroups.Networking, $"MainMenuScreen start button error: {resumeRunInfo.Result}");
                    break;
                case ResumeRunInfo.ResultType.ErrorOfflinePlayerSaveNotFound:
                    comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams(DialogType.MainMenu_OfflinePlayerDataNotFound)));
                    comps.events.AddEvent(EventWaitLabelDone.Create(WaitForLabelDone.Label.GamePlacementAborted));
                    break;
                case ResumeRunInfo.ResultType.ErrorOfflinePlayerSaveOld:
                    comps.events.AddEvent(EventScreenOpen.Create(ScreenName.GeneralDialog, new SimpleDialogScreenVisual.OpenParams()
                    {
                        titleDialogType = DialogType.MainMenu_OldSaveOfflineMode,
                        stringParam = ("localTime", LocalizationHelper.Localize(resumeRunInfo.TimeStamp.DateTime.ToLocalTime(), DateTimeFormat)),
                        button1Option = DialogOptionType.Yes,
                        button2Option = DialogOptionType.No,
                        button1Callback = () =>
                        {
                            // Yes only sets AllowOldPlayerSave, which RefreshResumeRunInfo
                            // receives on the next press; no new attempt starts automatically.
                            comps.offline.AllowOldPlayerSave = true;
                        },
                        button2Callback = () => { },
                        escapeHotkeyAction = SimpleDialogScreenVisual.EscapeHotkeyAction.Button2,
                    }));
                    comps.events.AddEvent(EventWaitLabelDone.Create(WaitForLabelDone.Label.GamePlacementAborted));
                    break;
                default:
                    // Any result not listed logs an error and adds no GamePlacementAborted event,
                    // so only the placement timeout ends that wait.
                    Log.Error(LogGroups.Networking, $"Unknown ResumeRunInfo.ResultType: {resumeRunInfo.Result}");
                    break;
            }
        }

        /// <summary>
        /// Opens a suspension dialog for permanent or time-scoped suspensions; any other status
        /// opens nothing.
        /// </summary>
        void NotifyOfSuspension(Components comps)
        {
            PlayerSuspension.SuspensionStatus suspensionStatus = comps.network.HttpRequest.Default.GetPlayerSuspensionStatus();
            if (suspensionStatus == PlayerSuspension.SuspensionStatus.Permanent)
            {
                comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams(DialogType.MainMenu_PermanentSuspension)));
            }
            else if (suspensionStatus == PlayerSuspension.SuspensionStatus.TimeScoped)
            {
                // The end time arrives in UTC and is shown in local time.
                DateTime suspensionEndTime = comps.network.HttpRequest.Default.GetSuspensionEndTimeUtc().ToLocalTime();
                comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams()
                {
                    titleDialogType = DialogType.MainMenu_TemporarySuspension,
                    stringParam = ("localTime", LocalizationHelper.Localize(suspensionEndTime, DateTimeFormat))
                }));
            }
        }

        /// <summary>
        /// Reconciles the character last played offline with the online account before play.
        /// Returning true lets the attempt continue; false stops it, sometimes after scheduling a
        /// retry.
        /// </summary>
        async Task<bool> CreateOnlineCharacterFromOfflineCharacter(Action reclickConfirmPlayButton, Components comps)
        {
            // If the last session was not offline there is nothing to reconcile.
            if (!comps.offline.WasOffline())
            {
                return true;
            }

            // The online save is downloaded only if no earlier download succeeded; the success
            // flag is checked again after the attempt.
            if (!comps.offline.successDownloadingOnlinePlayerSave)
            {
                await OfflineModeSystem.TryToDownloadAndBackupPlayerSave(comps.offline, comps.network).RecPlayAwait();
            }

            if (!comps.offline.successDownloadingOnlinePlayerSave)
            {
                comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams(DialogType.MainMenu_CannotLoadPlayer)));
                return false;
            }

            //we played our local character last which means online we have the same character
            if (comps.offline.playerSaveLastOnline != null && comps.offline.playerSaveWasOffline.Header.CharacterId.Equals(comps.offline.playerSaveLastOnline.Header.CharacterId, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Up to two questions are asked: first whether to overwrite the online character, and
            // only if that is refused, whether to overwrite the offline one.
            bool wantToDeleteOnlineCharacter = false;
            if (comps.offline.playerSaveLastOnline != null)
            {
                TaskCompletionSource<bool> confirmationTcs = new TaskCompletionSource<bool>();
                comps.events.AddEvent(EventScreenOpen.Create(ScreenName.GeneralDialogAboveLoading, new SimpleDialogScreenVisual.OpenParams()
                {
                    titleDialogType = DialogType.MainMenu_OverwriteOnlineCharacter,
                    button1Option = DialogOptionType.Yes,
                    button2Option = DialogOptionType.No,
                    button1Callback = () => { confirmationTcs.SetResult(true); },
                    button2Callback = () => { confirmationTcs.SetResult(false); },
                    escapeHotkeyAction = SimpleDialogScreenVisual.EscapeHotkeyAction.Button2,
                }));
                // Waits until the player picks Yes or No; Escape maps to No.
                wantToDeleteOnlineCharacter = await confirmationTcs.Task.RecPlayAwait();
            }

            bool checkForExistingOfflineCharacter = false;
            if (comps.offline.playerSaveLastOnline != null && !wantToDeleteOnlineCharacter)
            {
                await CoreUtilShared.WaitUntil(() => !comps.screens.IsScreenOpen(ScreenName.GeneralDialogAboveLoading), 25).RecPlayAwait(); // delay for last dialog to close
                TaskCompletionSource<bool> confirmationTcs = new TaskCompletionSource<bool>();
                comps.events.AddEvent(EventScreenOpen.Create(ScreenName.GeneralDialogAboveLoading, new SimpleDialogScreenVisual.OpenParams()
                {
                    titleDialogType = DialogType.MainMenu_OverwriteOfflineCharacter,
                    button1Option = DialogOptionType.Yes,
                    button2Option = DialogOptionType.No,
                    button1Callback = () => { confirmationTcs.SetResult(true); },
                    button2Callback = () => { confirmationTcs.SetResult(false); },
                    escapeHotkeyAction = SimpleDialogScreenVisual.EscapeHotkeyAction.Button2,
                }));
                checkForExistingOfflineCharacter = await confirmationTcs.Task.RecPlayAwait();
            }

            // Refusing both overwrites stops the attempt with nothing changed.
            if (comps.offline.playerSaveLastOnline != null && !wantToDeleteOnlineCharacter && !checkForExistingOfflineCharacter)
            {
                return false;
            }

            // Overwriting the offline character clears the local save and schedules a fresh Play
            // attempt, so resume info is rebuilt from online data.
            if (checkForExistingOfflineCharacter)
            {
                comps.offline.ClearPlayerSave();
                AddCallback(a => { reclickConfirmPlayButton(); });
                return false;
            }

            // At this point either no online save exists or the player agreed to delete the online
            // character.
            Log.Assert(LogGroups.Engine, comps.offline.playerSaveLastOnline == null || wantToDeleteOnlineCharacter, "wantToDeleteOnlineCharacter");

            if (comps.offline.playerSaveLastOnline != null)
            {
                // All online player data is deleted, keeping the offline save, before the new
                // character is created. If deletion fails, no character is created.
                bool success = await NetworkSystemHelper.DeletePlayerData(clearOfflinePlayerSave: false, deleteAll: true, comps.network, comps.gameFsmRo, comps.party, comps.playerAccount, comps.messaging, comps.saveGame, comps.offline, comps.assetLibrary);
                if (!success)
                {
                    comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams(DialogType.MainMenu_CannotDeletePlayer)));
                    return false;
                }
            }

            // The new online character takes the display name of the offline one.
            string characterName = comps.offline.playerSaveWasOffline.CharacterSheet.CharacterIdentity.DisplayName;
            var (result, characterSheet) = await CreateCharacter(characterName, comps).RecPlayAwait();
            if (!result.Success || string.IsNullOrEmpty(characterSheet?.characterId))
            {
                DialogType errorDialogKey = !string.IsNullOrEmpty(result.Error.ErrorKey) ? result.Error.ErrorDialog : DialogType.Network_CommunicationError;
                comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams(errorDialogKey)));
                return false;
            }

            // The offline save is rewritten to point at the new online character id, and its
            // serialized bytes are regenerated to match.
            comps.offline.playerSaveWasOffline.CharacterSheet.characterId = characterSheet.characterId;
            comps.offline.playerSaveWasOfflineBytes = OfflineModeSystemHelper.WritePlayerSaveToBytes(comps.offline.playerSaveWasOffline);

            return true;
        }

        /// <summary>
        /// Requests a new character sheet with the default character class for the current player.
        /// Without a PlayerService it returns a failed result and a null sheet.
        /// </summary>
        async Task<(RequestResult, CharacterSheetWrapper)> CreateCharacter(string desiredCharacterName, Components comps)
        {
            string characterClassId = comps.globalGameData.GetDefaultCharacterClassData().Guid;
            var playerRequestData = new PlayerRequestData() {playerId = comps.playerAccount.PlayerId, characterClassId = characterClassId};

            if (comps.network.PlayerService == null)
            {
                Log.Error(LogGroups.Engine, "CreateCharacter failed: No PlayerService");
                return (new RequestResult(false), null);
            }

            TaskCompletionSource<(RequestResult, CharacterSheetWrapper)> createCharacterTcs = new TaskCompletionSource<(RequestResult, CharacterSheetWrapper)>();
            // The service reports through a callback, which completes the TaskCompletionSource
            // exactly once.
            comps.network.PlayerService.GetCur(comps.network).CreateCharacterSheet(playerRequestData, desiredCharacterName, (result, characterSheet) =>
            {
                createCharacterTcs.SetResult((result, characterSheet));
            });
            return await createCharacterTcs.Task.RecPlayAwait();
        }

        /// <summary>
        /// Creates a character and, if that worked and the player is not suspended, joins the
        /// matching world. Suspension sends the game back to MainMenu; a failed create shows an
        /// error and aborts the placement wait.
        /// </summary>
        async Task CreateCharacterAndJoinRun(string desiredCharacterName, ResumeRunInfo resumeRunInfo, EventReference startGameSfx, Components comps)
        {
            var (result, characterSheet) = await CreateCharacter(desiredCharacterName, comps).RecPlayAwait();

            if (PlayerAccountSystemHelper.IsSuspended(comps.network))
            {
                comps.events.AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.MainMenu, GameStateParamsNone.ImmutableInst)));
            }
            else if (result.Success && !string.IsNullOrEmpty(characterSheet?.characterId))
            {
                // Under autoplay the first abbreviated character decides: if its intro run is
                // completed the hub is joined, otherwise the first run starts with the newly
                // created character.
                if (comps.clientConfig.IsAutoplay())
                {
                    // Load Characters to see if player has an existing chracter. 
                    TaskCompletionSource<(RequestResult, CharacterSheetListWrapper.IAbbreviated)> charactersTcs = new TaskCompletionSource<(RequestResult, CharacterSheetListWrapper.IAbbreviated)>();
                    comps.network.PlayerService.GetCur(comps.network).GetCharactersAbbreviated(new PlayerRequestData {playerId = comps.playerAccount.PlayerId}, (result, characters) =>
                    {
                        charactersTcs.SetResult((result, characters));
                    });

                    var (characterResult, characterData) = await charactersTcs.Task.RecPlayAwait();
                    comps.events.AddEvent(EventPlaySound.Create(startGameSfx));
                    if (characterResult.Success && 
                        characterData?.GetEnumerableCharactersAbbreviated().FirstOrDefault()?.RecordsRo?.IntroRunCompleted == true)
                    {
                        var characterAbbreviated = characterData.GetEnumerableCharactersAbbreviated().First();
                        LoadWorldSystemHelper.JoinHubWithCharacter(characterAbbreviated.CharacterId, characterAbbreviated.CharacterIdentityRo.DisplayName, characterAbbreviated.PartyId, false, comps.playerAccount, comps.preferences, comps.party, comps.events);
                    }
                    else
                    {
                        LoadWorldSystemHelper.JoinFirstRunWithCharacter(characterSheet.characterId, desiredCharacterName, string.Empty, comps.globalGameData.GetWorldGenFirstRunStage().Guid, comps.offline.IsOfflineMode(), comps.playerAccount, comps.preferences, comps.party, comps.events);
                    }
                }
                else if (resumeRunInfo.Result == ResumeRunInfo.ResultType.ForceSaveGame)
                {
                    // A forced save game is joined with the new character's id and party.
                    comps.events.AddEvent(EventPlaySound.Create(startGameSfx));
                    LoadWorldSystemHelper.JoinSaveGame(comps.playerAccount.PlayerId, characterSheet.characterId, desiredCharacterName, characterSheet.partyId, resumeRunInfo.SaveGameId, resumeRunInfo.IsSaveGameInHub, resumeRunInfo.IsSaveGameDailyChallenge, comps.offline.IsOfflineMode(), resumeRunInfo.SaveGamePartyId, resumeRunInfo.OtherPlayerIds, comps.playerAccount, comps.party, comps.saveGame, comps.events);
                }
                else
                {
                    comps.events.AddEvent(EventPlaySound.Create(startGameSfx));
                    LoadWorldSystemHelper.JoinFirstRunWithCharacter(characterSheet.characterId, desiredCharacterName, string.Empty, comps.globalGameData.GetWorldGenFirstRunStage().Guid, comps.offline.IsOfflineMode(), comps.playerAccount, comps.preferences, comps.party, comps.events);
                }
            }
            else
            {
                // Uses the error's dialog when an error key is present, otherwise the generic
                // communication error.
                DialogType errorDialogKey = !string.IsNullOrEmpty(result.Error.ErrorKey) ? result.Error.ErrorDialog : DialogType.Network_CommunicationError;
                comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams(errorDialogKey)));
                comps.events.AddEvent(EventWaitLabelDone.Create(WaitForLabelDone.Label.GamePlacementAborted));
            }
        }

        /// <summary>
        /// Shows online and offline progress side by side and turns the answer into a retry. Online
        /// clears the offline save and retries with false; Offline retries with true; Cancel ends
        /// the attempt.
        /// </summary>
        async Task PromptOfflineOutOfDate(ResumeRunInfo.OfflineOutOfDateInfo offlineOutOfDate, Action<bool> reclickConfirmPlayButton, Components comps)
        {
            string onlineDateTime = LocalizationHelper.Localize(offlineOutOfDate.OnlineTimeStamp.DateTime.ToLocalTime(), DateTimeFormat);
            string offlineDateTime = LocalizationHelper.Localize(offlineOutOfDate.OfflineTimeStamp.DateTime.ToLocalTime(), DateTimeFormat);
            string onlineSeasonNameLoc;
            string offlineSeasonNameLoc;
            // A season guid not found in the asset library leaves an empty key, which is still
            // passed through localization.
            if (comps.assetLibrary.TryGetData(offlineOutOfDate.OnlineSeasonGuid, out SeasonData seasonDataOnline))
            {
                onlineSeasonNameLoc = seasonDataOnline.NameKey;
            }
            else
            {
                onlineSeasonNameLoc = "";
            }

            if (comps.assetLibrary.TryGetData(offlineOutOfDate.OfflineSeasonGuid, out SeasonData seasonDataOffline))
            {
                offlineSeasonNameLoc = seasonDataOffline.NameKey;
            }
            else
            {
                offlineSeasonNameLoc = "";
            }
            
            var dialogParams = new Dictionary<string, object>
            {
                { "onlineDateTime", onlineDateTime },
                { "onlineSeasonName", comps.localizationRo.Localize(onlineSeasonNameLoc) },
                { "onlineLevel", offlineOutOfDate.OnlineLevel },
                { "onlineXp", offlineOutOfDate.OnlineXp },
                { "offlineDateTime", offlineDateTime },
                { "offlineSeasonName", comps.localizationRo.Localize(offlineSeasonNameLoc) },
                { "offlineLevel", offlineOutOfDate.OfflineLevel },
                { "offlineXp", offlineOutOfDate.OfflineXp },
            };
            // Stays Cancel unless a button reports otherwise, and Cancel schedules nothing.
            DialogOptionType optionSelected = DialogOptionType.Cancel;
            {
                TaskCompletionSource<DialogOptionType> selectedOptionTcs = new TaskCompletionSource<DialogOptionType>();
                comps.events.AddEvent(EventScreenOpen.Create(ScreenName.GeneralDialogAboveLoading, new SimpleDialogScreenVisual.OpenParams()
                {
                    titleDialogType = DialogType.MainMenu_OfflineOutOfDate,
                    dictParams = dialogParams,
                    button1Option = DialogOptionType.Online,
                    button2Option = DialogOptionType.Offline,
                    button3Option = DialogOptionType.Cancel,
                    button1Callback = () => { selectedOptionTcs.SetResult(DialogOptionType.Online); },
                    button2Callback = () => { selectedOptionTcs.SetResult(DialogOptionType.Offline); },
                    button3Callback = () => { selectedOptionTcs.SetResult(DialogOptionType.Cancel); },
                    escapeHotkeyAction = SimpleDialogScreenVisual.EscapeHotkeyAction.Button3,
                }));
                optionSelected = await selectedOptionTcs.Task.RecPlayAwait();
            }

            if (optionSelected == DialogOptionType.Online)
            {
                comps.offline.ClearPlayerSave();
                AddCallback(a => { reclickConfirmPlayButton(false); });
            }
            else if (optionSelected == DialogOptionType.Offline)
            {
                // True tells the next attempt that overwriting the online player was confirmed.
                AddCallback(a => { reclickConfirmPlayButton(true); });
            }
        }

        /// <summary>
        /// Callback for the placement wait. Only a timeout acts: it abandons the pending placement
        /// and shows a timeout dialog with the seconds truncated to an integer.
        /// </summary>
        void HandlePlacementRequestWaitDone(LoadWorldSystem.State loadWorldState, bool isTimeout, float timeOutSecs)
        {
            if (isTimeout)
            {
                loadWorldState.AbandonPendingPlacement();
                AddCallback(comps =>
                {
                    comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams()
                    {
                        titleDialogType = DialogType.Network_ConnectionTimeout,
                        intParam = ("sec", (int)timeOutSecs)
                    }));
                });
            }
        }

        /// <summary>
        /// Opens an error dialog whose only callback quits the game.
        /// </summary>
        void DisplayErrorAndExit(Components comps, DialogType dialogError)
        {
            var dialogParams = new SimpleDialogScreenVisual.OpenParams()
            {
                titleDialogType = dialogError,
                button1Callback = () => ClientApplicationHelper.QuitGame()
            };
            comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, dialogParams));
        }
    }
}
