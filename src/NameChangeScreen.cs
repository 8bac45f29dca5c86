/*
 * Runs the character rename flow. The open and close events push or pop this screen together with
 * its gamepad UI layer. The visual's callbacks queue their work through AddCallback so it runs
 * with the screen's Components. A rename request shows a spinner wait labelled NameChangeComplete
 * and calls RenameCharacter on the player service. On the reply it releases that wait, then either
 * buffers a world rename command and closes the screen, or opens an error dialog. Components takes
 * the account, network and world client from the application state.
 */
using LansaLix.Ares.Networking;
using System;

namespace LansaLix
{
    using Ares;

    [ScreenName(ScreenName.NameChange)]
    public sealed class NameChangeScreen : BaseScreen<NameChangeScreenVisual, NameChangeScreen.Components>
    {
        protected override SystemId EventSystemId => SystemId.NameChangeScreen;

        public override ScreenName GetScreenName()
        {
            return ScreenName.NameChange;
        }

        public override string GetVisualResourceName()
        {
            return NameChangeScreenVisual.ResourceName;
        }

        /// <summary>
        /// Input is consumed only while the screen is open.
        /// </summary>
        public override bool IsConsumingInputs()
        {
            return IsOpen();
        }

        protected override bool UseStandardUpdateWithVisual => true;

        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            // Both events are translated into the generic screen events plus gamepad layer events
            // in the handlers below.
            EventHandlers.Subscribe<EcsEventSystem.EventOpenNameChangeScreen>(comps.events, HandleEventOpenNameChangeScreen);
            EventHandlers.Subscribe<EcsEventSystem.EventCloseNameChangeScreen>(comps.events, HandleEventCloseNameChangeScreen);
        }

        protected override void OnRegisterVisual(NameChangeScreenVisual visual, Components comps)
        {
            // Closing goes through the close event rather than closing directly, so the handler
            // also removes the gamepad layer.
            visual.OnXButtonSelected = delegate
            {
                this.AddCallback(delegate (Components a)
                    {
                        a.events.AddEvent(EcsEventSystem.EventCloseNameChangeScreen.Create());
                    });
            };
            visual.OnNameChangeRequested = delegate (string requestedName)
            {
                this.AddCallback(delegate (Components c)
                    {
                        // The player and character ids are read when the callback runs, not when
                        // the visual fired.
                        var args = new BackendPlayerService.RenameCharacterRequestData
                        {
                            playerId = c.playerAccount.PlayerId,
                            characterId = c.playerAccount.CurrentCharacterId,
                            newName = requestedName
                        };
                        // The wait is released by the EventWaitLabelDone carrying the same label,
                        // added in the reply.
                        var wait = new WaitForLabelDone(WaitForLabelDone.Label.NameChangeComplete, 40f, null, LoadingScreen.DisplayStyle.Spinner);
                        c.screens.LoadingWaits.AddWait(wait);
                        // The assert only reports a missing service. If the service or its default
                        // is null, the ?. chain skips the request and the reply callback never
                        // runs.
                        Log.Assert(LogGroups.Networking, c.network.PlayerService != null,
                            "PlayerService is null from the perspective of NameChangeScreen", LogOptions.None);
                        c.network.PlayerService?.GetDefaultOrNull(c.network)?.RenameCharacter(
                            args,
                            delegate (RequestResult result)
                            {
                                // The reply is routed back through AddCallback before it touches
                                // events or the world.
                                this.AddCallback(delegate (Components b)
                                    {
                                        // The wait is released before the outcome branch, so the
                                        // spinner ends on both success and failure.
                                        b.events.AddEvent(EcsEventSystem.EventWaitLabelDone.Create(WaitForLabelDone.Label.NameChangeComplete));
                                        if (result.Success)
                                        {
                                            // Applies the rename locally to the player's own
                                            // entity, using the name the visual sent.
                                            b.worldClient.BufferWorldCommand(new WorldCommandCharacterRename(b.network.LocalEntityHandleInWorld, requestedName));
                                            b.events.AddEvent(EcsEventSystem.EventCloseNameChangeScreen.Create());
                                        }
                                        else
                                        {
                                            // An error without an error key falls back to the
                                            // generic error dialog.
                                            var dialogType = string.IsNullOrEmpty(result.Error.ErrorKey) ? DialogType.UnknownError : result.Error.ErrorDialog;
                                            // The error dialog opens as an ordinary screen open,
                                            // with the dialog type carried in the open params.
                                            b.events.AddEvent(EcsEventSystem.EventScreenOpen.Create(ScreenName.ErrorDialog,
                                                new SimpleDialogScreenVisual.OpenParams(dialogType)));
                                        }
                                    });
                            });
                    });
            };
            // Runs after both callbacks are assigned.
            visual.Initialize(comps.input);
        }

        private void HandleEventOpenNameChangeScreen(EcsEventSystem.EventOpenNameChangeScreen ev, Boolean wasQueued, Components comps)
        {
            comps.events.AddEvent(EcsEventSystem.EventScreenOpen.Create(GetScreenName(), null));
            comps.events.AddEvent(EcsEventSystem.EventGamepadUILayerAdded.Create(GetScreenName()));
        }

        private void HandleEventCloseNameChangeScreen(EcsEventSystem.EventCloseNameChangeScreen ev, Boolean wasQueued, Components comps)
        {
            comps.events.AddEvent(EcsEventSystem.EventScreenClose.Create(GetScreenName(), null));
            comps.events.AddEvent(EcsEventSystem.EventGamepadUILayerRemoved.Create());
        }

        /// <summary>
        /// Filled by InitInternal from the application state before the handlers above read these
        /// fields.
        /// </summary>
        public sealed class Components : BaseScreen<NameChangeScreenVisual, NameChangeScreen.Components>.Components
        {
            public IPlayerAccountSystemState playerAccount;
            public NetworkSystem.State network;
            public WorldClient worldClient;

            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                playerAccount = appState.PlayerAccount;
                network = appState.Network;
                worldClient = appState.WorldClient;
            }
        }
    }
}
