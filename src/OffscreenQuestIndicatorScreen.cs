/*
 * Shows on-screen arrows pointing toward entities that have a quest to turn in, accept or interact
 * with. The screen class subscribes to world events. Quest-visibility updates assign or release an
 * indicator for the target entity, unit and interactable removals release it, and opening or
 * closing several other screens hides or shows the visual. Each update hides the canvas while the
 * local unit is in a combat zone, a cinematic plays or narrative stage mode is on, and then runs
 * the queued events. The visual keeps a pool of indicators where an invalid handle marks a free
 * slot. In LateUpdate each tracked indicator is projected to the screen, faded by how far it sits
 * past the screen edge, pointed, and clamped to a radius around the centre.
 */
using UnityEngine;

namespace LansaLix
{
	#region Screen Setup
	[ScreenName(ScreenName.OffscreenQuestIndicator)]
	public class OffscreenQuestIndicatorScreen : BaseScreen<OffscreenQuestIndicatorScreenVisual, OffscreenQuestIndicatorScreen.Components>
	{
		protected override SystemId EventSystemId => SystemId.OffscreenQuestIndicatorScreen;

		public override ScreenName GetScreenName()
		{
			return ScreenName.OffscreenQuestIndicator;
		}

		public override string GetVisualResourceName()
		{
			return OffscreenQuestIndicatorScreenVisual.ResourceName;
		}

		public override bool DoesBlockInteractions()
		{
			return false;
		}

		/// <summary>
		/// Holds world-state read views and app services taken from the app state at init.
		/// DeinitInternal drops only the three world-state views.
		/// </summary>
		public sealed class Components : BaseScreen<OffscreenQuestIndicatorScreenVisual, OffscreenQuestIndicatorScreen.Components>.Components
		{
			public Ares.QuestDB.IReadonly questDbRo;
			public Ares.InteractableDB.IReadonly interactableDbRo;
			public AppViewersDB viewers;
			public Ares.UnitCombatDB.IReadonly unitCombatDbRo;
			public SharedDataLoader.AssetLibrary assetLibrary;
			public VisualEffectsSystem.State.IFxRequest vfxRequest;

			public override void InitInternal(ClientApplicationState appState, GameState gameState)
			{
				questDbRo = appState.WorldClient.GetWorldStateRo().GetQuestDBRo();
				interactableDbRo = appState.WorldClient.GetWorldStateRo().GetInteractableDBRo();
				viewers = appState.AppViewersDB;
				unitCombatDbRo = appState.WorldClient.GetWorldStateRo().GetUnitCombatDBRo();
				assetLibrary = appState.AssetLibrary;
				vfxRequest = appState.GetVisualEffectsStateRequest();
			}

			public override void DeinitInternal()
			{
				questDbRo = null;
				interactableDbRo = null;
				unitCombatDbRo = null;
			}
		}

		protected override void InitializeInternal(OffscreenQuestIndicatorScreen.Components comps, IScreenOpenParams screenParams = null)
		{
			// Handlers are registered on comps.events and run when HandleEvents is called in
			// UpdateInternalWithVisual. Each open event hides the visual and its matching close
			// event shows it again.
			EventHandlers.Subscribe<EcsEventSystem.EventOnUnitRemoved>(comps.events, HandleOnUnitRemoved);
			EventHandlers.Subscribe<EcsEventSystem.EventOnInteractableRemoved>(comps.events, HandleOnInteractableRemoved);
			EventHandlers.Subscribe<EcsEventSystem.EventUpdateQuestAndDialogueVisibility>(comps.events, HandleUpdateQuestAndDialogueVisibility);
			EventHandlers.Subscribe<EcsEventSystem.EventOpenNpcDialogueScreen>(comps.events, HandleGenericEventHide);
			EventHandlers.Subscribe<EcsEventSystem.EventCloseNpcDialogueScreen>(comps.events, HandleGenericEventShow);
			EventHandlers.Subscribe<EcsEventSystem.EventOpenEmotePlayScreen>(comps.events, HandleGenericEventHide);
			EventHandlers.Subscribe<EcsEventSystem.EventCloseEmotePlayScreen>(comps.events, HandleGenericEventShow);
			EventHandlers.Subscribe<EcsEventSystem.EventOpenUpgradeDraftScreen>(comps.events, HandleGenericEventHide);
			EventHandlers.Subscribe<EcsEventSystem.EventCloseUpgradeDraftScreen>(comps.events, HandleGenericEventShow);
			EventHandlers.Subscribe<EcsEventSystem.EventOpenSeaBreachScreen>(comps.events, HandleGenericEventHide);
			EventHandlers.Subscribe<EcsEventSystem.EventCloseSeaBreachScreen>(comps.events, HandleGenericEventShow);
			EventHandlers.Subscribe<EcsEventSystem.EventOpenPauseScreen>(comps.events, HandleGenericEventHide);
			EventHandlers.Subscribe<EcsEventSystem.EventClosePauseScreen>(comps.events, HandleGenericEventShow);
		}

