/*
 * Runs the radial shortcut menu that leads to other screens. Opening enables input on the visual,
 * plays its intro video and adds a gamepad layer; closing reverses all three. Picking an entry
 * queues a close, then usually a wait-for-transition event and the target screen's open event. On
 * each visual update where the standard update reports a change, logbook-unlock and
 * prologue-complete flags are latched and sent to the visual with party and hub state. Switching
 * away from a gamepad while the menu is visible closes it.
 */
using LansaLix;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using UnityEngine;
using LansaLix.Ares;

namespace LansaLix
{
    [ScreenName(ScreenName.RadialMenu)]
    public sealed class RadialMenuScreen : BaseScreen<RadialMenuScreenVisual, RadialMenuScreen.Components>
    {
        /// <summary>
        /// Both flags are latched: once a condition passes, the flag stays true for the life of
        /// this screen and the query is not repeated.
        /// </summary>
        bool hasUnlockedLogbook;
        bool hasCompletedPrologue;

        /// <summary>
        /// Gathers the world engine and state, world-generation DB, asset library, global game data
        /// and party views used by the update and the selection callback.
        /// </summary>
        public sealed class Components : BaseScreen<RadialMenuScreenVisual, RadialMenuScreen.Components>.Components
        {
            public LansaLix.Ares.WorldEngine.IReadonly worldEngineRo;
            public LansaLix.Ares.WorldState.IReadonly worldStateRo;
            public LansaLix.Ares.WorldGenerationDB.IReadonly worldGenerationDbRo;
            public AssetLibrary assetLibrary;
            public LansaLix.Ares.SharedSOs.GlobalGameData globalGameData;
            public PartySystem.State.IReadonly partyRo;

            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                worldEngineRo = appState.WorldClient.GetWorldEngineRo();
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
                assetLibrary = appState.AssetLibrary;
                globalGameData = assetLibrary.GetOrLoadGlobalGameData();
                partyRo = appState.GetPartyRo();
            }

            /// <summary>
            /// Only the two world references are cleared here; the engine, assets, game data and
            /// party views are kept.
            /// </summary>
            public override void DeinitInternal()
            {
                worldStateRo = null;
                worldGenerationDbRo = null;
            }
        }

        protected override SystemId EventSystemId { get => SystemId.RadialMenuScreen; }

        public override ScreenName GetScreenName()
        {
            return ScreenName.RadialMenu;
        }

        public override string GetVisualResourceName()
        {
            return RadialMenuScreenVisual.ResourceName;
        }

        protected override void InitializeInternal(RadialMenuScreen.Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<EventOpenRadialMenuScreen>(comps.events, HandleEventOpenRadialMenuScreen);
            EventHandlers.Subscribe<EventCloseRadialMenuScreen>(comps.events, HandleEventCloseRadialMenuScreen);
            EventHandlers.Subscribe<EventOnInputSchemaChanged>(comps.events, HandleEventOnInputSchemaChanged);
            screenStateHelper.SetMustClose();
        }

        protected override void OnRegisterVisual(
            RadialMenuScreenVisual visual,
            RadialMenuScreen.Components comps)
        {
            visual.OnCloseScreen = () =>
            {
                AddCallback(bs =>
                {
                    bs.events.AddEvent(EventCloseRadialMenuScreen.Create());
                });
            };
            // In the hub a PartyDetails pick is turned into PartyInvite before anything is queued.
            // For example, choosing the party entry in the hub queues a close and then
            // EventOpenPartyInviteScreen.
            visual.OnScreenSelected = (screenName) =>
            {
                AddCallback(b =>
                {
                    if (screenName == ScreenName.PartyDetails && WorldGenerationHelper.IsCurrentWorldHub(b.worldGenerationDbRo))
                    {
                        screenName = ScreenName.PartyInvite;
                    }
                    // The close is queued before any open event, and its flag is true only when
                    // the pick is Pause.
                    b.events.AddEvent(EventCloseRadialMenuScreen.Create(screenName == ScreenName.Pause));

                    // Every target except StatDetails and Chat queues a wait-for-transition event
                    // just before its open event.
                    switch (screenName)
                    {
                        case ScreenName.StatDetails: b.events.AddEvent(EventOpenStatDetailsScreen.Create()); break;
                        case ScreenName.Logbook:
                            b.events.AddEvent(EventGamepadUILayerWaitForTransition.Create());
                            b.events.AddEvent(EventOpenLogbookScreen.Create());
                            break;
                        case ScreenName.Cosmetics:
                            b.events.AddEvent(EventGamepadUILayerWaitForTransition.Create());
                            b.events.AddEvent(EventOpenCosmeticsScreen.Create());
                            break;
                        case ScreenName.LevelPassStore:
                            b.events.AddEvent(EventGamepadUILayerWaitForTransition.Create());
                            b.events.AddEvent(EventOpenLevelPassStoreScreen.Create());
                            break;
                        case ScreenName.EmotePlay:
                            b.events.AddEvent(EventGamepadUILayerWaitForTransition.Create());
                            b.events.AddEvent(EventOpenEmotePlayScreen.Create());
                            break;
                        case ScreenName.Pause:
                            b.events.AddEvent(EventGamepadUILayerWaitForTransition.Create());
                            b.events.AddEvent(EventOpenPauseScreen.Create());
                            break;
                        // Chat opens no screen. It focuses the input field of the existing chat
                        // screen, but only if that screen is open and not already consuming
                        // inputs; otherwise only the close has been queued.
                        case ScreenName.Chat:
                            ChatScreen chatScreen = b.screens.FindScreen(ScreenName.Chat) as ChatScreen;
                            if (chatScreen != null && chatScreen.IsOpen() && !chatScreen.IsConsumingInputs())
                            {
                                chatScreen.ManuallyActivateInputFieldFromRadialMenu(b.input);
                            }
                            break; 
                        case ScreenName.PartyInvite: 
                            b.events.AddEvent(EventGamepadUILayerWaitForTransition.Create());
                            b.events.AddEvent(EventOpenPartyInviteScreen.Create());
                            break;
                        case ScreenName.PartyDetails:
                            b.events.AddEvent(EventGamepadUILayerWaitForTransition.Create());
                            b.events.AddEvent(EventOpenPartyDetailsScreen.Create());
                            break;
                    }
                });
            };
            // The visual is initialized after both callbacks are assigned.
            visual.Initialize();
        }

