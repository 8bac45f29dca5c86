/*
 * Runs the pause menu as an event-driven screen. It subscribes to open and close events for itself
 * and for the code-redeem screen, and turns button presses on its visual into deferred callbacks
 * that queue events. Opening reads the game state, world generation stage, party role and network
 * info to configure the visual; closing plays a sound and removes the screen and its gamepad
 * layer. Several button handlers lock the visual, and opening the redeem screen hides the pause
 * body and unlocks it. Abandoning a run either buffers a party abandon command for the leader, or
 * waits on placement labels and reports a timeout.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.Networking;
using Time = UnityEngine.Time;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using UnityEngine;

namespace LansaLix
{
    [ScreenName(ScreenName.Pause)]
    public sealed class PauseScreen : BaseScreen<PauseScreenVisual, PauseScreen.Components>
    {
        /// <summary>
        /// References captured from the application state in InitInternal; the handlers below read
        /// these rather than the app state.
        /// </summary>
        public sealed class Components : BaseScreen.Components
        {
            public PartySystem.State party;
            public WorldGenerationDB.IReadonly worldGenerationDbRo;
            public GameFsmSystem.State.IReadonly gameFsmRo;
            public GlobalGameData globalGameData;
            public IPlayerAccountSystemStateReadonly playerRo;
            public WorldClient worldClient;
            public LoadWorldSystem.State loadWorld;
            /// <summary>
            /// Stays empty until InitInternal copies the app's build number.
            /// </summary>
            public string buildNumber = string.Empty;

            public override void InitInternal( ClientApplicationState appState, GameState gameState )
            {
                party = appState.Party;
                worldGenerationDbRo = appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo();
                gameFsmRo = appState.GetGameFsmRo();
                globalGameData = appState.AssetLibrary.GetOrLoadGlobalGameData();
                playerRo = appState.GetPlayerAccountRo();
                worldClient = appState.WorldClient;
                loadWorld = appState.LoadWorld;
                buildNumber = appState.BuildNumber;
            }
        }

        protected override SystemId EventSystemId
        { get { return SystemId.PauseScreen; } }

        public override ScreenName GetScreenName()
        { return ScreenName.Pause; }

        public override string GetVisualResourceName()
        { return PauseScreenVisual.ResourceName; }

        /// <summary>
        /// The screen consumes input for exactly as long as it is open.
        /// </summary>
        public override bool IsConsumingInputs()
        { return IsOpen();}

        protected override bool UseStandardUpdateWithVisual => true;

        /// <summary>
        /// Both pause and code-redeem transitions arrive as events on the shared event list, so any
        /// system can open or close this screen by queuing one.
        /// </summary>
        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<EventOpenPauseScreen>(comps.events, HandleEventOpenPauseScreen, loggable: true);
            EventHandlers.Subscribe<EventClosePauseScreen>(comps.events, HandleEventClosePauseScreen, loggable: true);
            EventHandlers.Subscribe<EventOpenCodeRedeemScreen>(comps.events, HandleEventOpenCodeRedeemScreen, loggable: true);
            EventHandlers.Subscribe<EventCloseCodeRedeemScreen>(comps.events, HandleEventCloseCodeRedeemScreen, loggable: true);
        }

        /// <summary>
        /// Each button delegate wraps its work in AddCallback, which hands the screen's components
        /// to the lambda as c; the events are queued from there and not inside the input call
        /// itself.
        /// </summary>
        protected override void OnRegisterVisual(PauseScreenVisual visual, Components comps)
        {
            visual.OnXButtonSelected = () =>
            {
                AddCallback(c =>
                {
                    c.events.AddEvent(EventClosePauseScreen.Create());
                });
            };

            visual.OnSettingsButtonSelected = () =>
            {
                AddCallback(c =>
                {
                    c.events.AddEvent(EventOpenSettingsScreen.Create());
                });
            };

            visual.OnRedeemCodeButtonSelected = () =>
            {
                AddCallback(c =>
                {
                    c.events.AddEvent(EventOpenCodeRedeemScreen.Create());
                    // The lock is taken after queuing the open event.
                    // HandleEventOpenCodeRedeemScreen releases it when it hides the main body.
                    screenStateHelper.Lock<PauseScreenVisual>(visual);
                });
            };

            // In the hub this leaves the party at once. Elsewhere it closes the pause screen and
            // asks for confirmation before abandoning the run.
            visual.OnAbandonRunOrPartyButtonSelected = () =>
            {
                AddCallback(c =>
                {
                    c.events.AddEvent(EventClosePauseScreen.Create());

                    if (WorldGenerationHelper.IsCurrentWorldHub(c.worldGenerationDbRo))
                    {
                        c.events.AddEvent( EventPartyLeave.Create() );
                        return;
                    }

                    // Button 1 runs HandleAbandonRun through another AddCallback; button 2's
                    // callback is empty.
                    SimpleDialogScreenVisual.OpenParams runAbandonDialogParams = new SimpleDialogScreenVisual.OpenParams
                    {
                        titleDialogType = DialogType.MainMenu_RunWillBeAbandoned,
                        button1Callback = () =>
                        {
                            AddCallback(comps =>
                            {
                                HandleAbandonRun(comps);
                            });
                        },
                        button1Option = DialogOptionType.Abandon,
                        button2Callback = () => { },
                        button2Option = DialogOptionType.Cancel,
                        // Why this decision? We only want the escape hotkey to
                        // resolve this dialog once, and there are other stacked dialogs
                        escapeHotkeyAction = SimpleDialogScreenVisual.EscapeHotkeyAction.Button2
                    };

                    c.events.AddEvent(EventScreenOpen.Create(ScreenName.GeneralDialog, runAbandonDialogParams));
                });
            };

            visual.OnMainMenuButtonSelected = () =>
            {
                AddCallback(c =>
                {
                    // The visual is locked and the pause close is queued before the state change
                    // queued below.
                    screenStateHelper.Lock<PauseScreenVisual>(visual);
                    c.events.AddEvent(EventClosePauseScreen.Create());
                    // The player logs out of the world: the disconnect is clean, so the server lets the player's unit
                    // and session go, and the main menu's Play places the player anew.
                    c.loadWorld.IsLogOutDisconnect = true;
                    // NOTE: We don't play any awaitable exit animations here because now that
                    // we have a single scene, the whole scene gets loaded/unloaded in between
                    // the GameStates, so awaitable animations would stop playing early
                    c.events.AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.MainMenu, GameStateParamsNone.ImmutableInst)));
                });
            };

            visual.OnQuitGameButtonSelected = () =>
            {
                AddCallback(c =>
                {
                    screenStateHelper.Lock<PauseScreenVisual>(visual);
                    c.events.AddEvent(EventClosePauseScreen.Create());
                    
                    // The quit call runs right after the close event is queued, within the same
                    // callback.
                    ClientApplicationHelper.QuitGame();
                });
            };
        }

        /// <summary>
        /// Requests the Pause screen and then configures the visual only if it exists. The open
        /// sound and the gamepad layer are also added only in that case.
        /// </summary>
        private void HandleEventOpenPauseScreen(EventOpenPauseScreen ev, bool wasQueued, Components comps)
        {
            comps.events.AddEvent(EventScreenOpen.Create(ScreenName.Pause));
            
            // True only in the World state outside the hub. The visual receives the negation as
            // isHub, so any other game state also counts as hub.
            bool isInWorldGen = comps.gameFsmRo.GetGameStateCur().gameState == GameState.World 
                                && !WorldGenerationHelper.IsCurrentWorldHub(comps.worldGenerationDbRo);
            // First run means the current stage guid equals the global first-run stage guid.
            bool isFirstRun = comps.worldGenerationDbRo.GetStageGuid() == comps.globalGameData.GetWorldGenFirstRunStage().Guid;

            // open
            var visual = GetVisualSpecific();
            if (visual != null)
            {
                comps.events.AddEvent(EventPlaySound.Create(visual.OnOpenScreenSfx));
                
                // Offline when the offline state says so or when the network runs in solo
                // offline-run mode.
                bool isOffline = comps.offline.IsOfflineMode() || comps.networkRo.CurrentNetworkMode == NetworkMode.OfflineSoloRun;
                visual.Set(
                    comps.buildNumber,
                    !isInWorldGen, 
                    isFirstRun, 
                    comps.party.IsInSoloParty(), 
                    comps.party.IsPartyLeader(comps.playerRo.PlayerId, comps.playerRo.CurrentCharacterId), 
                    comps.networkRo.MostRecentPlacedRegionCode, 
                    comps.networkRo.UdpClientEstimatedRttMs,
                    isOffline);
                
                comps.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));
            }
        }

        /// <summary>
        /// The sound needs the visual, but the screen close and the gamepad layer removal are
        /// always queued.
        /// </summary>
        private void HandleEventClosePauseScreen(EventClosePauseScreen ev, bool wasQueued, Components comps)
        {
            var visual = GetVisualSpecific();
            if (visual != null)
            {
                comps.events.AddEvent(EventPlaySound.Create(visual.OnCloseScreenSfx));
            }
            
            comps.events.AddEvent(EventScreenClose.Create(ScreenName.Pause));
            comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
        }

        /// <summary>
        /// With the body hidden, PauseScreenVisual.ApplyScreenInput ignores every input. This also
        /// releases the lock taken by the redeem button.
        /// </summary>
        private void HandleEventOpenCodeRedeemScreen(EventOpenCodeRedeemScreen ev, bool wasQueued, Components comps)
        {
            PauseScreenVisual pauseScreenVisual = GetVisualSpecific();
            if (pauseScreenVisual != null)
            {
                pauseScreenVisual.HideMainBody();
                screenStateHelper.Unlock<PauseScreenVisual>(pauseScreenVisual);
            }
        }

        /// <summary>
        /// Closing the redeem screen closes the pause screen too, rather than showing the pause
        /// body again.
        /// </summary>
        private void HandleEventCloseCodeRedeemScreen(EventCloseCodeRedeemScreen ev, bool wasQueued, Components comps)
        {
            comps.events.AddEvent(EventClosePauseScreen.Create());
        }

        /// <summary>
        /// The leader abandons the run for the whole party through a buffered world command and
        /// closes the pause screen at once. Any other member queues a run abandon event and waits
        /// up to 40 seconds, with a spinner, for either label. The pause screen closes when that
        /// wait ends.
        /// </summary>
        private void HandleAbandonRun(Components comps)
        {
            if (comps.party.IsPartyLeader(comps.playerRo.PlayerId, comps.playerRo.CurrentCharacterId))
            {
                WorldCommandAbandonRunParty abandonRunCommand = new WorldCommandAbandonRunParty(comps.networkRo.LocalEntityHandle);
                comps.worldClient.BufferWorldCommand(abandonRunCommand);
                comps.events.AddEvent(EventClosePauseScreen.Create());
            }
            else
            { 
                comps.events.AddEvent( EventPartyRunAbandon.Create() );
                
                // Clean up everything on the client
                // Don't transition to MainMenu because we want to support a player rejoining the game if the party is not abandoned
                var waitLabels = new WaitForLabelDone.Label[]
                {
                    WaitForLabelDone.Label.GamePlacementAborted,
                    WaitForLabelDone.Label.ConnectToWorld
                };
                // Copied into locals so the done callback captures only these two references, not
                // the whole components object.
                var events = comps.events;
                var loadWorldState = comps.loadWorld;
                LoadingWait.DoneCallback doneCallback = (list, isTimeout, timeOutSecs) =>
                {
                    HandlePlacementRequestWaitDone(events, loadWorldState, isTimeout, timeOutSecs);
                };
                comps.screens.LoadingWaits.AddWait(
                    new WaitForLabelDoneAny(waitLabels, timeoutSecs: 40f, doneCallback, LoadingScreen.DisplayStyle.Spinner));
            }
        }

        /// <summary>
        /// On timeout the pending placement is dropped and an error dialog reports the limit in
        /// whole seconds, so 40f is shown as 40.
        /// </summary>
        private void HandlePlacementRequestWaitDone(EventSystemState events, LoadWorldSystem.State loadWorldState, bool isTimeout, float timeOutSecs)
        {
            events.AddEvent(EventClosePauseScreen.Create());

            if (isTimeout)
            {
                loadWorldState.AbandonPendingPlacement();

                AddCallback(comps =>
                {
                    comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams 
                    { 
                        titleDialogType = DialogType.Network_ConnectionTimeout,
                        intParam = ("sec", (int)timeOutSecs)
                    })); 
                });
            }
        }
    }
}