		protected override void UpdateInternalWithVisual(OffscreenQuestIndicatorScreenVisual visual, OffscreenQuestIndicatorScreen.Components comps)
		{
			var localUnitHandle = comps.networkRo.LocalEntityHandleInWorld;
			// With no local unit in the world, the method returns before HandleEvents, so no
			// events are handled that frame.
			if (localUnitHandle.IsInvalid)
			{
				return;
			}

			// Hide quest indicator in combat
			bool inCombat = false;
			// The entity check comes before the combat-zone lookup. A valid combat-zone handle
			// means the local unit is in combat.
			if (comps.unitCombatDbRo.GetHasEntity(localUnitHandle))
			{
				if (comps.unitCombatDbRo.GetCombatZoneEntityHandle(localUnitHandle).IsValid)
				{
					inCombat = true;
				}
			}

			// inCombat also covers a playing cinematic and narrative stage mode. Any of the three
			// reasons hides the indicators.
			if (comps.vfxRequest.IsCinematicPlaying(comps.viewers))
			{
				inCombat = true;
			}
			if (comps.vfxRequest.InNarrativeStageMode)
			{
				inCombat = true;
			}

			// The canvas alpha is recomputed every update, so the indicators come back as soon as
			// all three conditions clear.
			visual.SetInvis(inCombat);

			EventHandlers.HandleEvents(comps.events, comps, false);
		}

		protected override void OnRegisterVisual(OffscreenQuestIndicatorScreenVisual visual, Components comps)
		{
			visual.Initialize(comps.viewers);
		}

		/// <summary>
		/// Releases any indicator tracking the removed entity. If no visual is registered yet, the
		/// event is ignored.
		/// </summary>
		private void HandleOnUnitRemoved(EcsEventSystem.EventOnUnitRemoved ev, bool wasQueued, Components comps)
		{
			var visual = GetVisualSpecific();
			if (visual != null)
			{
				visual.UntrackEntity(ev.WorldStateChange.EntityHandle);
			}
		}

		private void HandleOnInteractableRemoved(EcsEventSystem.EventOnInteractableRemoved ev, bool wasQueued, Components comps)
		{
			var visual = GetVisualSpecific();
			if (visual != null)
			{
				visual.UntrackEntity(ev.WorldStateChange.EntityHandle);
			}
		}

		/// <summary>
		/// Precedence is turn-in, then accept, then awaiting interaction, then special dialogue.
		/// For example, an event with both an accept and an awaiting-interaction quest yields
		/// QuestAvailable, with the seasonal flag taken from the accept quest. Special dialogue
		/// reuses the awaiting-interaction state with seasonalQuest left false. With nothing set
		/// the state stays None, which releases the entity's indicator.
		/// </summary>
		private void HandleUpdateQuestAndDialogueVisibility(EcsEventSystem.EventUpdateQuestAndDialogueVisibility ev, bool wasQueued, Components comps)
		{
			var visual = GetVisualSpecific();
			bool seasonalQuest = false;

			if (visual != null)
			{
				InteractableQuestDisplay.QuestState questState = InteractableQuestDisplay.QuestState.None;

				// You can only activate one at a time, so there should not be a condition where we have both QuestReadyToAccept and QuestReadyToTurnIn set.
				if (ev.QuestReadyToTurnIn != null)
				{
					questState = InteractableQuestDisplay.QuestState.QuestCanBeTurnedIn;
					seasonalQuest = Ares.QuestHelper.ShouldQuestUseSeasonalUI(ev.QuestReadyToTurnIn, comps.assetLibrary);
				}
				else if (ev.QuestReadyToAccept != null)
				{
					questState = InteractableQuestDisplay.QuestState.QuestAvailable;
					seasonalQuest = Ares.QuestHelper.ShouldQuestUseSeasonalUI(ev.QuestReadyToAccept, comps.assetLibrary);
				}
				else if (ev.QuestAwaitingInteraction != null)
				{
					questState = InteractableQuestDisplay.QuestState.QuestObjectiveAwaitingInteraction;
					seasonalQuest = Ares.QuestHelper.ShouldQuestUseSeasonalUI(ev.QuestAwaitingInteraction, comps.assetLibrary);
				}
				else if (ev.SpecialDialogueAvailable)
				{
					questState = InteractableQuestDisplay.QuestState.QuestObjectiveAwaitingInteraction;
				}

				visual.UpdateQuestVisibilityForEntity(ev.TargetEntityHandle, questState, seasonalQuest);
			}
		}

