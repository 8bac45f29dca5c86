/*
 * Shows the run start details once, for either a ranked run or a daily challenge. Initialization
 * subscribes to the close event and marks the screen as must-close. The first update with a ready
 * visual reads the world generation data and fills the visual, and hasBeenShown then stops any
 * further filling. Closing goes through an event: the visual's close callback raises it, and the
 * handler fades out, unloads the scene, destroys the screen and removes the gamepad layer added
 * after the intro.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix
{
	[ScreenName(ScreenName.RunStart)]
	public sealed class RunStartScreen : BaseScreen<RunStartScreenVisual, RunStartScreen.Components>
	{
		public sealed class Components : BaseScreen<RunStartScreenVisual, Components>.Components
		{
			public WorldGenerationDB.IReadonly worldGenerationDbRo;
			public AssetLibrary assetLibrary;
			public ClientAssetDB clientAssetDb;
			public WorldClient worldClient;
			public PartySystem.State.IReadonly partySystemStateRo;
			public WorldState.IReadonly worldStateRo;

			public override void InitInternal(ClientApplicationState appState, GameState gameState)
			{
				worldGenerationDbRo = appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo();
				assetLibrary = appState.AssetLibrary;
				clientAssetDb = appState.ClientAssetDB;
                worldClient = appState.WorldClient;
				partySystemStateRo = appState.GetPartyRo();
				worldStateRo = worldClient.GetWorldStateRo();
			}

			/// <summary>
			/// Drops only the two world state references; the other cached references stay set.
			/// </summary>
			public override void DeinitInternal()
			{
				worldGenerationDbRo = null;
				worldStateRo = null;
			}
		}

		private bool hasBeenShown = false;
		protected override SystemId EventSystemId => SystemId.RunStartScreen;

		public override ScreenName GetScreenName()
		{
			return ScreenName.RunStart;
		}

		public override string GetVisualSceneToLoad()
		{
			return "RunStart";
		}

		public override string GetVisualResourceName()
		{
			return "RunStartScreenVisual";
		}

		public override bool DoesBlockInteractions()
		{
			return IsOpen();
		}

		protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
		{
			EventHandlers.Subscribe<EcsEventSystem.EventCloseRunStartScreen>(comps.events, HandleEventCloseRunStartScreen);
			screenStateHelper.SetMustClose();
			// When a run is being resumed the screen counts as already shown, so the update never
			// fills it.
			hasBeenShown = comps.worldClient.GetIsResumingRun();
		}

		protected override void OnRegisterVisual(RunStartScreenVisual visual, Components comps)
		{
			visual.OnCloseSelected = () =>
			{
				comps.events.AddEvent(EcsEventSystem.EventCloseRunStartScreen.Create());
			};

			visual.Initialize(comps.networkRo.LocalEntityHandleInWorld, comps.clientAssetDb, comps.events.GetEventDB(), comps.localizationRo);

			// Gamepad UI focus is added only after the intro animation finishes, through a queued
			// callback.
			visual.OnIntroAnimationCompleted = () =>
			{
				AddCallback((comps) =>
				{
					comps.events.AddEvent(EcsEventSystem.EventGamepadUILayerAdded.Create(GetScreenName()));
				});
			};
		}

		protected override void UpdateInternalWithVisual(RunStartScreenVisual visual, Components comps)
		{
			// Nothing is filled until the standard update reports the visual as ready.
			if (!StandardUpdateWithVisual(visual, comps))
			{
				return;
			}
			if (!hasBeenShown)
			{
				WorldGenerationDB.IReadonly worldGenDB = comps.worldGenerationDbRo;

				if (worldGenDB.GetIsRankedRun())
				{
					int runDifficultyLevel = worldGenDB.GetRunDifficultyLevel();
					// The run difficulty level selects the tier data, and the stored guid selects
					// the challenge data.
					DifficultyTierData currentDifficultyTierData = DifficultyHelper.GetDifficultyTierData(comps.assetLibrary.GetOrLoadGlobalGameData(), runDifficultyLevel, out var actualDiffTier);
					ChallengeRunData currentChallengeRunData = DifficultyHelper.GetChallengeRunData(worldGenDB.GetChallengeRunDataGuid(), comps.assetLibrary);

					visual.SetRankedRun(currentDifficultyTierData, currentChallengeRunData, comps.worldStateRo, comps.assetLibrary);
				}
				else if (worldGenDB.GetIsDailyChallenge())
				{
					if (worldGenDB.TryGetCurrentDailyChallenge(out var runDailyChallenge))
					{
						ActiveDailyChallengeWrapper dailyChallengeWrapper = new ActiveDailyChallengeWrapper(comps.networkRo.LocalEntityHandleInWorld, runDailyChallenge, comps.worldStateRo,
							comps.partySystemStateRo, comps.assetLibrary);
						visual.SetDailyChallenge(dailyChallengeWrapper, comps.worldStateRo, comps.assetLibrary);
					}
				}
				else
				{
					Log.Error(LogGroups.UI, $"Trying to show the RunStartScreen, but cannot because it's not a ranked run or a daily challenge.");
				}
				// Set even when nothing was shown, so a failed daily lookup or an unsupported run
				// type is not retried every frame.
				hasBeenShown = true;
			}
		}

		private void HandleEventCloseRunStartScreen(EcsEventSystem.EventCloseRunStartScreen ev, bool wasQueued, Components comps)
		{
			// The scene unload, screen destroy and gamepad layer removal are queued only after the
			// fade completes.
			DoFadeTransitionToCloseScreen(comps, (comps) =>
			{
				comps.events.AddEvent(EcsEventSystem.EventUnloadScene.Create(GetVisualSceneToLoad()));
				comps.events.AddEvent(EcsEventSystem.EventScreenDestroy.Create(GetScreenName()));
				comps.events.AddEvent(EcsEventSystem.EventGamepadUILayerRemoved.Create());
			});
		}
	}
}