        /// <summary>
        /// The flags and visual state are refreshed only when StandardUpdateWithVisual returns
        /// true; otherwise this frame does nothing more.
        /// </summary>
        protected override void UpdateInternalWithVisual(
            RadialMenuScreenVisual visual,
            RadialMenuScreen.Components comps)
        {
            bool updated = StandardUpdateWithVisual(visual, comps);
            if (!updated)
            {
                return;
            }

            LansaLix.Ares.EntityHandle playerEntityHandle = comps.networkRo.LocalEntityHandleInWorld;
            if (!hasUnlockedLogbook)
            {
                // A missing unlock condition counts as met, so a null condition unlocks the
                // logbook on the first update.
                LansaLix.Ares.SharedSOs.PlayerRecordCondition logbookUnlockCondition = comps.globalGameData.GetLogbookUnlockCondition();
                if(logbookUnlockCondition == null || PlayerRecordQuerySystem.MakeConditionQuery(playerEntityHandle, logbookUnlockCondition, comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary))
                {
                    hasUnlockedLogbook = true;
                }
            }
            if(!hasCompletedPrologue)
            {
                LansaLix.Ares.SharedSOs.PlayerRecordCondition prologueCondition = comps.globalGameData.GetPrologueCompleteCondition();
                if(prologueCondition == null || PlayerRecordQuerySystem.MakeConditionQuery(playerEntityHandle, prologueCondition, comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary))
                {
                    hasCompletedPrologue = true;
                }
            }
            bool inHub = WorldGenerationHelper.IsCurrentWorldHub(comps.worldGenerationDbRo);
            // A party counts only with more than one member, so a party of one yields false.
            bool inParty = comps.partyRo.GetNumPartyMembers() > 1;
            visual.SetState(hasUnlockedLogbook, hasCompletedPrologue, inParty, inHub);
        }

        /// <summary>
        /// The input gate, the intro video and the gamepad layer are all skipped when no visual is
        /// loaded.
        /// </summary>
        void HandleEventOpenRadialMenuScreen(EventOpenRadialMenuScreen ev,
            bool wasQueued,
            Components comps)
        {
            RadialMenuScreenVisual visual = GetVisualSpecific();
            if (visual != null)
            {
                visual.SetAllowInputs(true);
                visual.PlayVideo();
                comps.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));
            }
        }

        /// <summary>
        /// This mirrors the open handler, with outro video and layer removal, and it likewise does
        /// nothing without a visual.
        /// </summary>
        void HandleEventCloseRadialMenuScreen(EventCloseRadialMenuScreen ev,
            bool wasQueued,
            Components comps)
        {
            RadialMenuScreenVisual visual = GetVisualSpecific();
            if (visual != null)
            {
                visual.SetAllowInputs(false);
                visual.StopVideo();
                comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
            }
        }

        /// <summary>
        /// The menu closes only when its visual is visible and the current input is not a gamepad.
        /// </summary>
        void HandleEventOnInputSchemaChanged(EventOnInputSchemaChanged ev,
            bool wasQueued,
            Components comps)
        {
            RadialMenuScreenVisual visual = GetVisualSpecific();
            if (visual != null && visual.IsVisible())
            {
                if (!comps.input.IsUsingGamepad)
                {
                    comps.events.AddEvent(EventCloseRadialMenuScreen.Create());
                }
            }
        }
    }
}
