/*
 * Runs the credits screen by linking its visual to the event system. When the visual registers,
 * its playback callbacks are set to queue a play-music event and a return to the main menu. The
 * visual is then given skip-hold thresholds from client-only game data and starts its video at the
 * player's background-music volume.
 */
using FixedPointy;
using FMODUnity;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;

namespace LansaLix
{
    [ScreenName(ScreenName.Credits)]
    public sealed class CreditsScreen : BaseScreen<CreditsScreenVisual, CreditsScreen.Components>
    {
        public sealed class Components : BaseScreen<CreditsScreenVisual, CreditsScreen.Components>.Components
        {
            public PreferencesSystem.State.IReadonly preferencesRo;
            public ClientOnlyPropertiesData clientOnlyPropertiesData;

            /// <summary>
            /// Fills the two fields that OnRegisterVisual reads, so this must run before the visual
            /// registers or those reads fail on null.
            /// </summary>
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                preferencesRo = appState.GetPreferencesRo();
                clientOnlyPropertiesData = appState.AssetLibrary.GetOrLoadGlobalGameData().GetClientOnlyPropertiesData();
            }
        }

        public override ScreenName GetScreenName()
        {
            return ScreenName.Credits;
        }

        public override string GetVisualSceneToLoad()
        {
            return CreditsScreenVisual.SceneName;
        }

        public override string GetVisualResourceName()
        {
            return CreditsScreenVisual.ResourceName;
        }

        protected override void OnRegisterVisual(CreditsScreenVisual visual, Components comps)
        {
            // Ending the credits, by reaching the video's end or by skipping, always queues a
            // switch to the main menu game state with no parameters.
            visual.OnPlaybackEnded = () =>
            {
                AddCallback(components =>
                {
                    components.events.AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.MainMenu, GameStateParamsNone.ImmutableInst)));
                });
            };

            // Passes on the music event reference chosen on the visual, so the music asset is set
            // in the visual rather than in this screen.
            visual.OnPlaybackStarted = (musicEvent) =>
            {
                AddCallback(components =>
                {
                    components.events.AddEvent(EventPlayMusic.Create(musicEvent));
                });
            };
            // The thresholds are stored as fixed-point values and converted to float for the
            // visual. Both callbacks must be assigned before the next line, because PlayVideo
            // raises OnPlaybackStarted straight away.
            visual.Initialize(comps.clientOnlyPropertiesData.SkipCinematicHoldThreshold.ToFloat(), comps.clientOnlyPropertiesData.SkipCinematicMinimumHoldThreshold.ToFloat());
            visual.PlayVideo(comps.preferencesRo.BgmVolume);
        }
    }
}