		private void HandleGenericEventHide(EcsEventSystem.Event ev, bool wasQueued, Components comps)
		{
			var visual = GetVisualSpecific();
			if (visual != null)
			{
				visual.SetVisible(false);
			}
		}

		private void HandleGenericEventShow(EcsEventSystem.Event ev, bool wasQueued, Components comps)
		{
			var visual = GetVisualSpecific();
			if (visual != null)
			{
				visual.SetVisible(true);
			}
		}
	}
	#endregion

	public class OffscreenQuestIndicatorScreenVisual : BaseScreenVisual
	{
		public const string ResourceName = "OffscreenQuestIndicatorScreenVisual";

		/// <summary>
		/// maxRadius limits how far, in screen pixels, an indicator's local position may sit from
		/// the screen centre. indicatorFadeDistance is the pixel band used for fading.
		/// </summary>
		[SerializeField] private float maxRadius = 250f;
		[SerializeField] private float indicatorFadeDistance = 50f;
		[SerializeField] private OffscreenQuestIndicator questIndicatorPrefab;
		[SerializeField] private CanvasGroup canvasGroup;
		[SerializeField, Range(0, 100)] private int defaultInstanceCount = 10;
		private AppViewersDB viewers;
		private PrefabPoolingHelper<OffscreenQuestIndicator> offscreenQuestIndicatorPoolingHelper;

		public override string GetResourceName()
		{
			return ResourceName;
		}

		public void Initialize(AppViewersDB setViewers)
		{
			viewers = setViewers;
			// The pool is created once, so calling Initialize again keeps the existing instances.
			if (offscreenQuestIndicatorPoolingHelper == null)
			{
				offscreenQuestIndicatorPoolingHelper = new PrefabPoolingHelper<OffscreenQuestIndicator>(questIndicatorPrefab);
			}

			// When the pool is short, this adds a full defaultInstanceCount rather than the
			// shortfall: with 3 instances and a count of 10, the pool ends with 13.
			if (offscreenQuestIndicatorPoolingHelper.GetNumInstances() < defaultInstanceCount)
			{
				for (int i = 0; i < defaultInstanceCount; ++i)
				{
					OffscreenQuestIndicator questIndicator = offscreenQuestIndicatorPoolingHelper.InstantiateNew(transform);
					questIndicator.Clear();
				}
			}

			// Clear is the call this class uses to release indicators. Initialize therefore leaves
			// every pooled indicator untracked.
			Clear();
		}

		public void Clear()
		{
			foreach (OffscreenQuestIndicator offscreenQuestIndicator in offscreenQuestIndicatorPoolingHelper.GetInstances())
			{
				offscreenQuestIndicator.Clear();
			}
		}

		public void UntrackEntity(Ares.EntityHandle entityHandle)
		{
			// Every instance is checked rather than stopping at the first match, so every
			// indicator tracking the handle is released.
			foreach (OffscreenQuestIndicator offscreenQuestIndicator in offscreenQuestIndicatorPoolingHelper.GetInstances())
			{
				if(offscreenQuestIndicator.EntityHandle == entityHandle)
				{
					offscreenQuestIndicator.Clear();
				}
			}
		}

		public void UpdateQuestVisibilityForEntity(Ares.EntityHandle entityHandle, InteractableQuestDisplay.QuestState questState, bool seasonalQuest)
		{
			// Invalid handles are ignored outright, without touching any indicator.
			if (entityHandle.IsInvalid)
			{
				return;
			}
			else if (questState != InteractableQuestDisplay.QuestState.None)
			{
				var questIndicator = FindOrCreateQuestIndicator(entityHandle);
				// Set and SetArrowType run on every event, so a reused indicator picks up a change
				// in the seasonal flag.
				questIndicator.Set(entityHandle);
				questIndicator.SetArrowType(seasonalQuest);
			}
			else
			{
				UntrackEntity(entityHandle);
			}
		}

		/// <summary>
		/// The search has three steps: an indicator already on the entity, then a free one, then a
		/// new instance. With all 10 pooled indicators tracking entities, a new entity makes an
		/// 11th instance.
		/// </summary>
		private OffscreenQuestIndicator FindOrCreateQuestIndicator(Ares.EntityHandle entityHandle)
		{
			foreach (OffscreenQuestIndicator offscreenQuestIndicator in offscreenQuestIndicatorPoolingHelper.GetInstances())
			{
				// Reuses an existing match for the same entity before any free slot (invalid
				// handle), so one entity is tracked by a single indicator.
				if (offscreenQuestIndicator.EntityHandle == entityHandle)
				{
					return offscreenQuestIndicator;
				}
			}

			foreach (OffscreenQuestIndicator offscreenQuestIndicator in offscreenQuestIndicatorPoolingHelper.GetInstances())
			{
				if (offscreenQuestIndicator.EntityHandle.IsInvalid)
				{
					return offscreenQuestIndicator;
				}
			}

			var newIndicator = offscreenQuestIndicatorPoolingHelper.InstantiateNew(transform);
			// don't clear new indicators, because it takes one frame for their position to get set correctly,
			// and so we don't see the effects of this frame, but it only takes one more frame to update again
			// so it looks SO MUCH better.
			return newIndicator;
		}

