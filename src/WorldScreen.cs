using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;

namespace LansaLix
{
    /// <summary>
    /// Root screen of the World scene, opened once the local player is in the world; it asks for
    /// the World scene, which the World transition waits for. It opens the world's HUD screens,
    /// whose visuals sit under WorldScreenVisual, and destroys them again when it is destroyed on
    /// leaving the world.
    /// </summary>
    [ScreenName(ScreenName.World)]
    public sealed class WorldScreen : BaseScreen<WorldScreenVisual, WorldScreen.Components>
    {
        /// <summary>
        /// Parts of the world UI that EventAdjustWorldScreenUIVisibility can hide.
        /// </summary>
        public enum VisualToggleType
        {
            All,
            Hud,
            PlayerHUD,
            Chat,
            Feedback,
        }

        /// <summary>
        /// Screens that handle EventScreenWorldSync: the sync is sent only once all of them are
        /// open and visible.
        /// </summary>
        public static readonly ScreenName[] NeedInitializationWorldScreens =
        {
            ScreenName.EndTurn,
            ScreenName.HudRunInfo,
            ScreenName.Objective,
            ScreenName.Party,
        };

        /// <summary>
        /// The HUD screens opened with the world. Chat stays open from the start, and EndRun,
        /// Tutorial and the full-scene screens are opened by their own events.
        /// </summary>
        private static readonly ScreenName[] WorldScreens =
        {
            ScreenName.Notification,
            ScreenName.HudInspect,
            ScreenName.Card,
            ScreenName.PartyDetails,
            ScreenName.DragDrop,
            ScreenName.EmotePlay,
            ScreenName.NpcDialogue,
            ScreenName.PartyInvite,
            ScreenName.Party,
            ScreenName.BossProgress,
            ScreenName.StageName,
            ScreenName.RadialMenu,
            ScreenName.MenuBar,
            ScreenName.EndTurn,
            ScreenName.AbilityHand,
            ScreenName.InventoryHand,
            ScreenName.PlayerStatusEffectsDisplay,
            ScreenName.PlayerHpManaDisplay,
            ScreenName.StatDetails,
            ScreenName.VestigeSet,
            ScreenName.StatHud,
            ScreenName.Swap,
            ScreenName.UpgradeDraft,
            ScreenName.SeaBreach,
            ScreenName.Objective,
            ScreenName.HudRunInfo,
            ScreenName.CombatNotification,
            ScreenName.Overhead,
            ScreenName.OffscreenQuestIndicator,
            ScreenName.FullScreenBlocker,
        };

        public sealed class Components : BaseScreen<WorldScreenVisual, WorldScreen.Components>.Components
        {
            public WorldClient worldClient;
            public WorldState.IReadonly worldStateRo;
            public AppViewersDB viewers;
            public VisualEffectsSystem.State.IFxRequest vfxRequest;
            public AudioSystem.State.IAudioRequest audioRequest;
            public ClientOnlyPropertiesData clientOnlyPropertiesData;

            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                worldClient = appState.WorldClient;
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                viewers = appState.AppViewersDB;
                vfxRequest = appState.VisualEffectsState;
                audioRequest = appState.AudioState;
                clientOnlyPropertiesData = appState.AssetLibrary.GetOrLoadGlobalGameData().GetClientOnlyPropertiesData();
            }

            public override void DeinitInternal()
            {
                worldStateRo = null;
            }
        }

        protected override SystemId EventSystemId => SystemId.WorldScreen;

        public override ScreenName GetScreenName()
        {
            return ScreenName.World;
        }

        public override string GetVisualResourceName()
        {
            return WorldScreenVisual.ResourceName;
        }

        public override string GetVisualSceneToLoad()
        {
            return WorldScreenVisual.SceneName;
        }

        public override bool DoesBlockInteractions()
        {
            return false;
        }

        protected override bool UseStandardUpdateWithVisual => true;

        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<EventAdjustWorldScreenUIVisibility>(comps.events, HandleEventAdjustWorldScreenUIVisibility);
            // Shown as it is; nothing waits to fill it first.
            screenStateHelper.CheckCloseScreen();

            foreach (ScreenName screenName in WorldScreens)
            {
                // A HUD screen the run's summary opened and closed is still there, closed: it starts again as the
                // world's, in its own starting state.
                if (comps.screens.HasScreen(screenName))
                {
                    comps.events.AddEvent(EventScreenDestroy.Create(screenName));
                }
                comps.events.AddEvent(EventScreenOpen.Create(screenName));
            }
        }

        protected override void DeinitializeInternal(Components comps)
        {
            foreach (ScreenName screenName in WorldScreens)
            {
                comps.events.AddEvent(EventScreenDestroy.Create(screenName));
            }
        }

        protected override void OnRegisterVisual(WorldScreenVisual visual, Components comps)
        {
            visual.Initialize(comps.clientOnlyPropertiesData.SkipCinematicHoldThreshold.ToFloat(), comps.clientOnlyPropertiesData.SkipCinematicMinimumHoldThreshold.ToFloat());

            visual.OnChatKeyPressed = () =>
            {
                AddCallback(c =>
                {
                    c.events.AddEvent(EventOpenChatScreen.Create());
                });
            };

            // Skipping stops the cinematic that is playing, if any is still playing when the
            // callback runs.
            visual.OnCinematicSkipped = () =>
            {
                AddCallback(c =>
                {
                    if (c.vfxRequest.TryGetCinematicPlaying(c.viewers, out IDataViewerCinematicDecoration cinematic))
                    {
                        cinematic.StopCinematic(c.worldClient, c.events, c.viewers, c.worldStateRo.GetWorldBoardDBRo(), c.audioRequest, c.vfxRequest);
                    }
                });
            };
        }

        private void HandleEventAdjustWorldScreenUIVisibility(EventAdjustWorldScreenUIVisibility ev, bool wasQueued, Components comps)
        {
            WorldScreenVisual visual = GetVisualSpecific();
            if (visual != null)
            {
                visual.ToggleDebugVisibility(ev.ToggleType, ev.EnableUI);
            }
        }
    }
}
