/*
 * Client-side controller for the sea breach screen: it reacts to world events for the local player
 * and keeps the current sea breach interactable, its data and the handles of its choice
 * interactables. It pushes that state into SeaBreachScreenVisual. Open events replace the stored
 * state and show the container; interaction and player-record events rebuild the choice states
 * from the world and refresh the visual; close events hide it. A choice picked in the visual
 * becomes a world command and an analytics event, and leaving raises the close event that this
 * same screen then handles.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;

namespace LansaLix
{
	[ScreenName(ScreenName.SeaBreach)]
	public sealed class SeaBreachScreen : BaseScreen<SeaBreachScreenVisual, SeaBreachScreen.Components>
	{
		/// <summary>
		/// Stays InvalidEntity until an open event arrives; the refresh handlers check IsValid on
		/// it before rebuilding choice states.
		/// </summary>
		EntityHandle seaBreachInteractableHandle = EntityHandle.InvalidEntity;
		InteractableData seaBreachInteractableData;
		SeaBreachEventData seaBreachEventData;

		/// <summary>
		/// Holds the choice handles from the last open event and decides whether an interaction
		/// change concerns this screen.
		/// </summary>
		readonly List<EntityHandle> eventChoiceInteractableHandles = new();

		public sealed class Components : BaseScreen<SeaBreachScreenVisual, Components>.Components
		{
			public WorldState.IReadonly worldStateRo;
			public SharedDataLoader.AssetLibrary assetLibrary;
			public WorldClient worldClient;
			public ClientAssetDB clientAssetDb;
			public InteractableDB.IReadonly interactableDBRo;

			public override void InitInternal(ClientApplicationState appState, GameState gameState)
			{
				this.worldStateRo = appState.WorldClient.GetWorldStateRo();
				this.assetLibrary = appState.AssetLibrary;
				this.worldClient = appState.WorldClient;
				this.clientAssetDb = appState.ClientAssetDB;
				this.interactableDBRo = worldClient.GetWorldStateRo().GetInteractableDBRo();
			}
		}

		protected override SystemId EventSystemId => SystemId.SeaBreachScreen;
		public override ScreenName GetScreenName() => ScreenName.SeaBreach;
		public override string GetVisualResourceName() => "SeaBreachScreenVisual";

		/// <summary>
		/// Set true by the close handler and false by the open handler, but only when a visual
		/// exists.
		/// </summary>
		public bool IsClosing
		{
			get;
			private set;
		}

		/// <summary>
		/// Every handler below first filters on the local player, so events for other players are
		/// ignored.
		/// </summary>
		protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
		{
			// Event Handlers
			EventHandlers.Subscribe<EventOpenSeaBreachScreen>(comps.events, HandleEventOpenSeaBreachScreen, true, false, LogType.Debug);
			EventHandlers.Subscribe<EventCloseSeaBreachScreen>(comps.events, HandleEventCloseSeaBreachScreen, true, false, LogType.Debug);
			EventHandlers.Subscribe<EventOnEntityInteractionStateChange>(comps.events, HandleEventOnEntityInteractionStateChange, true, false, LogType.Debug);
			EventHandlers.Subscribe<EventOnPlayerRecordUpdated>(comps.events, HandleEventOnPlayerRecordUpdated, true, false, LogType.Debug);
			EventHandlers.Subscribe<EventOnSeaBreachFeedback>(comps.events, HandleEventOnSeaBreachFeedback, true, false, LogType.Debug);

			screenStateHelper.SetMustClose();
		}

		protected override void OnRegisterVisual(SeaBreachScreenVisual visual, Components comps)
		{
			// The visual supplies both handles with each choice, and the command uses these rather
			// than the stored fields.
			visual.OnEventSelected = (seaBreachInteractableHandle, eventChoiceInteractableHandle, eventChoice) =>
			{
				AddCallback(comps =>
				{
					screenStateHelper.Lock(visual);

					// The description is replaced only when the choice carries a non-empty updated
					// key.
					if (!eventChoice.UpdatedEventDescriptionKey.IsLocKeyNullOrEmpty())
					{
						visual.UpdateDescription(eventChoice.UpdatedEventDescriptionKey, comps.localizationRo);
					}

					comps.worldClient.BufferWorldCommand(new WorldCommandSeaBreachEventTriggered(
						setPlayerUnitHandle: comps.networkRo.LocalEntityHandle,
						setSeaBreachInteractableHandle: seaBreachInteractableHandle,
						setEventChoiceInteractableHandle: eventChoiceInteractableHandle
					));

					// Analytics uses the stored interactable data, not anything passed from the
					// visual.
					AnalyticsTrackSeaBreachEventTriggered(seaBreachInteractableData, eventChoice, comps);
				});
			};

			// Leaving does not hide anything directly: it raises EventCloseSeaBreachScreen, which
			// HandleEventCloseSeaBreachScreen then processes like any other close.
			visual.OnLeaveSelected = () =>
			{
				AddCallback(comps =>
				{
					comps.events.AddEvent(EventCloseSeaBreachScreen.Create(comps.networkRo.LocalEntityHandleInWorld));
				});
			};

			visual.Initialize(comps.networkRo.LocalEntityHandleInWorld, comps.clientAssetDb, comps.events.GetEventDB());
		}

		protected override bool UseStandardUpdateWithVisual => true;

		void HandleEventOpenSeaBreachScreen(EventOpenSeaBreachScreen ev, bool wasQueued, Components comps)
		{
			var localPlayerEntityHandle = comps.networkRo.LocalEntityHandleInWorld;
			if (localPlayerEntityHandle.IsInvalid)  { return; }
			var stateChange = ev.WorldStateChange;
			if(localPlayerEntityHandle != stateChange.PlayerUnitHandle)  { return; }
			// This is computed before the fields are overwritten. The event counts as new when
			// either the interactable handle or the event data's Guid differs from what is stored,
			// and the result becomes isFirstTimeOpened for the visual.
			var isNewSeaBreachEvent = this.seaBreachInteractableHandle != stateChange.SeaBreachInteractableHandle || this.seaBreachEventData.Guid != stateChange.SeaBreachEventData.Guid;
			this.seaBreachInteractableHandle = stateChange.SeaBreachInteractableHandle;
			this.seaBreachInteractableData = stateChange.SeaBreachInteractableData;
			this.seaBreachEventData = stateChange.SeaBreachEventData;
			// The list is rebuilt from scratch so that choices from an earlier event are no longer
			// matched.
			this.eventChoiceInteractableHandles.Clear();
			foreach (var active in stateChange.EventChoiceStates)
			{
				this.eventChoiceInteractableHandles.Add(active.EventChoiceInteractableHandle);
			}
			UpdateVisual(localPlayerEntityHandle, stateChange.EventChoiceStates, isNewSeaBreachEvent, comps.localizationRo, comps.interactableDBRo);

			var visual = GetVisualSpecific();
			// Without a visual, the state is still stored, but no sound, ambience or container
			// change happens and IsClosing is left untouched.
			if (visual != null)
			{
				IsClosing = false;
				comps.events.AddEvent(EventPlaySound.Create(visual.OnOpenScreenSfx));
				comps.audioRequest.PlayAmbiance(visual.AmbientSound.Guid);
				visual.SetContainerActive(true);

				comps.events.AddEvent(EventGamepadRequestDefaultLayerAdded.Create(GamepadUILayerLocation.NONE));
			}
		}

		void HandleEventCloseSeaBreachScreen(EventCloseSeaBreachScreen ev, bool wasQueued, Components comps)
		{
			var localPlayerEntityHandle = comps.networkRo.LocalEntityHandleInWorld;
			if (localPlayerEntityHandle.IsInvalid)  { return; }
			if (localPlayerEntityHandle != ev.UnitHandle) { return; }
			
			var visual = GetVisualSpecific();
			if (visual != null)
			{
				IsClosing = true;

				// This is the counterpart of the PlayAmbiance call in the open handler.
				comps.audioRequest.StartAmbience();
				// The stored handles are not reset here, so later interaction and record events
				// can still refresh the visual while it is hidden.
				screenStateHelper.Lock(visual);
				visual.SetContainerActive(false);
			}
		}

		void HandleEventOnEntityInteractionStateChange(EventOnEntityInteractionStateChange ev, bool wasQueued, Components comps)
		{
			var localPlayerEntityHandle = comps.networkRo.LocalEntityHandleInWorld;
			var stateChange = ev.WorldStateChange;
			if (localPlayerEntityHandle.IsInvalid)  { return; }
			if(localPlayerEntityHandle != stateChange.EntityHandleInstigator) { return; }
			// Only events whose prediction flow type counts as real are used.
			if (!ev.PredictionFlowType.IsRealAny()) { return; }

			if (seaBreachInteractableHandle.IsValid) {
				// The visual is refreshed only when the changed entity is the sea breach itself or
				// one of its listed choices.
				if (stateChange.EntityHandle == seaBreachInteractableHandle || eventChoiceInteractableHandles.Contains(stateChange.EntityHandle))
				{
					GetCurrentEventChoiceStatesAndUpdateVisual(localPlayerEntityHandle, comps);
				}
			}
		}
		
		void HandleEventOnPlayerRecordUpdated(EventOnPlayerRecordUpdated ev, bool wasQueued, Components comps)
		{
			var localPlayerEntityHandle = comps.networkRo.LocalEntityHandleInWorld;
			var stateChange = ev.WorldStateChange;
			if (localPlayerEntityHandle.IsInvalid)  { return; }
			if(localPlayerEntityHandle != stateChange.PlayerUnitHandle) { return; }
			
			// Any record update for the local player triggers a refresh once a sea breach has been
			// opened, because the choice states are recomputed from the world.
			if (seaBreachInteractableHandle.IsValid) {
				GetCurrentEventChoiceStatesAndUpdateVisual(localPlayerEntityHandle, comps);
			}
		}

		void HandleEventOnSeaBreachFeedback(EventOnSeaBreachFeedback ev, bool wasQueued, Components comps)
		{
			var localPlayerEntityHandle = comps.networkRo.LocalEntityHandleInWorld;
			var stateChange = ev.WorldStateChange;
			if (localPlayerEntityHandle.IsInvalid)  { return; }
			if(localPlayerEntityHandle != stateChange.PlayerHandle) { return; }

			var visual = GetVisualSpecific();
			if (visual != null)
			{
				// The message is localized here, so the visual receives the final text.
				visual.ShowFeedback(stateChange.InteractableHandle, comps.localizationRo.Localize(stateChange.MessageKey));
			}
		}

		void GetCurrentEventChoiceStatesAndUpdateVisual(EntityHandle localPlayerUnitHandle, Components comps)
		{
			// The pooled list holds the recomputed choice states and goes back to the pool when
			// the using block ends.
			using (GenericPools.GetList(out var eventChoiceStates, SeaBreachHelper.GetSeaBreachEventChoiceStates(
				playerUnitHandle: localPlayerUnitHandle,
				seaBreachInteractableHandle: seaBreachInteractableHandle,
				worldEngineRo: comps.worldClient.GetWorldEngineRo(),
				worldStateRo: comps.worldStateRo,
				assetLibrary: comps.assetLibrary
			)))
			{
				// Passes false, so a refresh is never treated as a first opening.
				UpdateVisual(localPlayerUnitHandle, eventChoiceStates, false, comps.localizationRo, comps.interactableDBRo);
			}
		}

		void UpdateVisual(EntityHandle localPlayerUnitHandle, IReadOnlyCollection<SeaBreachEventChoiceState> updatedEventChoiceStates, bool isFirstTimeOpened, LocalizationSystem.State.IReadonly localizationRo, InteractableDB.IReadonly interactableDBRo)
		{
			var visual = GetVisualSpecific();
			if (visual == null)
			{
				return;
			}
			visual.Set(localPlayerUnitHandle, seaBreachInteractableHandle, seaBreachInteractableData, seaBreachEventData, updatedEventChoiceStates, isFirstTimeOpened, localizationRo, interactableDBRo);
		}

		void AnalyticsTrackSeaBreachEventTriggered(InteractableData seaBreachInteractableData, SeaBreachEventChoice seaBreachEventChoice, Components comps)
		{
			// A null choice produces neither an analytics event nor a log line.
			if (seaBreachEventChoice == null) { return; }
			// The lookup's result is ignored, and characterClassGuid keeps whatever the out
			// parameter was set to.
			comps.worldStateRo.GetCharacterClassDBRo().TryGetCharacterClassDataId(comps.networkRo.LocalEntityHandleInWorld, out var characterClassGuid);

			// encounterGuid falls back to an empty string when no interactable data is stored.
			Analytics.Track(new AnalyticsTracking.AnalyticsEvent.SeaBreachEventChoiceTriggeredEvent
			{
				isRanked = comps.worldStateRo.GetWorldGenerationDBRo().GetIsRankedRun(),
				difficultyTier = DifficultyHelper.GetTierLevel(comps.assetLibrary.GetOrLoadGlobalGameData(), comps.worldStateRo.GetWorldGenerationDBRo().GetRunDifficultyLevel()),
				runType = WorldGenerationHelper.GetRunType(comps.worldStateRo.GetWorldGenerationDBRo()).ToString(),
				characterClassGuid = characterClassGuid, 
				encounterGuid = seaBreachInteractableData?.Guid ?? string.Empty,
				selectedOption = seaBreachEventChoice.ChoiceInteractableReference.Guid
			}, comps.analyticsIdentity);

			Log.Info(LogGroups.Gameflow, $"Sea breach choice {seaBreachInteractableData?.Guid}, {seaBreachEventChoice.ChoiceInteractableReference.Guid}", LogOptions.Summary);
		}
	}
}
