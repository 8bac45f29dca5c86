/*
 * Runs a gamepad radial menu for picking a HUD screen to focus. An open event finds which HUD
 * screens can take gamepad focus, fills in the visual, enables input and pushes a gamepad layer. A
 * close event disables input, hides the visual, removes the layer and then queues the follow-up
 * event carried on the close. The visual's callbacks never act directly: they queue a close event
 * whose follow-up decides which gamepad layer comes next. openedFromLayerLocation links the open
 * handler to the back callback, and leaving gamepad input closes the menu.
 */
using LansaLix.EcsEventSystem;
using LansaLix.Logging;

namespace LansaLix
{
	[ScreenName(ScreenName.HudInspect)]
	public sealed class HudInspectScreen : BaseScreen<HudInspectScreenVisual, HudInspectScreen.Components>
	{
		public sealed class Components : BaseScreen<HudInspectScreenVisual, Components>.Components
		{
			public override void InitInternal(ClientApplicationState appState, GameState gameState) { }
		};

		private GamepadUILayerLocation openedFromLayerLocation = GamepadUILayerLocation.NONE;

		protected override SystemId EventSystemId => SystemId.HudInspectScreen;

		public override ScreenName GetScreenName() => ScreenName.HudInspect;
		public override string GetVisualResourceName() => HudInspectScreenVisual.ResourceName;

		protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
		{
			EventHandlers.Subscribe<EventOpenHudInspectScreen>(comps.events, HandleEventOpenHudInspectScreen);
			EventHandlers.Subscribe<EventCloseHudInspectScreen>(comps.events, HandleEventCloseHudInspectScreen);
			EventHandlers.Subscribe<EventOnInputSchemaChanged>(comps.events, HandleEventOnInputSchemaChanged);
			
			screenStateHelper.SetMustClose();
		}

		protected override void OnRegisterVisual(HudInspectScreenVisual visual, Components comps)
		{
			visual.OnCloseScreen = () => {
				AddCallback(c => {
					// If the menu was opened from no layer, the close carries a null follow-up, so
					// only the layer removal is queued.
					Event eventGamepadRequestDefaultLayerAdded = null;
					if(openedFromLayerLocation != GamepadUILayerLocation.NONE)
						eventGamepadRequestDefaultLayerAdded = EventGamepadRequestDefaultLayerAdded.Create(openedFromLayerLocation);
					c.events.AddEvent(EventCloseHudInspectScreen.Create(eventGamepadRequestDefaultLayerAdded));	
				});
			};
			visual.OnScreenSelected = (screenName, layerLocation) => {
				AddCallback(c => {
					// Picking AbilityHand queues a second layer removal as the follow-up; any
					// other pick requests the default layer at that entry's layerLocation.
					Event evGamepadLayerEvent;
					//When selecting the HandAbilities don't request generic gamepad layer
					if(screenName == ScreenName.AbilityHand)
						evGamepadLayerEvent = EventGamepadUILayerRemoved.Create();
					else
						evGamepadLayerEvent = EventGamepadRequestDefaultLayerAdded.Create(layerLocation);
					c.events.AddEvent(EventCloseHudInspectScreen.Create(evGamepadLayerEvent));
				});
			};
			visual.Initialize();
		}

		protected override bool UseStandardUpdateWithVisual => true;

        public bool AreAnyHudScreensSelectable(ScreenSystem.State screens, out bool isBossAvailable, out bool isHudRunInfoAvailable, out bool isVestigeSetAvailable, out bool isPlayerStatusEffectAvailable, out bool isPartyAvailable)
		{
			// Each flag is true only if that screen is open and visible and its visual has a
			// non-null FirstGamepadSelectable.
			isBossAvailable = HasFirstGamepadSelectable(ScreenName.BossProgress, screens);
            isHudRunInfoAvailable = HasFirstGamepadSelectable(ScreenName.HudRunInfo, screens);
			isVestigeSetAvailable = HasFirstGamepadSelectable(ScreenName.VestigeSet, screens);
			isPlayerStatusEffectAvailable = HasFirstGamepadSelectable(ScreenName.PlayerStatusEffectsDisplay, screens);
			isPartyAvailable = HasFirstGamepadSelectable(ScreenName.Party, screens);
            
            return isBossAvailable || isHudRunInfoAvailable || isVestigeSetAvailable || isPlayerStatusEffectAvailable || isPartyAvailable;
        }

        private bool HasFirstGamepadSelectable(ScreenName screenName, ScreenSystem.State screenState)
        {
            var retVal = false;
            if (screenState.IsScreenOpenAndVisible(screenName, out IScreen screen))
			{
				if (screen != null)
                {
                    var visual = screen.GetVisual();
                    if (visual != null)
                    {
                        retVal = visual.FirstGamepadSelectable != null;
                    }
                }
			}

            return retVal;
        }

        private void HandleEventOpenHudInspectScreen(EventOpenHudInspectScreen ev, bool wasQueued, Components comps)
		{
			var visual = GetVisualSpecific();
			if (visual != null)
			{
				bool isBossAvailable;
				bool isHudRunInfoAvailable;
				bool isVestigeSetAvailable;
				bool isPlayerStatusEffectAvailable;
				bool isPartyAvailable;
				var anyAvailable = AreAnyHudScreensSelectable(comps.screens, out isBossAvailable, out isHudRunInfoAvailable, out isVestigeSetAvailable, out isPlayerStatusEffectAvailable, out isPartyAvailable);
				// Opened from no layer with nothing selectable, the event is ignored. Opened from
				// a layer, the menu opens even if all five flags are false, since the visual
				// always makes AbilityHand available.
				if(ev.OpenedFromLayerLocation == GamepadUILayerLocation.NONE && !anyAvailable)
					return;

				// Kept so that backing out can request the default layer where the menu was
				// opened.
				openedFromLayerLocation = ev.OpenedFromLayerLocation;
				visual.SetAllowInputs(true);
				visual.Set(isBossAvailable, isHudRunInfoAvailable, isVestigeSetAvailable, isPlayerStatusEffectAvailable, isPartyAvailable);

				// Pushes this screen as a gamepad UI layer; the close handler queues the matching
				// removal.
				comps.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));
			}
		}

		private void HandleEventCloseHudInspectScreen(EventCloseHudInspectScreen ev, bool wasQueued, Components comps)
		{
			var visual = GetVisualSpecific();
			if(visual != null)
			{
				visual.SetAllowInputs(false);
				visual.SetVisible(false);

				comps.events.AddEvent(EventGamepadUILayerRemoved.Create());

				// The follow-up is queued after the layer removal, so a default-layer request
				// lands after the layer is gone.
				if (ev.OnCompleteEvent != null)
				{
					comps.events.AddEvent(ev.OnCompleteEvent);
				}
			}
		}

		private void HandleEventOnInputSchemaChanged(EventOnInputSchemaChanged ev, bool wasQueued, Components comps)
		{
			var visual = GetVisualSpecific();
			if(visual != null)
			{
				// Closes only when the menu is visible and input has moved off the gamepad, with
				// no follow-up event.
				if(visual.IsVisible() && !comps.input.IsUsingGamepad)
				{
					comps.events.AddEvent(EventCloseHudInspectScreen.Create(null));	
				}
			}
		}
	}
}
