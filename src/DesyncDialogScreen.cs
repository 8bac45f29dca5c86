/*
 * Drives a dialog that either waits for the server's reply to a desync report or shows an error
 * message directly. The open parameters choose the view when the visual is created. A desync whose
 * report isn't in yet shows the waiting view, and any other case shows the report or the given
 * error text. While the dialog is open, each update handles queued events, and a server desync
 * reply switches the view to the report.
 */
using System;
using LansaLix.EcsEventSystem;

namespace LansaLix
{
    [ScreenName(ScreenName.DesyncDialog)]
    public sealed class DesyncDialogScreen : BaseDialogScreen<DesyncDialogScreenVisual, DesyncDialogScreen.Components>
    {
        /// <summary>
        /// isDesync selects the mode, and errorText is shown only when isDesync is false.
        /// </summary>
        public class OpenParams : BaseDialogScreen<DesyncDialogScreenVisual, Components>.OpenParams
        {
            public readonly bool isDesync = false;
            public readonly string errorText = string.Empty;

            /// <param name="setIsDesync"> True for Desync dialog/False for error dialog </param>
            /// <param name="setErrorText"> ignored, if setIsDesync true, error text from runSimRo used instead </param>
            public OpenParams(bool setIsDesync, string setErrorText)
            {
                this.isDesync = setIsDesync;
                this.errorText = setErrorText;
            }
        }

        public class Components : BaseScreen<DesyncDialogScreenVisual, Components>.Components
        {
            /// <summary>
            /// Source of the desync state and its report text.
            /// </summary>
            public RunSimSystem.State.IReadonly runSimRo = null;
            public ErrorTrackingState.IReadonly errorTrackingRo = null;

            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                runSimRo = appState.RunSim;
                errorTrackingRo = appState.ErrorTracking;
            }
        }

        /// <summary>
        /// Cast from the base's stored params in InitDialogScreen, and null when params of another
        /// type were passed.
        /// </summary>
        DesyncDialogScreen.OpenParams _desyncParams = null;

        //---
        //Specific screen
        public override ScreenName GetScreenName()
        {
            return ScreenName.DesyncDialog;
        }

        //---
        //Base Screen
        protected override Type GetDialogVisualClass() => typeof(DesyncDialogScreenVisual);

        protected override SystemId EventSystemId => SystemId.DesyncDialog;

        protected override void InitializeDialogInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            // Subscribed on each open; UnsubscribeAll drops it on close.
            EventHandlers.Subscribe<EventOnServerDesyncReply>(comps.events, HandleEventOnServerDesyncReply, true, false, Logging.LogType.Debug);
        }

        protected override void DeinitializeDialogInternal(Components comps)
        {
            // Pairs with the layer-added event queued in OnRegisterVisual.
            comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
            EventHandlers.UnsubscribeAll(comps.events);
        }

        protected override void OnRegisterVisual(DesyncDialogScreenVisual visual, Components comps)
        {
            comps.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));
        }

        protected override void InitDialogScreen(DesyncDialogScreenVisual visual, Components comps)
        {
            _desyncParams = _screenParams as DesyncDialogScreen.OpenParams;

            // Both actions are deferred through AddCallback rather than run inside the input
            // handling.
            visual.OnCancelButtonPressed = () =>
            {
                AddCallback(visualRefComps =>
                {
                    visual.SetToCancelMode();
                });
            };

            visual.OnQuitButtonPressed = () =>
            {
                AddCallback(visualRefComps =>
                {
                    CoreUtil.QuitGame();
                });
            };

            //Desync dialog
            if (_desyncParams.isDesync && comps.runSimRo.DesyncStateRo.State != RunSimSystem.DesyncStateType.Reported)
            {
                visual.SetToWaitingMode();
            }
            else //Error dialog, DesyncDialog with report text
            {
                visual.SetErrorText(_desyncParams.isDesync ? comps.runSimRo.DesyncStateRo.Report : _desyncParams.errorText);
                visual.SetToContinueMode();
            }
        }

        protected override void UpdateInternal(Components comps)
        {
            // Handles the events queued for this screen, including the desync reply.
            EventHandlers.HandleEvents(comps.events, comps, false);
        }

        private void HandleEventOnServerDesyncReply(EventOnServerDesyncReply ev, bool wasQueued, Components comps)
        {
            var visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            // A null cast result counts as a desync, while an error dialog with correct params
            // ignores the reply and keeps its error text.
            if (_desyncParams == null || _desyncParams.isDesync)
            {
                visual.SetErrorText(comps.runSimRo.DesyncStateRo.Report);
                visual.SetToContinueMode();
            }
        }
    }
}
