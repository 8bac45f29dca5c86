/*
 * Shows or hides a full-screen dimming layer as other screens open and close, and reports whether
 * that layer blocks interactions. InitializeInternal only registers handlers.
 * UpdateInternalWithVisual drains the queued events each update, and every handler ends in
 * SetVisibility, which forwards to the visual. Opening requests the semi-transparent layer, while
 * closing clears both layers. Upgrade-draft events act only when their source is the local entity,
 * and a radial-menu close is ignored when it leads into the pause screen.
 */
using LansaLix.EcsEventSystem;
using LansaLix.Logging;

namespace LansaLix
{
	[ScreenName(ScreenName.FullScreenBlocker)]
	public sealed class FullScreenBlockerScreen : BaseScreen<FullScreenBlockerScreenVisual, FullScreenBlockerScreen.Components>
	{
		public sealed class Components : BaseScreen<FullScreenBlockerScreenVisual, Components>.Components
		{
			public override void InitInternal(ClientApplicationState appState, GameState gameState) { }
		};

		protected override SystemId EventSystemId => SystemId.FullScreenBlockerScreen;

		public override ScreenName GetScreenName() => ScreenName.FullScreenBlocker;
		public override string GetVisualResourceName() => FullScreenBlockerScreenVisual.ResourceName;

		public override bool DoesBlockInteractions()
		{
			// Blocking lasts only while the screen is open, a visual is registered and the visual
			// still holds a blocker flag; the visual clears each flag only after its fade-out
			// reaches the invisible colour, so blocking continues during the fade.
			return IsOpen() && GetVisualSpecific() != null && GetVisualSpecific().IsBlocking;
		}

		protected override void OnRegisterVisual(FullScreenBlockerScreenVisual visual, Components comps)
		{
			// Resets both blockers to invisible and inactive with no flags set, so IsBlocking
			// starts out false.
			visual.Initialize();
		}

		protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
		{
			// These calls only record handlers; nothing runs until HandleEvents is called from
			// UpdateInternalWithVisual.
			EventHandlers.Subscribe<EventOpenUpgradeDraftScreen>(comps.events, HandleEventOpenUpgradeDraftScreen);
			EventHandlers.Subscribe<EventOpenEmotePlayScreen>(comps.events, HandleGenericEventOpenScreen);
			EventHandlers.Subscribe<EventOpenRadialMenuScreen>(comps.events, HandleGenericEventOpenScreen);
			EventHandlers.Subscribe<EventOpenPauseScreen>(comps.events, HandleGenericEventOpenScreen);
			EventHandlers.Subscribe<EventCloseUpgradeDraftScreen>(comps.events, HandleEventCloseUpgradeDraftScreen);
			EventHandlers.Subscribe<EventCloseEmotePlayScreen>(comps.events, HandleGenericEventCloseScreen);
			EventHandlers.Subscribe<EventCloseRadialMenuScreen>(comps.events, HandleEventCloseRadialMenuScreen);
			EventHandlers.Subscribe<EventClosePauseScreen>(comps.events, HandleGenericEventCloseScreen);
			EventHandlers.Subscribe<EventOpenPlayerInteractScreen>(comps.events, HandleGenericEventOpenScreen);
			EventHandlers.Subscribe<EventClosePlayerInteractScreen>(comps.events, HandleGenericEventCloseScreen);
		}

		protected override void UpdateInternalWithVisual(FullScreenBlockerScreenVisual visual, Components comps)
		{
			// Handle people writing events
			EventHandlers.HandleEvents(comps.events, comps);
		}

		private void HandleEventOpenUpgradeDraftScreen(EventOpenUpgradeDraftScreen ev, bool wasQueued, Components comps)
		{
			// Upgrade-draft events whose source is another entity handle leave the blocker
			// untouched.
			if (ev.SourceEntityHandle != comps.networkRo.LocalEntityHandle)
			{
				return;
			}

			SetVisibility(true, false, FullScreenBlockerScreenVisual.BlockerType.SemiTransparent);
		}

		private void HandleEventCloseUpgradeDraftScreen(EventCloseUpgradeDraftScreen ev, bool wasQueued, Components comps)
		{
			if (ev.SourceEntityHandle != comps.networkRo.LocalEntityHandle)
			{
				return;
			}

			SetVisibility(false, false, FullScreenBlockerScreenVisual.BlockerType.SemiTransparent);
		}

		private void HandleEventCloseRadialMenuScreen(EventCloseRadialMenuScreen ev, bool wasQueued, Components comps)
		{
			// When the radial menu closes in order to open the pause screen, the blocker is left
			// visible instead of fading out and back in.
			if (ev.IsOpeningPauseScreen)
			{
				return;
			}

			SetVisibility(false, false, FullScreenBlockerScreenVisual.BlockerType.SemiTransparent);
		}

		/// <summary>
		/// Takes the base Event type, so one handler serves every subscribed open event that needs
		/// no filtering.
		/// </summary>
		private void HandleGenericEventOpenScreen(Event ev, bool wasQueued, Components comps)
		{
			SetVisibility(true, false, FullScreenBlockerScreenVisual.BlockerType.SemiTransparent);
		}

		private void HandleGenericEventCloseScreen(Event ev, bool wasQueued, Components comps)
		{
			SetVisibility(false, false, FullScreenBlockerScreenVisual.BlockerType.SemiTransparent);
		}

		private void SetVisibility(bool setVisible, bool setInstantly = false, FullScreenBlockerScreenVisual.BlockerType blockerType = FullScreenBlockerScreenVisual.BlockerType.SemiTransparent)
		{
			FullScreenBlockerScreenVisual visual = GetVisualSpecific();

			// With no visual registered, the request is dropped and is not retried later.
			if (visual != null)
			{
				// On hide, the requested type is replaced by both flags (1 | 2 = 3), so whichever
				// layer is showing fades out. For example, if only the semi-transparent layer is
				// shown, both blockers are activated: the already-invisible opaque one matches its
				// target and is deactivated on the next Update, while the other lerps toward
				// invisible until its flag clears.
				if (!setVisible)
				{
					// Close everything
					blockerType = FullScreenBlockerScreenVisual.BlockerType.SemiTransparent | FullScreenBlockerScreenVisual.BlockerType.Opaque;
				}

				visual.SetVisibility(setVisible, setInstantly, blockerType);
			}
		}
	}
}
