/*
 * Keeps a feedback reminder label in step with offline mode and keybindings, without blocking
 * interactions. InitializeInternal subscribes two handlers, and UpdateInternal dispatches the
 * queued events to them. UpdateInternalWithVisual then redraws the visual when the offline state
 * changes or a keybinding event has set forceRedraw.
 */
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
namespace LansaLix;
[ScreenNameAttribute(ScreenName.FeedbackReminder)]
public sealed class FeedbackReminderScreen : BaseScreen<FeedbackReminderScreenVisual, FeedbackReminderScreen.Components>
{
	public sealed class Components : BaseScreen<FeedbackReminderScreenVisual, FeedbackReminderScreen.Components>.Components
	{
		public override void InitInternal(ClientApplicationState appState, GameState gameState)
		{
		}
	}

	/// <summary>
	/// Starts as true but is replaced by the real offline state in OnRegisterVisual before the
	/// first comparison.
	/// </summary>
	private bool isOffline = true;
	/// <summary>
	/// Set by the keybinding handler and cleared on redraw, so the key name is refreshed once, on
	/// the next visual update.
	/// </summary>
	private bool forceRedraw;

	protected override SystemId EventSystemId => SystemId.FeedbackReminderScreen;

	public override ScreenName GetScreenName()
	{
		return ScreenName.FeedbackReminder;
	}

	public override string GetVisualResourceName()
	{
		return "FeedbackReminderScreenVisual";
	}

	public override bool DoesBlockInteractions()
	{
		return false;
	}

	protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
	{
		EventHandlers.Subscribe<EventAdjustWorldScreenUIVisibility>(comps.events, HandleEventAdjustWorldScreenUIVisibility);
		EventHandlers.Subscribe<EventOnKeybindingsChanged>(comps.events, HandleEventOnKeybindingsChanged);
	}

	protected override void OnRegisterVisual(FeedbackReminderScreenVisual visual, Components comps)
	{
		isOffline = comps.offline.IsOfflineMode();
		visual.Initialize();
		visual.SetOnline(!isOffline, comps.localizationRo, comps.input);
	}

	protected override void UpdateInternal(Components comps)
	{
		EventHandlers.HandleEvents(comps.events, comps);
	}

	protected override void UpdateInternalWithVisual(FeedbackReminderScreenVisual visual, Components comps)
	{
		bool isOfflineMode = comps.offline.IsOfflineMode();
		// Example: registered offline and later online, the values true and false differ, so the
		// label is redrawn and shown.
		if (isOffline != isOfflineMode || forceRedraw)
		{
			isOffline = isOfflineMode;
			forceRedraw = false;
			visual.SetOnline(!isOffline, comps.localizationRo, comps.input);
		}
	}

	private void HandleEventAdjustWorldScreenUIVisibility(EventAdjustWorldScreenUIVisibility ev, bool wasQueued, Components comps)
	{
		FeedbackReminderScreenVisual visualSpecific = GetVisualSpecific();
		// Events arriving while no visual exists are dropped. Only the All and Feedback toggle
		// types affect this label.
		if (!(visualSpecific == null) && (ev.ToggleType == WorldScreen.VisualToggleType.All || ev.ToggleType == WorldScreen.VisualToggleType.Feedback))
		{
			visualSpecific.SetVisible(ev.EnableUI);
		}
	}

	private void HandleEventOnKeybindingsChanged(EventOnKeybindingsChanged ev, bool wasQueued, Components comps)
	{
		forceRedraw = true;
	}
}
