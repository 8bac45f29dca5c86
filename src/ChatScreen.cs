/*
 * Connects a ChatScreenVisual's UI callbacks to the shared messaging and preference state. Each
 * change is handed to AddCallback, whose lambda receives the screen's components. On
 * initialization the screen subscribes to chat, visibility and language events. It also makes the
 * stored chat tab preferences match the visual's default tab list before initializing the visual.
 * Each update handles pending events, pushes override visibility, chat availability and lock state
 * to the visual, and raises open or close events when the visual starts or stops consuming inputs.
 * Incoming messages are censored and wrapped in nested localized formats before they are added as
 * entries.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares.Networking;
using static LansaLix.Ares.Networking.WebSocketMessage;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem;
using UnityEngine;
using ChatMode = LansaLix.Ares.Networking.WebSocketMessage.ChatMode;

namespace LansaLix
{
	[ScreenName(ScreenName.Chat)]
	public sealed class ChatScreen : BaseScreen<ChatScreenVisual, ChatScreen.Components>
	{
		/// <summary>
		/// Holds references taken from the application state in InitInternal. Only
		/// worldGenerationDbRo is cleared on deinit; the other references stay assigned.
		/// </summary>
		public sealed class Components : BaseScreen<ChatScreenVisual, ChatScreen.Components>.Components
		{
			public MessagingSystem.State messaging;
			public PreferencesSystem.State preferences;
			public IPlayerAccountSystemStateReadonly playerAccount;
			public LansaLix.Ares.WorldGenerationDB.IReadonly worldGenerationDbRo;
			public LansaLix.Ares.SharedSOs.GlobalGameData globalGameData;

			public override void InitInternal(ClientApplicationState appState, GameState gameState)
			{
				messaging = appState.Messaging;
				preferences = appState.Preferences;
				playerAccount = appState.PlayerAccount;
				
				// Read from the world client's current world state and used every update to check
				// whether the world is in its intro stage.
				worldGenerationDbRo = appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo();
				globalGameData = appState.AssetLibrary.GetOrLoadGlobalGameData();
			}

			public override void DeinitInternal()
			{
				worldGenerationDbRo = null;
			}
		}

		/// <summary>
		/// Records whether the visual was consuming inputs at the last update, so open and close
		/// events fire only on a change rather than every frame.
		/// </summary>
		private bool _active = false;
		
		protected override SystemId EventSystemId => SystemId.ChatScreen;
		
		public override ScreenName GetScreenName()
		{
			return ScreenName.Chat;
		}

		/// <summary>
		/// Sorts under ChatActive only while the visual consumes inputs, and under Chat otherwise,
		/// including when no visual is registered.
		/// </summary>
		public override ScreenName GetSortScreenName()
		{
			if (IsConsumingInputs() == false)
			{
				return ScreenName.Chat;
			}
			return ScreenName.ChatActive;
		}

		public override string GetVisualResourceName() => "ChatScreenVisual";

		/// <summary>
		/// Returns false when the screen is closed or has no visual, because IsConsumingInputs
		/// treats a missing visual as not consuming.
		/// </summary>
		public override bool DoesBlockInteractions() => IsOpen() && IsConsumingInputs();
		public override bool IsConsumingInputs()
		{
			ChatScreenVisual visual = GetVisualSpecific();
			return visual != null && visual.IsConsumingInputs;
		}

		protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
		{
			// Remote and local chat events both go to HandleChatEvent, which reads them through
			// IChatMessageBase.
			EventHandlers.Subscribe<EventReceiveChatMessage>(comps.events, HandleChatEvent);			
			EventHandlers.Subscribe<EventReceiveLocalChatMessage>(comps.events, HandleChatEvent);
			EventHandlers.Subscribe<EventAdjustWorldScreenUIVisibility>(comps.events, HandleEventAdjustWorldScreenUIVisibility);
			EventHandlers.Subscribe<EventOnCurrentLanguageChanged>(comps.events, HandleEventOnCurrentLanguageChanged);
		}

		protected override void OnRegisterVisual(ChatScreenVisual visual, Components comps)
		{
			// Each tab callback first changes the stored preference, then redraws that same tab
			// index from the stored list, so the visual shows what was actually saved.
			visual.OnToggleCommunityFilter = 
				(tabIndex, toggledCommunityFilter) =>
				{
					AddCallback(
						(a) =>
						{
							a.preferences.ToggleCommunityFilterAtIndex(tabIndex, toggledCommunityFilter);
							visual.UpdateChatTabFilters(a.preferences.ChatTabPreferenceItems, a.localizationRo, tabIndex);
						});
				};

			visual.OnToggleSystemFilter = 
				(tabIndex, toggledSystemFilter) =>
				{
					AddCallback(
						(a) =>
						{
							a.preferences.ToggleSystemFilterAtIndex(tabIndex, toggledSystemFilter);
							visual.UpdateChatTabFilters(a.preferences.ChatTabPreferenceItems, a.localizationRo, tabIndex);
						});
				};

			visual.OnTabNameChanged =
				(tabIndex, newLabelTitle) =>
				{
					AddCallback(
						(a) =>
						{
							a.preferences.UpdateTabNameAtIndex(tabIndex, newLabelTitle);
							visual.UpdateChatTabFilters(a.preferences.ChatTabPreferenceItems, a.localizationRo, tabIndex);
						});
				};
			
			// Raises a tooltip for the local entity, passing the hover position for both position
			// arguments and anchoring it at the middle bottom.
			visual.OnTabHovered =
				(title, description, pos) =>
				{
					AddCallback(
						(itab) =>
						{
							itab.events.AddEvent(EventHoverUI.Create(
								itab.networkRo.LocalEntityHandleInWorld,
								title,
								description,
								null,
								pos,
								pos,
								TooltipAnchor.MiddleBottom));
						});					
				};
			
			visual.OnTabUnhovered =
				() =>
				{
					AddCallback(
						(a) =>
						{
							a.events.AddEvent(EventUnhoverUI.Create());
						});
				};

			visual.OnChatTextSent = 
				(text) =>
				{
					// Null or whitespace-only text is dropped before anything is queued. The chat
					// mode is read when the callback runs, not when the text was entered.
					if (String.IsNullOrWhiteSpace(text))
					{
						return;
					}
					AddCallback(
						(a) =>
						{
							a.events.AddEvent(EventSendChatMessage.Create(a.messaging.CurrentChatMode, text));
						});
				};

			visual.OnChatModeChanged = 
				(chatMode) =>
				{
					AddCallback(
						(a) =>
						{
							// The messaging state and the visual are updated together so the
							// stored mode and the displayed mode stay in step.
							a.messaging.CurrentChatMode = chatMode;
							visual.SetCurrentChatMode(chatMode);
						});
				};

			visual.OnChatUiSelected = 
				(chatUiEntry) =>
				{
					AddCallback(
						(a) =>
						{
							// Only entries flagged allowPlayerInteract open the interact screen.
							// That flag is false for the local player's messages and for
							// "FROM_NPC" messages, so selecting those entries does nothing.
							if (chatUiEntry.allowPlayerInteract) 
							{
								a.events.AddEvent(EventOpenPlayerInteractScreen.Create(
									chatUiEntry.fromDisplayName, 
									chatUiEntry.fromPlayerId, 
									true));
							}
						});
				};

			// Pads or trims a pooled copy of the stored tabs to exactly the default tab count.
			// With 2 stored and 4 defaults, tabs 2 and 3 are added with empty names and default
			// filters. With 5 stored and 4 defaults, the last one is removed. Existing entries
			// keep their own names and filters.
			using (GenericPools.GetList(out List<PreferencesSystem.State.ChatTabPreferenceItem> tempList, comps.preferences.ChatTabPreferenceItems))
			{
				IReadOnlyList<ChatConfigurationData.TabCollection> allDefaultTabs = visual.GetChatConfigurationData().GetDefaultTabsRo();
				for (int i = tempList.Count; i < allDefaultTabs.Count; ++i)
				{
					ChatConfigurationData.TabCollection defaultTab = allDefaultTabs[i];
					tempList.Add(new PreferencesSystem.State.ChatTabPreferenceItem()
					{
						tabName = string.Empty,
						systemFilters = defaultTab.SystemFilters,
						communityFilters = defaultTab.CommunityFilters,
					});
				}
				while(tempList.Count > allDefaultTabs.Count)
				{
					tempList.RemoveAt(tempList.Count - 1);
				}

				// A fresh list is stored because tempList is a pooled list scoped to this using
				// block.
				comps.preferences.SetChatTabPreferenceItems(new List<PreferencesSystem.State.ChatTabPreferenceItem>(tempList));
				visual.Initialize(
					comps.messaging.CurrentChatMode, 
					comps.preferences.ChatTabPreferenceItems,
					comps.localizationRo,
					comps.input);
			}
		}
		
		protected override void UpdateInternalWithVisual(ChatScreenVisual visual, Components comps)
		{
			// Events are handled first, so messages received this frame are added before
			// visibility and lock state are updated.
			EventHandlers.HandleEvents(comps.events, comps);

			bool isInWorldIntro = LansaLix.Ares.WorldGenerationHelper.IsCurrentWorldIntroStage(comps.worldGenerationDbRo, comps.globalGameData);
			bool isNpcDialogueOpen = comps.screens.IsScreenOpenAndVisible(ScreenName.NpcDialogue, out IScreen npcDialogueScreen);
			visual.SetOverrideVisible(isInWorldIntro, isNpcDialogueOpen);
			
			bool chatIsAvailable = comps.messaging.IsWebSocketAvailable();
			visual.SetChatIsAvailable(chatIsAvailable);

			// Re-evaluated every frame: the visual is locked while any other screen consumes
			// inputs and unlocked as soon as none does.
			if (comps.screens.IsAnyOtherScreenConsumingInputs(GetScreenName()))
			{
				screenStateHelper.Lock(visual);
			}
			else
			{
				screenStateHelper.Unlock(visual);
			}

			// Going from not consuming to consuming raises EventOpenChatScreen once. Staying in
			// either state raises nothing, and going back raises EventCloseChatScreen once.
			if (_active && !IsConsumingInputs())
			{
				_active = false;
				comps.events.AddEvent(EventCloseChatScreen.Create());
			}
			else if (!_active && IsConsumingInputs())
			{
				_active = true;
				comps.events.AddEvent(EventOpenChatScreen.Create());
			}
		}

        private void HandleChatEvent(IChatMessageBase evChatMessage, bool wasQueued, Components comps)
        {   
			ChatScreenVisual visual = GetVisualSpecific();
			if (visual != null)
			{
				ChatMessageIncoming chatMessage = evChatMessage.GetMessage();
				// The local player match ignores case, while the NPC sender check requires the
				// exact "FROM_NPC" id.
				bool messageFromLocalPlayer = comps.playerAccount.PlayerId.Equals(chatMessage.fromPlayerId, StringComparison.OrdinalIgnoreCase);
				bool messageFromAranSystem = chatMessage.fromPlayerId == "FROM_NPC";
				bool allowPlayerInteract = !messageFromLocalPlayer && !messageFromAranSystem;
				ProcessIncomingChatMessage(visual, chatMessage, evChatMessage.GetChatSystemFilterType(), allowPlayerInteract, comps);
			}
        }

		private void ProcessIncomingChatMessage(
			ChatScreenVisual visual, 
			ChatMessageIncoming chatMessage, 
			ChatSystemFilterType chatSystemFilterType, 
			bool allowPlayerInteract,
			Components comps)
		{
			// Draft pick messages are shown only when they come from another player. The local
			// player's own picks and NPC picks are discarded here.
			if (chatSystemFilterType == ChatSystemFilterType.DraftPicks && !allowPlayerInteract)
			{
				return;
			}

			MsgLocalizedText locMsgData = chatMessage.locMessage;
			// Sometimes we won't get localized data from the server (e.g. Photo Mode uses a special sanitizer so no need to re-process that)
			if (locMsgData == null)
			{
				locMsgData = MsgLocalizedText.Create(MsgLocKey.RawText, MsgLocArg.Text, chatMessage.message);
			}
            
			// Censoring is skipped for Alert mode and for the "system" channel, compared without
			// case. It runs before name wrapping, so only the message body is censored, never the
			// sender name.
			if (chatMessage.GetChatMode() != LansaLix.Ares.Networking.WebSocketMessage.ChatMode.Alert &&
				                                !chatMessage.channel.Equals("system", StringComparison.OrdinalIgnoreCase))
			{
				comps.messaging.CensorString(locMsgData);
			}

			if (!string.IsNullOrEmpty(chatMessage.fromDisplayName))
			{
				// Aran messages should have a special format for the name
				if (chatMessage.channel == "npcchat")
				{
					locMsgData = MsgLocalizedText.Create(MsgLocKey.ChatFormatFromNameNpc,
						MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, chatMessage.fromDisplayName),
						MsgLocalizedTextArg.CreateArg(MsgLocArg.Text, locMsgData));
				}
				else
				{
					// Formats nest from the inside out. For a dev team sender the result is
					// FromName(name, DevTeam(NoParse(text))); for other players the DevTeam layer
					// is absent. When the display name is empty, no wrapping happens.
					locMsgData = MsgLocalizedText.Create(MsgLocKey.ChatFormatNoParse,
						MsgLocalizedTextArg.CreateArg(MsgLocArg.Text, locMsgData));

					if (HttpRequestBase.IsDevTeamMemberPlayerId(chatMessage.fromPlayerId))
					{
						locMsgData = MsgLocalizedText.Create(MsgLocKey.ChatFormatDevTeam,
							MsgLocalizedTextArg.CreateArg(MsgLocArg.Text, locMsgData));
					}
					
					locMsgData = MsgLocalizedText.Create(MsgLocKey.ChatFormatFromName,
						MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, chatMessage.fromDisplayName),
						MsgLocalizedTextArg.CreateArg(MsgLocArg.Text, locMsgData));
				}
			}

			// Make a new chat entry from the message.
			ChatUIEntry chatUiEntry = new ChatUIEntry()
			{
				allowPlayerInteract = allowPlayerInteract,
				locText = locMsgData,
				channel = chatMessage.channel,
				fromDisplayName = chatMessage.fromDisplayName,
				fromPlayerId = chatMessage.fromPlayerId,
			};
			
			// The chat mode and filter type go with the entry so the visual can decide where it
			// appears.
			visual.AddIncomingChatMessage(chatUiEntry, chatMessage.GetChatMode(), chatSystemFilterType, comps.localizationRo);
		}
		
		private void HandleEventAdjustWorldScreenUIVisibility(EventAdjustWorldScreenUIVisibility ev, bool wasQueued, Components comps)
		{
			ChatScreenVisual visual = GetVisualSpecific();
			if (visual == null)
				return;
				
			// Only the All and Chat toggle types change this screen's visibility; other toggle
			// types are ignored.
			if (ev.ToggleType == WorldScreen.VisualToggleType.All || ev.ToggleType == WorldScreen.VisualToggleType.Chat)
			{
				visual.SetVisible(ev.EnableUI);
			}
		}

		/// <summary>
		/// Reports the visual's mode-changed flag, or false when no visual exists. The flag stays
		/// set until ClearVisualModeChanged resets it.
		/// </summary>
		public bool GetVisualModeChanged()
		{
			ChatScreenVisual visual = GetVisualSpecific();
			bool changedMode = false;
			if (visual != null)
			{
				changedMode = visual.VisualModeChanged;
			}
			return changedMode;
		}

		public void ClearVisualModeChanged()
		{
			ChatScreenVisual visual = GetVisualSpecific();
			if (visual != null)
			{
				visual.VisualModeChanged = false;
			}
		}

		public void SetVisualModeFull()
		{
			ChatScreenVisual visual = GetVisualSpecific();
			if (visual != null)
			{
				// There is sort of an annoying bug with the chat screen, especially when it opens. Hovering clicking or focusing isn't enough to expand.
				// Therefore, we need to mimic manually setting it to full with hover like the visual script does. 
				// Don't do it every time though. Because you can't click in the roids center if it does that.
				// Then we need to mimic manually setting it to full and let it get out of hover.
				float lastModeChangeTime = visual.LastModeChangeTime;
				// Full mode is forced only when at least 0.1 s have passed since the last mode
				// change. With the last change at 10.00 and now at 10.05, nothing happens; at
				// 10.20 the mode is set.
				if (UnityTime.Time.time - lastModeChangeTime > 0.1f)
				{
					visual.SetVisualMode(ChatScreenVisual.VisualMode.Full, false);
				}
			}
		}

		/// <summary>
		/// Forces Full mode right away, without the time check that SetVisualModeFull applies.
		/// </summary>
		public void ManuallyActivateInputFieldFromRadialMenu(InputSystem.State input)
		{
			ChatScreenVisual visual = GetVisualSpecific();
			if (visual == null)
				return;

			visual.SetVisualMode(ChatScreenVisual.VisualMode.Full, false);
		}
		/// <summary>
		/// After a language change, the chat mode labels, every tab's filters and the slash
		/// commands are rebuilt with the new localization.
		/// </summary>
		private void HandleEventOnCurrentLanguageChanged(EventOnCurrentLanguageChanged ev, bool wasQueued, Components comps)
		{
			ChatScreenVisual visual = GetVisualSpecific();
			if (visual != null)
			{
				visual.RefreshChatModeOptions(comps.localizationRo);
				visual.UpdateChatTabFilters(comps.preferences.ChatTabPreferenceItems, comps.localizationRo, -1);
				visual.RefreshChatModeSlashCommands(comps.localizationRo);
			}
		}

	}
}
