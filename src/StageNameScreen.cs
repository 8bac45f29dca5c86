/*
 * Shows the stage name banner after a loading fade-out that belongs to a game state transition.
 * The components cache the world generation data, the asset library and the world client.
 * InitializeInternal subscribes to the fade-out event and records whether a run is being resumed,
 * and each update handles the subscribed events. When the fade-out arrives, the stage guid is
 * looked up in the asset library and the stage's name key is given to the visual, except on the
 * first eligible fade-out of a resumed run.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LogType = LansaLix.Logging.LogType;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.Video;

namespace LansaLix
{
	[ScreenName(LansaLix.ScreenName.StageName)]
	public sealed class StageNameScreen : BaseScreen<StageNameScreenVisual, StageNameScreen.Components>
	{
		public sealed class Components : BaseScreen<StageNameScreenVisual, Components>.Components
		{
			public WorldGenerationDB.IReadonly worldGenerationDbRo;

			public AssetLibrary assetLibrary;

			public WorldClient worldClient;

			public override void InitInternal(ClientApplicationState appState, LansaLix.GameState gameState)
			{
				worldGenerationDbRo = appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo();
				assetLibrary = appState.AssetLibrary;
				worldClient = appState.WorldClient;
			}

			/// <summary>
			/// Only the world generation reference is cleared here. The asset library and world
			/// client references remain.
			/// </summary>
			public override void DeinitInternal()
			{
				worldGenerationDbRo = null;
			}
		}

		/// <summary>
		/// Read once at initialization. ShowStageName clears it the first time it gets past the
		/// visual and local entity checks, so a resumed run skips exactly one banner.
		/// </summary>
		private bool isResumingRun;

		protected override SystemId EventSystemId => SystemId.StageNameScreen;

		public override ScreenName GetScreenName()
		{
			return LansaLix.ScreenName.StageName;
		}

		public override string GetVisualResourceName()
		{
			return "StageNameScreenVisual";
		}

		public override bool DoesBlockInteractions()
		{
			return false;
		}

		protected override void OnRegisterVisual(StageNameScreenVisual visual, Components comps)
		{
			visual.Initialize();
		}

		protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
		{
			EventHandlers.Subscribe<EventLoadingFadeOutComplete>(comps.events, HandleEventLoadingFadeOutComplete, queueable: true, loggable: false, LansaLix.Logging.LogType.Debug);
			isResumingRun = comps.worldClient.GetIsResumingRun();
		}

		protected override void UpdateInternalWithVisual(StageNameScreenVisual visual, Components comps)
		{
			// The fade-out subscription is queueable, and its handler runs from here during the
			// screen update.
			EventHandlers.HandleEvents(comps.events, comps);
		}

		private void HandleEventLoadingFadeOutComplete(EventLoadingFadeOutComplete ev, bool wasQueued, Components comps)
		{
			// Fade-outs without the GameStateTransition tag are ignored.
			if (!ev.Tags.HasFlag(LoadingScreen.Tags.GameStateTransition))
			{
				return;
			}
			ShowStageName(comps);
		}

		private void ShowStageName(Components comps)
		{
			StageNameScreenVisual visualSpecific = GetVisualSpecific();
			// With no visual, or no valid local entity, nothing happens and the resume skip is
			// kept for a later fade-out.
			if (!(visualSpecific == null))
			{
				EntityHandle localEntityHandleInWorld = comps.networkRo.LocalEntityHandleInWorld;
				if (!localEntityHandleInWorld.IsInvalid)
				{
					if (isResumingRun)
					{
						isResumingRun = false;
						return;
					}
					string stageGuid = comps.worldGenerationDbRo.GetStageGuid();
					// Nothing is shown when the stage guid is empty or not found in the asset
					// library. A stage that has no name key only logs a warning.
					if (!string.IsNullOrEmpty(stageGuid) && comps.assetLibrary.TryGetData<Stage>(stageGuid, out var data))
					{
						if (!data.NameKey.IsLocKeyNullOrEmpty())
						{
							visualSpecific.Set(data.NameKey);
						}
						else
						{
							Log.Warning(LogGroups.UI, $"{data} does not specify a stage name.");
						}
					}
				}
			}
		}
	}
}