		/// <summary>
		/// Runs after the Update calls of the frame. viewers is null until Initialize, so nothing
		/// is positioned before then.
		/// </summary>
		private void LateUpdate()
		{
			if(viewers == null)
			{
				return;
			}

			foreach (var offscreenQuestIndicator in offscreenQuestIndicatorPoolingHelper.GetInstances())
			{
				IDataViewerEntityTransform dataViewerEntityTransform;
				// Indicators with an invalid handle or no viewer are skipped and keep their last
				// position and alpha.
				if (offscreenQuestIndicator.EntityHandle.IsValid && viewers.TryGetViewer(offscreenQuestIndicator.EntityHandle, out dataViewerEntityTransform))
				{
					if (Camera.main != null)
					{
						//don't render until unit is initialized or we get spaz position updates
						if (dataViewerEntityTransform is WorldUnitController worldUnitController && !worldUnitController.GetIsControllerFullyInitialized())
						{
							continue;
						}

						// The overhead UI position is projected with Camera.main. The check above
						// skips this whenever no camera is tagged main.
						Vector3 targetWorldPosition = dataViewerEntityTransform.GetOverheadUiWorldPosition(viewers);
						Vector3 screenPosition = Camera.main.WorldToScreenPoint(targetWorldPosition);
						// For a point behind the camera, WorldToScreenPoint gives a negative z.
						// Negating the whole vector makes z positive and flips x and y.
						if (screenPosition.z < 0)
						{
							// required for behind camera
							screenPosition *= -1;
						}
						// Screen.width / 2 is integer division: a width of 1921 gives 960. The
						// offset is then relative to the screen centre.
						Vector3 center = new Vector3(Screen.width / 2, Screen.height / 2, 0f);
						screenPosition -= center;

						// Alpha and arrow direction use the unclamped offset. Only the position is
						// clamped to maxRadius.
						offscreenQuestIndicator.SetAlpha(CalculateIndicatorAlpha(screenPosition));
						offscreenQuestIndicator.SetArrowDirection(screenPosition.normalized);
						screenPosition = PositionWithinMaxRadius(screenPosition);

						offscreenQuestIndicator.transform.localPosition = screenPosition;
					}
				}
			}
		}

		/// <summary>
		/// With a width of 1920 and a fade distance of 50, xScreen is 910. At x 920 the alpha is
		/// 10/50 - 0.05 = 0.15, at x 1000 it is 1.8 - 0.05, clamped to 1, and anywhere inside ±910
		/// it is 0. The larger of the x and y ratios decides the alpha.
		/// </summary>
		private float CalculateIndicatorAlpha(Vector3 position)
		{
			float xScreen = Screen.width / 2 - indicatorFadeDistance;
			float yScreen = Screen.height / 2 - indicatorFadeDistance;

			float distToScreenX = 0;
			float distToScreenY = 0;

			if (position.x < -xScreen)
			{
				distToScreenX = -xScreen - position.x;
			}
			// Left side
			else if (position.x > xScreen)
			{
				// Right side
				distToScreenX = position.x - xScreen;
			}

			if (position.y < -yScreen)
			{
				// Bottom side
				distToScreenY = -yScreen - position.y;
			}
			// Top side
			else if (position.y > yScreen)
			{
				distToScreenY = position.y - yScreen;
			}

			distToScreenX /= indicatorFadeDistance;
			distToScreenY /= indicatorFadeDistance;

			// Adding a little bit of a buffer so that we are fully transparent as the indicator reaches the edge
			return Mathf.Clamp01(Mathf.Max(distToScreenX, distToScreenY) - 0.05f);
		}

		/// <summary>
		/// Offsets longer than maxRadius are scaled onto the radius: with maxRadius 250, (300, 400,
		/// 0) has magnitude 500 and becomes (150, 200, 0).
		/// </summary>
		private Vector3 PositionWithinMaxRadius(Vector3 position)
		{
			if (position.magnitude > maxRadius)
			{
				position = position.normalized * maxRadius;
			}

			return position;
		}

		/// <summary>
		/// This sets the CanvasGroup alpha, which is separate from the SetVisible calls driven by
		/// the screen-open and screen-close events.
		/// </summary>
		public void SetInvis(bool inCombat)
		{
			canvasGroup.alpha = inCombat ? 0 : 1;
		}
	}
}
