/*
 * Manages the lifetime, ordering and input state of UI screens. Screen classes are found by
 * reflection and stored in a static map from screen name to type. Create, open, close and destroy
 * requests arrive as events, which are dispatched at the start of each Update, and opening a
 * screen that does not exist yet creates it. State keeps the live screens in a list sorted by sort
 * name. After changes, sorting orders are reassigned from that list and interactability is worked
 * out top-down past blocking screens. Game-state transitions queue open and destroy events, and
 * world start-up waits on the network, the initial sync and the world screens before raising a
 * world sync event.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LansaLix {
	public sealed class ScreenSystem : EcsSystem<ScreenSystem.Components>
	{
		/// <summary>
		/// References are gathered from the application state once in Init. Only screens, events
		/// and gameFsm are written to by this system; the others are read-only views.
		/// </summary>
		public sealed class Components : EcsComponents {
			public WorldState.IReadonly                 worldState;
			public NetworkSystem.State.IReadonly        networkRo;
			public SceneSystem.State.IReadonly          scenesRo;
			public ResourceRegistrySystem.State.IReadonly resourcesRo;
			public EventSystemState                     events;
			public ScreenSystem.State                   screens;
			public GameFsmSystem.State                  gameFsm;

			public ClientApplicationState appState;
			
			public override void Init(ClientApplicationState appState, GameState gameState)
			{
				worldState  = appState.WorldClient.GetWorldStateRo();
				networkRo   = appState.GetNetworkRo();
				scenesRo    = appState.GetScenesRo();
				resourcesRo = appState.GetResourceRegistryRo();
				events      = appState.EventSystemState;
				screens     = appState.Screens;
				gameFsm     = appState.GameFsm;

				this.appState = appState;
			}

			public override void Deinit() {
				worldState = null;
			}
		}

		/// <summary>
		/// Doubles as its own read-only view: IReadonly exposes only the query members, while the
		/// mutating ones stay on the concrete class.
		/// </summary>
		public class State : State.IReadonly
		{
			/// <summary>
			/// Stays unique by screen name and is re-sorted by sort name on every add. An index
			/// returned by FindScreenIndex is only valid until the next sort or removal.
			/// </summary>
			public List<IScreen>                 screens          = new List<IScreen>();
			public DialogScreensLookup           dialogScreensLookup;
			/// <summary>
			/// Works as a one-shot trigger. The world sync event sets it, and
			/// UpdateScreenInitialization clears it once the world screens are ready, so a later
			/// sync can fire the screen world sync again.
			/// </summary>
			public bool					        receivedInitialWorldSync = false;
			public LoadingQueue                  LoadingQueue { get; } = new LoadingQueue("LoadingQueue");
			public LoadingWaitList               LoadingWaits { get; } = new LoadingWaitList("LoadingWaits");
			/// <summary>
			/// Subscriptions are made in Initialize. Queued events reach the handlers only when
			/// Update calls HandleEvents.
			/// </summary>
			public EventHandlers<Components>     eventHandlers = new EventHandlers<Components>(SystemId.ScreenSystem, true, LogGroups.Engine, "ScreenSystem");
			
			public interface IReadonly {
				int GetNumScreens();
				IScreenReadonly GetScreenAtIndexRo(int index);
				IScreenReadonly FindScreenRo(ScreenName screenName, bool logNotFound = false);
				bool AnyScreenHasInputDetected();
				bool IsScreenOpen(ScreenName screenName);
				bool IsScreenOpenAndVisible(ScreenName screenName, out IScreen screen);
				LoadingQueue.IReadonly GetLoadingQueueRo();
				LoadingWaitList.IReadonly GetLoadingWaitsRo();
				bool IsAnyOtherScreenConsumingInputs(ScreenName ignoreScreen);
				bool GetReceivedInitialWorldSync();
			}

			/// <summary>
			/// Static, so it is shared by every State instance. CreateScreenClasses clears and
			/// rebuilds it on each Initialize.
			/// </summary>
			public static Dictionary<ScreenName, Type> screenClasses = new Dictionary<ScreenName, Type>();

			public int GetNumScreens() {
				return screens.Count;
			}
			public IScreen GetScreenAtIndex(int index) {
				return screens[index];
			}
			public IScreenReadonly GetScreenAtIndexRo(int index) {
				return GetScreenAtIndex(index);
			}
			public bool HasScreen(ScreenName screenName) {
				return (FindScreenIndex(screenName) >= 0);
			}
			public IScreenReadonly FindScreenRo(ScreenName screenName, bool logNotFound = false) {
				return FindScreen(screenName, logNotFound);
			}
			public LoadingQueue.IReadonly GetLoadingQueueRo() {
				return LoadingQueue;
			}
			public LoadingWaitList.IReadonly GetLoadingWaitsRo() {
				return LoadingWaits;
			}
			
			/// <summary>
			/// Returns null for any name with no registered class, which CreateScreen reports as an
			/// error.
			/// </summary>
			public Type GetScreenClassType(ScreenName screenName) {
				if (!screenClasses.TryGetValue(screenName, out Type classType))
					return null;
				return classType;
			}
			public IScreen FindScreen(ScreenName screenName, bool logNotFound = false) {
				int index = FindScreenIndex(screenName, logNotFound);
				if (index < 0)
					return null;
				return GetScreenAtIndex(index);
			}
			/// <summary>
			/// Linear search that returns the first match, or -1 when no screen has that name. It
			/// only logs the miss when logNotFound is set.
			/// </summary>
			public int FindScreenIndex(ScreenName screenName, bool logNotFound = false) {
				for (int i = 0; i < screens.Count; i += 1) {
					if (screens[i].GetScreenName() == screenName)
						return i;
				}

				if (logNotFound) {
					Log.Warning(LogGroups.Engine, string.Format("Unable to find screen {0}", screenName));
				}
				return -1;
			}
			/// <summary>
			/// Stops at the first screen that reports input. Closed screens are asked too.
			/// </summary>
			public bool AnyScreenHasInputDetected() {
				foreach (IScreen screen in screens) {
					if (screen.HasInputDetected()) {
						return true;
					}
				}
				return false;
			}
			public void ClearAllScreensInputDetected() {
				foreach (IScreen screen in screens) {
					screen.ClearInputDetected();
				}
			}
			public bool IsScreenOpen(ScreenName screenName) {
				IScreen screen = FindScreen(screenName);
				return ((screen != null) && screen.IsOpen());
			}
			/// <summary>
			/// True only when the screen exists, is open and has a non-null visual that reports
			/// visible. The out value is the lookup result even when false is returned, so it can
			/// be a screen that is closed or hidden.
			/// </summary>
			public bool IsScreenOpenAndVisible(ScreenName screenName, out IScreen screen) {
				screen = FindScreen(screenName);
				if (screen != null && screen.IsOpen()) {
					IScreenVisualReadonly visual = screen.GetVisualRo();
					return (visual != null && visual.IsVisible());
				}
				return false;
			}
			
			/// <summary>
			/// A second screen with the same name is rejected with an assert and not added. Each
			/// add re-sorts the whole list.
			/// </summary>
			public void AddScreen(IScreen screenNew) {
				if (HasScreen(screenNew.GetScreenName())) {
					Log.Assert(LogGroups.UI, false);
					return;
				}
				screens.Add(screenNew);
				
				SortScreens();
			}
			/// <summary>
			/// Orders by GetSortScreenName ascending. List.Sort is not stable, so screens with
			/// equal sort names may swap places between sorts.
			/// </summary>
			public void SortScreens() {
				screens.Sort(
					(IScreen a, IScreen b) => {
						return a.GetSortScreenName().CompareTo(b.GetSortScreenName());
					}
				);
			}
			
			public void RemoveScreen(ScreenName screenName) {
				int index = FindScreenIndex(screenName);
				if (index >= 0) {
					screens.RemoveAt(index);
				}
			}

			/// <summary>
			/// Excludes the ignored screen by name only; every other screen counts, open or not.
			/// </summary>
			public bool IsAnyOtherScreenConsumingInputs(ScreenName ignoreScreen) {
				foreach (IScreen screen in screens) {
					if (screen.GetScreenName() != ignoreScreen &&
						screen.IsConsumingInputs()) {
						return true;
					}
				}

				return false;
			}

			public void SetReceivedInitialWorldSync(bool setVal) {
				receivedInitialWorldSync = setVal;
			}

			public bool GetReceivedInitialWorldSync() {
				return receivedInitialWorldSync;
			}

			/// <summary>
			/// Reads the screens of the State passed in, not this instance. It is true if any
			/// screen in that list blocks interactions, whether open or closed.
			/// </summary>
			public bool IsAnyScreenBlockingInput(ScreenSystem.State screenSystem)
			{
				foreach (var screen in screenSystem.screens)
				{
					if (screen.DoesBlockInteractions())
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// The class map is built first so that the queued create events can resolve screen types.
		/// The persistent screens are requested through events rather than direct CreateScreen
		/// calls, so they appear when the subscribed handlers run.
		/// </summary>
		public override void Initialize(Components comps)
		{
			CreateScreenClasses();
			
			comps.screens.eventHandlers.Subscribe<EventNetworkInitialWorldSync>(
				comps.events, HandleEventInitialWorldSync, true);
			comps.screens.eventHandlers.Subscribe<EventScreenCreate>(
				comps.events, HandleEventScreenCreate, true);
			comps.screens.eventHandlers.Subscribe<EventScreenDestroy>(
				comps.events, HandleEventScreenDestroy, true);
			comps.screens.eventHandlers.Subscribe<EventScreenOpen>(
				comps.events, HandleEventScreenOpen, true);
			comps.screens.eventHandlers.Subscribe<EventScreenClose>(
				comps.events, HandleEventScreenClose, true);
			comps.screens.eventHandlers.Subscribe<EventScreensClose>(
				comps.events, HandleEventScreensClose, true);
			comps.screens.eventHandlers.Subscribe<EventResourceRegistered>(
				comps.events, HandleEventResourceRegistered, true);
			comps.screens.eventHandlers.Subscribe<EventCloseCharacterPreview>(
				comps.events, HandleEventCloseCharacterPreview, true);
			comps.screens.eventHandlers.Subscribe<EventOpenLevelPassStoreScreen>(
				comps.events, HandleEventOpenSeasonScreen, true);
			comps.screens.eventHandlers.Subscribe<EventOpenCosmeticsScreen>(
				comps.events, HandleEventOpenCosmeticsScreen, true);
			comps.screens.eventHandlers.Subscribe<EventOpenLogbookScreen>(
				comps.events, HandleEventOpenQuestsScreen, true);
			comps.screens.eventHandlers.Subscribe<EventOpenTutorialScreen>(
				comps.events, HandleEventOpenTutorialScreen, true);
			comps.screens.eventHandlers.Subscribe<EventOpenTrinketsScreen>(
				comps.events, HandleEventOpenTrinketsScreen, true);


			// Create persisten screens
			comps.events.AddEvent(EventScreenCreate.Create(ScreenName.Loading, null));
			
			comps.events.AddEvent(EventScreenCreate.Create(ScreenName.Feedback, null));
			
			// Create is queued before open, so the screen is built with null params. OpenScreen
			// would also create a missing screen on its own.
			comps.events.AddEvent(EventScreenCreate.Create(ScreenName.FeedbackReminder, null));
			comps.events.AddEvent(EventScreenOpen.Create(ScreenName.FeedbackReminder, null));
			
			comps.events.AddEvent(EventScreenCreate.Create(ScreenName.DebugConsole, null));
			
			comps.events.AddEvent(EventScreenCreate.Create(ScreenName.Settings, null));
			
			comps.events.AddEvent(EventScreenCreate.Create(ScreenName.Pause, null));
			
			comps.events.AddEvent(EventScreenCreate.Create(ScreenName.OfflineModal, null));
			
			comps.events.AddEvent(EventScreenCreate.Create(ScreenName.CodeRedeem, null));
			
			comps.events.AddEvent(EventScreenCreate.Create(ScreenName.NameChange, null));
			
			comps.events.AddEvent(EventScreenCreate.Create(ScreenName.Tooltip, null));
			comps.events.AddEvent(EventScreenOpen.Create(ScreenName.Tooltip));
			
			comps.events.AddEvent(EventScreenCreate.Create(ScreenName.UnlockNotification, null));
			comps.events.AddEvent(EventScreenOpen.Create(ScreenName.UnlockNotification));
			
			comps.events.AddEvent(EventScreenCreate.Create(ScreenName.Chat, null));
			comps.events.AddEvent(EventScreenOpen.Create(ScreenName.Chat, null));
			
			comps.events.AddEvent(EventScreenCreate.Create(ScreenName.PlayerInteract, null));

			// Scene load request for the character preview scene; preview staging resources are
			// later torn down by HandleEventCloseCharacterPreview.
			comps.events.AddEvent(EventLoadScene.Create("CharacterPreviews"));

		}

		/// <summary>
		/// Empties the list without calling Deinitialize on the screens, then drops every event
		/// subscription.
		/// </summary>
		public override void Deinitialize(Components comps) {
			comps.screens.screens.Clear();
			comps.screens.eventHandlers.UnsubscribeAll(comps.events);
		}

		public override void OnEnterState_MainMenuTransitionIn(Components comps) {
		}
		/// <summary>
		/// The main menu is destroyed rather than closed, so the next entry gets a freshly created
		/// and initialized instance.
		/// </summary>
		public override void OnEnterState_MainMenuTransitionOut(Components comps, bool transitionInFailed) {
			comps.events.AddEvent(EventScreenDestroy.Create(ScreenName.MainMenu));
		}
		/// <summary>
		/// OpenScreen creates Credits if it is missing. Destroying it on exit means each visit
		/// starts from a new instance.
		/// </summary>
		public override void OnEnterState_CreditsTransitionIn(Components comps) {
			comps.events.AddEvent(EventScreenOpen.Create(ScreenName.Credits, null));
		}
		public override void OnEnterState_CreditsTransitionOut(Components comps, bool transitionInFailed) {
			comps.events.AddEvent(EventScreenDestroy.Create(ScreenName.Credits));
		}
		public override void OnEnterState_LoginQueueTransitionIn(Components comps) {
			comps.events.AddEvent(EventScreenOpen.Create(ScreenName.LoginQueue, null));
		}
		public override void OnEnterState_LoginQueueTransitionOut(Components comps, bool transitionInFailed) {
			comps.events.AddEvent(EventScreenDestroy.Create(ScreenName.LoginQueue));
		}

		public override void OnEnterState_WorldTransitionIn(Components comps) {
			// Holds the world transition open until the World scene is loaded and the local entity
			// handle is valid. Only then does the callback reveal chat, open the World screen and
			// clear UI hover.
			comps.gameFsm.prolongingGameStateTransition.AddWait(new WaitSceneLoaded("World"));
            comps.gameFsm.prolongingGameStateTransition.AddWait(new WaitForPredicate(
                "WorldScreenHasPlayerHandle", 
                a => a.appState.GetNetworkRo().LocalEntityHandleInWorld.IsValid,
			    (c, isTimeout, timeOutSecs) => {
			        // The callback ignores isTimeout and timeOutSecs, so it queues the same three
			        // events whenever it is invoked.
			        c.events.AddEvent(EventAdjustWorldScreenUIVisibility.Create(true, WorldScreen.VisualToggleType.Chat));
			        c.events.AddEvent(EventScreenOpen.Create(ScreenName.World));
			        c.events.AddEvent(EventUnhoverUI.Create());
			    }));
		}
		public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed) {
			comps.events.AddEvent(EventScreenDestroy.Create(ScreenName.World));
		}
		public override void OnEnterState_EndRunTransitionIn(Components comps) {
			comps.events.AddEvent(EventScreenOpen.Create(ScreenName.EndRun));
		}
		public override void OnEnterState_EndRunTransitionOut(Components comps, bool transitionInFailed) {
			comps.events.AddEvent(EventScreenDestroy.Create(ScreenName.EndRun));
		}
		/// <summary>
		/// Input is re-enabled before the Error screen opens, so the error can be used even if
		/// input was turned off.
		/// </summary>
		public override void OnEnterState_ErrorTransitionIn(Components comps) {
			comps.events.AddEvent(EventRequestInputEnabled.Create(true));
			comps.events.AddEvent(EventScreenOpen.Create(ScreenName.Error));
		}
		public override void OnEnterState_ErrorTransitionOut(Components comps, bool transitionInFailed) {
			comps.events.AddEvent(EventScreenDestroy.Create(ScreenName.Error));
		}

		/// <summary>
		/// Events run first so this frame's create, open and close requests apply before screens
		/// update. Interactability is computed both before and after the screen updates, since an
		/// update may open, close or change a blocking screen.
		/// </summary>
		public override void Update(Components comps, GameState gameState) {
			comps.screens.eventHandlers.HandleEvents(comps.events, comps);
			
			UpdateInteractable(comps);
			UpdateScreenInitialization(comps);
			foreach (IScreen screen in comps.screens.screens) {
				screen.Update(comps.appState);
			}
			UpdateInteractable(comps);

			// update SortOrder
			HandleSortOrderChange<ChatScreen>(
				comps, ScreenName.Chat, s => s.GetVisualModeChanged(), s => s.ClearVisualModeChanged()
			);
			
			HandleSortOrderChange<AbilityHandScreen>(
				comps, ScreenName.AbilityHand, s => s.GetSortOrderChanged(), s => s.ClearSortOrderChanged()
			);
			
			HandleSortOrderChange<PlayerHpManaDisplayScreen>(
				comps, ScreenName.PlayerHpManaDisplay, s => s.GetSortOrderChanged(), s => s.ClearSortOrderChanged()
			);
			
			HandleSortOrderChange<MenuBarScreen>(
				comps, ScreenName.MenuBar, s => s.GetSortOrderChanged(), s => s.ClearSortOrderChanged()
			);
			
			HandleSortOrderChange<PartyScreen>(
				comps, ScreenName.Party, s => s.GetSortOrderChanged(), s => s.ClearSortOrderChanged()
			);
			
			HandleSortOrderChange<VestigeSetScreen>(
				comps, ScreenName.VestigeSet, s => s.GetSortOrderChanged(), s => s.ClearSortOrderChanged()
			);
		}
		
		/// <summary>
		/// Does nothing if the screen is missing or not of type T. The flag is cleared before
		/// re-sorting, so one change causes only one reassignment.
		/// </summary>
		void HandleSortOrderChange<T>(Components comps, ScreenName screenName, Predicate<T> didOrderChangePredicate, Action<T> clearOrderChangeAction)
		{
			IScreen screen = comps.screens.FindScreen(screenName);
			if (screen is T casScreen)
			{
				if (didOrderChangePredicate(casScreen))
				{
					clearOrderChangeAction(casScreen);
					comps.screens.SortScreens();
					UpdateSortingOrders(comps);
				}
			}
		}
		
		void HandleEventInitialWorldSync(EventNetworkInitialWorldSync ev, bool wasQueued, Components comps) {
			comps.screens.SetReceivedInitialWorldSync(true);
		}
		
		void HandleEventScreenCreate(EventScreenCreate ev, bool wasQueued, Components comps) {
			CreateScreen(comps, ev.ScreenName, ev.ScreenParams);
		}
		void HandleEventScreenDestroy(EventScreenDestroy ev, bool wasQueued, Components comps) {
			DestroyScreen(comps, ev.ScreenName);
		}
		void HandleEventScreenOpen(EventScreenOpen ev, bool wasQueued, Components comps) {
			OpenScreen(comps, ev.ScreenName, ev.ScreenParams);
		}
		void HandleEventScreenClose(EventScreenClose ev, bool wasQueued, Components comps) {
			CloseScreen(comps, ev.ScreenName, ev.OnAfterCloseCallback);
		}
		void HandleEventScreensClose(EventScreensClose ev, bool wasQueued, Components comps) {
			CloseScreens(comps, ev.ScreenNames, ev.OnAfterCloseCallback);
		}
		void HandleEventResourceRegistered(EventResourceRegistered ev, bool wasQueued, Components comps) {
			OnRegisterResource(comps, ev.GetResourceName(), ev.IsRegistering());
		}
		void HandleEventCloseCharacterPreview(EventCloseCharacterPreview ev, bool wasQueued, Components comps) {
			// Finds the preview staging resource by the event's screen location and deinitializes
			// it. If no such resource is registered, nothing happens.
			CharacterPreviewStaging preview = comps.resourcesRo.GetResource<CharacterPreviewStaging>(CharacterPreviewStaging.GetResourceName(ev.ScreenLoc));
			if (preview != null) {
				preview.Deinit();
			}
		}
		/// <summary>
		/// Opens four screens in this order, but the guard checks only LevelPassStore. If
		/// LevelPassStore is already open, none of the four is requested.
		/// </summary>
		void HandleEventOpenSeasonScreen(EventOpenLevelPassStoreScreen ev, bool wasQueued, Components comps) {
			// This events exist just to ensure only one level pass to be open, since double open can cause issues if player clicks too fast
			if(!comps.screens.IsScreenOpen(ScreenName.LevelPassStore))
			{
				comps.events.AddEvent(EventScreenOpen.Create(ScreenName.LevelPassStoreDecoration));
				comps.events.AddEvent(EventScreenOpen.Create(ScreenName.LevelPassStore));
				comps.events.AddEvent(EventScreenOpen.Create(ScreenName.Store));
				comps.events.AddEvent(EventScreenOpen.Create(ScreenName.StoreBuyItem));
			}
		}
		void HandleEventOpenCosmeticsScreen(EventOpenCosmeticsScreen ev, bool wasQueued, Components comps) {
			// This events exist just to ensure only one cosmetics screen to be open, since double open can cause issues if player clicks too fast
			if(!comps.screens.IsScreenOpen(ScreenName.Cosmetics))
			{
				comps.events.AddEvent(EventScreenOpen.Create(ScreenName.Cosmetics));
			}
		}

		void HandleEventOpenQuestsScreen(EventOpenLogbookScreen ev, bool wasQueued, Components comps)
		{
			// This events exist just to ensure only one quests screen to be open, since double open can cause issues if player clicks too fast
			if(!comps.screens.IsScreenOpen(ScreenName.Logbook))
			{
				LogbookScreen.OpenParams questsParams = new LogbookScreen.OpenParams(ev.OpenReason, ev.InitialTab, ev.QuestType, ev.QuestData, ev.LeaderboardPlayerCountOption, ev.LeaderboardFocusPlayerOnOpen, ev.DailyChallengeOffset);
				comps.events.AddEvent(EventScreenOpen.Create(ScreenName.Logbook, questsParams));
			
			}
		}
		
		/// <summary>
		/// Unlike the other open handlers there is no open check, so every event queues an open,
		/// even for a screen that is already open.
		/// </summary>
		void HandleEventOpenTutorialScreen(EventOpenTutorialScreen ev, bool wasQueued, Components comps)
		{
			TutorialScreen.OpenParams openParams = new TutorialScreen.OpenParams(ev.TutorialState);
			comps.events.AddEvent(EventScreenOpen.Create(ScreenName.Tutorial, openParams));
		}

		void HandleEventOpenTrinketsScreen(EventOpenTrinketsScreen ev, bool wasQueued, Components comps) {
			// This events exist just to ensure only one trinkets screen to be open, since double open can cause issues if player clicks too fast
			if (!comps.screens.IsScreenOpen(ScreenName.Trinkets)) {
				comps.events.AddEvent(EventScreenOpen.Create(ScreenName.Trinkets));
			}
		}
		
		/// <summary>
		/// Scans only the assembly that declares IScreen, keeping concrete classes that implement
		/// it. Dictionary.Add throws if two classes carry the same ScreenName.
		/// </summary>
		void CreateScreenClasses() {
			ScreenSystem.State.screenClasses.Clear();
			Type typeClass   = typeof(IScreen);
			Type typeScreenName = typeof(ScreenNameAttribute);
			Type[] classTypes = typeClass.Assembly.GetTypes();
			foreach (Type classType in classTypes) {
				if (classType.IsClass &&
					!classType.IsAbstract &&
					typeClass.IsAssignableFrom(classType)) {

					// The inherit argument is false, so the attribute must sit on the class
					// itself. Classes without it are skipped with a warning.
					object[] screenNameAttribs = classType.GetCustomAttributes(typeScreenName, false);
					if (screenNameAttribs == null ||
						screenNameAttribs.Length == 0) {
						Log.Warning(LogGroups.Engine, string.Format("Screen type {0} doesn't have a [ScreenName()] attribute", classType));
						continue;
					}

					// Only the first attribute is used. The None fallback turns an unexpected
					// attribute object into the skip path below.
					ScreenNameAttribute screenNameAttrib = screenNameAttribs[0] as ScreenNameAttribute ?? new ScreenNameAttribute(ScreenName.None);
					if (screenNameAttrib.ScreenName == ScreenName.None) {
						Log.Warning(LogGroups.Engine, string.Format("Screen type {0} has a [ScreenName()] attribute with value ScreenName.None", classType));
						continue;
					}
						
					ScreenSystem.State.screenClasses.Add(screenNameAttrib.ScreenName, classType);
				}
			}
		}
		
		/// <summary>
		/// Returns null, after logging, when the name already exists, has no registered class or
		/// the instance is not an IScreen. Activator.CreateInstance needs a public parameterless
		/// constructor.
		/// </summary>
		IScreen CreateScreen(Components comps, ScreenName screenName, IScreenOpenParams screenParams) {
			// already open
			if (comps.screens.HasScreen(screenName)) {
				Log.Warning(LogGroups.Engine, string.Format("CreateScreen {0} did nothing because screen already exists", screenName));
				return null;
			}

			// find class type
			Type classType = comps.screens.GetScreenClassType(screenName);
			if (classType == null) {
				Log.Error(LogGroups.Engine, string.Format("Screen not found of name {0}", screenName));
				return null;
			}
			
			IScreen screen = (Activator.CreateInstance(classType) as IScreen);
			if (screen == null) {
				Log.Error(LogGroups.Engine, string.Format("Faild to create IScreen instance for {0} ({1})", screenName, screen));
				return null;
			}

			// initialize
			screen.Initialize(comps.appState, screenParams);
			
			// add
			comps.screens.AddScreen(screen);
			// Orders are reassigned for all screens, because the add may have moved the others in
			// the list.
			UpdateSortingOrders(comps);
			
			// return
			return screen;
		}
		
		/// <summary>
		/// A missing screen is only logged at info level. Deinitialize runs before removal while
		/// the screen is still findable, and no sorting orders are reassigned afterwards.
		/// </summary>
		void DestroyScreen(Components comps, ScreenName screenName) {
			// missing
			IScreen screen = comps.screens.FindScreen(screenName);
			if (screen == null) {
				Log.Info(LogGroups.Engine, string.Format("DestroyScreen {0} did nothing because screen doesn't exist", screenName));
				return;
			}

			// deinit
			screen.Deinitialize(comps.appState);

			// remove
			comps.screens.RemoveScreen(screenName);
		}
		/// <summary>
		/// A missing screen is created with the same params that are then passed to Open. A newly
		/// created screen therefore gets them in both Initialize and Open.
		/// </summary>
		void OpenScreen(Components comps, ScreenName screenName, IScreenOpenParams screenParams) {
			// exists?
			IScreen screen = comps.screens.FindScreen(screenName) ?? CreateScreen(comps, screenName, screenParams);
			if (screen == null) {
				Log.Error(LogGroups.Engine, string.Format("OpenScreen {0} failed to create screen", screenName));
				return;
			}

			// open
			screen.Open(comps.appState, screenParams);
		}
		/// <summary>
		/// The callback is invoked even if the screen did not exist.
		/// </summary>
		void CloseScreen(Components comps, ScreenName screenName, Action onAfterCloseCallback = null) {
			CloseScreenImpl(comps, screenName);

			onAfterCloseCallback?.Invoke();
		}
		/// <summary>
		/// Each name is closed in array order. The single callback runs after all of them,
		/// including any that were missing.
		/// </summary>
		void CloseScreens(Components comps, ScreenName[] screenNames, Action onAfterCloseCallback = null) {
			foreach (ScreenName screenName in screenNames) {
				CloseScreenImpl(comps, screenName);
			}

			onAfterCloseCallback?.Invoke();
		}
		/// <summary>
		/// Closes but keeps the screen in the list, so it can be reopened without being created
		/// again; only DestroyScreen removes it.
		/// </summary>
		void CloseScreenImpl(Components comps, ScreenName screenName) {
			// missing
			IScreen screen = comps.screens.FindScreen(screenName);
			if (screen == null) {
				Log.Info(LogGroups.Engine, string.Format("CloseScreen {0} did nothing because screen doesn't exist", screenName));
				return;
			}
			
			// close
			screen?.Close(comps.appState);
		}
		
		/// <summary>
		/// Walks the list from last to first, so the first screen gets the largest value. For three
		/// screens, index 2 gets 0, index 1 gets 10 and index 0 gets 20.
		/// </summary>
		void UpdateSortingOrders(Components comps) {
			int order = 0;
			
			for (int i = (comps.screens.screens.Count-1); i >= 0; i -= 1) {
				IScreen screen = comps.screens.screens[i];

				screen.SetSortingOrder(order);
				order += 10; //technically wasting a lot of space, but allows finding a free spot if we relax the ordering
			}
		}
		
		/// <summary>
		/// Walks from index 0. The first open blocker stays interactable itself, and every open
		/// screen after it does not; closed screens never are. For [A open, B open and blocking, C
		/// open], A and B are interactable and C is not.
		/// </summary>
		void UpdateInteractable(Components comps) {
			bool noBlockersAbove = true;
			foreach (IScreen screen in comps.screens.screens) {
				if (screen.IsOpen()) {
					screen.SetInteractable(noBlockersAbove);
					if (noBlockersAbove && screen.DoesBlockInteractions()) {
						noBlockersAbove = false;
					}
				} else {
					screen.SetInteractable(false);
				}
			}
		}

		/// <summary>
		/// Three gates must pass in this order: a valid local entity handle, a received initial
		/// sync, and every world screen that needs initialization open and visible. Any failure
		/// returns and the check repeats next Update.
		/// </summary>
		void UpdateScreenInitialization(Components comps) {
			using var sample = new ProfilingUtils.Sample("ScreenSystem.UpdatescreenInitialization");
			
			// check for ready screens
			if (comps.networkRo.LocalEntityHandleInWorld.IsInvalid) {
				return;
			}

			if (!comps.screens.GetReceivedInitialWorldSync()) {
				return;
			}

			foreach (ScreenName screenName in WorldScreen.NeedInitializationWorldScreens) {
				if (!comps.screens.IsScreenOpenAndVisible(screenName, out _)) {
					return;
				}
			}

			// reset NeedInitialization bool
			comps.screens.SetReceivedInitialWorldSync(false);

			// On Screen Sync Event
			comps.events.AddEvent(EventScreenWorldSync.Create(comps.worldState));
			
			// Run Start Screen (Only When it is a new run.)
			if (WorldGenerationHelper.CanShowRunStartScreen(comps.worldState)) {
				comps.events.AddEvent(EventScreenOpen.Create(ScreenName.RunStart));
			}
		}

		/// <summary>
		/// Broadcasts the registration change to every screen in the list, open or closed.
		/// </summary>
		void OnRegisterResource(Components comps, string resourceName, bool register) {
			foreach (IScreen screen in comps.screens.screens) {
				if (register) {
					screen.OnResourceRegistered(resourceName);
				} else {
					screen.OnResourceUnregistered(resourceName);
				}
			}
		}
	}
}
