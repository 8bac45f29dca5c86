/*
 * Runs the tutorial dialog screen. When the screen opens with parameters, or when an
 * EventOpenTutorialScreen arrives, it sends the tutorial state to the visual. With it go the
 * location index of an ability that will crit and the last recorded primary orb pickup handle.
 * During the world's intro stage, pickup events record the primary orb handle so that later
 * dialogs can be placed away from it. Pressing OK queues a confirmation event and a
 * gamepad-layer-removed event. After a refresh that leaves a gamepad selectable, the layer-added
 * event is sent on a later active update, once the Swap screen is not open and visible.
 */
using System;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using LansaLix.Ares.SharedSOs;

namespace LansaLix
{
    [ScreenName(ScreenName.Tutorial)]
    public sealed class TutorialScreen : BaseScreen<TutorialScreenVisual, TutorialScreen.Components>
    {
        /// <summary>
        /// Stays InvalidEntity until a primary orb pickup is added during the intro stage. After
        /// that it is passed to the visual on every refresh and is not reset here.
        /// </summary>
        EntityHandle primaryOrbProloguePickupHandle = EntityHandle.InvalidEntity;
        private OpenParams openParams;
        /// <summary>
        /// Set by RefreshVisual when the dialog offers a gamepad selectable, and cleared by
        /// UpdateInternalWithVisual once the layer-added event has been sent.
        /// </summary>
        private bool addLayerNextFrame;
        
        public sealed class Components : BaseScreen<TutorialScreenVisual, TutorialScreen.Components>.Components
        {
            public ClientAssetDB clientAssetDb;
            public AssetLibrary assetLibrary;
            public ScreenSystem.State screenSystemState;
            public WorldState.IReadonly worldStateRo;
            public AppViewersDB.IReadonly viewers;

            /// <summary>
            /// Caches references from the application state. worldStateRo must be set before pickup
            /// events or refreshes read it.
            /// </summary>
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                clientAssetDb = appState.ClientAssetDB;
                assetLibrary = appState.AssetLibrary;
                screenSystemState = appState.Screens;
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                viewers = appState.GetAppViewersDBRo();
            }

            public override void DeinitInternal()
            {
                // Only worldStateRo is released; the other cached references remain.
                worldStateRo = null;
            }
        }

        public sealed class OpenParams : IScreenOpenParams
        {
            public TutorialState TutorialState { get; private set;}
            
            public OpenParams(TutorialState tutorialState)
            {
                TutorialState = tutorialState;
            }
        }
        
        protected override SystemId EventSystemId { get { return SystemId.TutorialScreen; } }

        public override ScreenName GetScreenName()
        {
            return ScreenName.Tutorial;
        }

        public override string GetVisualResourceName()
        {
            return TutorialScreenVisual.ResourceName;
        }

        public override bool DoesBlockInteractions()
        {
            return IsOpen() && IsConsumingInputs();
        }

        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            // Null or differently typed params leave openParams null, which makes OnRegisterVisual
            // clear the visual instead of filling it.
            openParams = screenParams as OpenParams;

            EventHandlers.Subscribe<EventOpenTutorialScreen>(comps.events, HandleEventOpenTutorialScreen, true);
            EventHandlers.Subscribe<EventOnPickupAdded>(comps.events, HandleEventOnPickupAdded, true);
        }

        protected override void OnRegisterVisual(TutorialScreenVisual visual, Components comps)
        {
            // Both events are added inside the callback given to AddCallback, so confirming the
            // dialog and removing the gamepad layer are queued together.
            visual.OnOkButtonPressed = () =>
            {
                AddCallback((ecsComponents) =>
                {
                    ecsComponents.events.AddEvent(EventOnTutorialModalDialogConfirmed.Create());
                    ecsComponents.events.AddEvent(EventGamepadUILayerRemoved.Create());
                });
            };
            
            // The parameters captured at initialization decide what the visual shows when it first
            // registers.
            if (openParams != null)
            {
                RefreshVisual(comps, openParams.TutorialState);
            }
            else
            {
                visual.Clear();
            }
        }

        protected override void UpdateInternalWithVisual(TutorialScreenVisual visual, Components comps)
        {            
            // While the standard update reports inactive, nothing below runs, so a pending layer
            // flag stays set until an active frame.
            var standardUpdateWasActive = StandardUpdateWithVisual(visual, comps);
            if (!standardUpdateWasActive)
            {
                return;
            }

            // The layer is held back while the Swap screen is open and visible. The flag stays
            // true, so the check repeats on each later active update.
            if (addLayerNextFrame &&
                !comps.screens.IsScreenOpenAndVisible(ScreenName.Swap, out IScreen _))
            {
                addLayerNextFrame = false;
                comps.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));                
            }
        }

        private void HandleEventOpenTutorialScreen(EventOpenTutorialScreen ev, bool wasQueued, Components comps)
        {
            RefreshVisual(comps, ev.TutorialState);
        }

        private void HandleEventOnPickupAdded(EventOnPickupAdded ev, bool wasQueued, Components comps)
        {
            // Only primary orb pickups during the intro stage are recorded. Any other pickup
            // leaves the stored handle unchanged.
            bool isCurrentIntroStage = WorldGenerationHelper.IsCurrentWorldIntroStage(comps.worldStateRo.GetWorldGenerationDBRo(), comps.assetLibrary.GetOrLoadGlobalGameData());
            if (!isCurrentIntroStage)
            {
                return;
            }

            if (!ev.WorldStateChange.PickupData.IsPrimaryPickupOrb)
            {
                return;
            }

            primaryOrbProloguePickupHandle = ev.WorldStateChange.EntityHandle;
        }

        private void RefreshVisual(Components comps, TutorialState tutorialState)
        {
            var visual = GetVisualSpecific();
            // If no visual is registered yet, this state is dropped. A visual registered later
            // only uses openParams.
            if (visual == null)
            {
                return;
            }

            // -1 means no ability was found or requested. The visual shows the crit arrow only for
            // an index other than -1.
            var indexOfAbilityThatWillCrit = -1;
            if (tutorialState.HighlightCritAbility)
            {
                indexOfAbilityThatWillCrit =
                    AbilityDBHelper.FindFirstAbilityInUseThatWillCritLocationIndex(comps.networkRo.LocalEntityHandleInWorld, comps.worldStateRo.GetAbilityDBRo());
            }
            visual.Set(tutorialState, indexOfAbilityThatWillCrit, primaryOrbProloguePickupHandle, comps.viewers, comps.localizationRo, comps.input, comps.worldStateRo.GetUnitCombatDBRo(), comps.worldStateRo.GetStatusEffectDBRo());

            // Only a flag is set here; the layer-added event itself is sent from the update loop.
            if (visual.FirstGamepadSelectable != null)
            {
                addLayerNextFrame = true;
            }
        }

        /// <summary>
        /// An open screen and a registered visual are both required. Otherwise this returns false,
        /// and DoesBlockInteractions is false as well.
        /// </summary>
        public override bool IsConsumingInputs()
        {
            if (!IsOpen())
            {
                return false;
            }
            
            TutorialScreenVisual visual = GetVisualSpecific();
            return visual != null && visual.IsBlockingInput();
        }
    }
}
