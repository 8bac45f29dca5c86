/*
 * Drives the chat panel. It keeps a fixed pool of message widgets for each chat mode and fills
 * them as messages arrive. It then filters, orders and stacks those widgets from the bottom using
 * the selected tab's filters. Initialize builds the pools and wires the callbacks;
 * AddIncomingChatMessage writes into a per-mode ring of widgets and then reruns the tab filter and
 * the layout. SetVisualMode switches between the compact Default view and the Full view, which
 * takes input. ApplyScreenInput routes each input signal through a fixed priority order (tab
 * settings, chat keys, buttons, dropdown, tabs, messages, click blockers) and reports whether it
 * consumed it, while Update watches the typed text for slash commands that change the chat mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static LansaLix.PreferencesSystem.State;
using LansaLix.Ares.Networking;
using LansaLix.Logging;
using LansaLix.ReplaySystem;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class ChatScreenVisual : BaseScreenVisual
    {
        /// <summary>
        /// NONE is the starting value of lastVisualMode, so the first SetVisualMode call, to
        /// Default or Full, always gets past the no-change check.
        /// </summary>
        public enum VisualMode
        {
            NONE,
            Default,
            Full
        }
        
        public const string ResourceName = "ChatScreenVisual";

        /// <summary>
        /// A ring buffer of widgets for one chat mode; headIndex is the slot holding the newest
        /// message and moves back one slot per message, wrapping to the last slot.
        /// </summary>
        private sealed class ChatPool
        {
            public int headIndex;
            public PrefabPoolingHelper<ChatUI> chatUIs;

            public ChatPool(ChatUI prefab)
            {
                chatUIs = new PrefabPoolingHelper<ChatUI>(prefab);
            }
        }
        
        private const float UnsetTime = -1.0f;
        
        [SerializeField] private List<GameObject> onlyFullModeObjects = new List<GameObject>();
        [SerializeField] private List<GameObject> onlyDefaultModeObjects = new List<GameObject>();
        
        [SerializeField] private ChatConfigurationData chatConfigurationData;
        [SerializeField] private GameUIGeneric fullModeBlockerGeneric;
        
        [Header("Top Area")]
        [SerializeField] private ChatTabSettingsUI chatTabSettingsUI;
        [SerializeField] private Transform tabTooltipPos;

        [Header("Middle Area")]
        [SerializeField] private Image chatViewport;
        [SerializeField] private RectTransform chatRt;
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private GameUIGeneric scrollbar;
        [SerializeField] private List<ChatTabUI> chatTabUIs = new List<ChatTabUI>();
        [Range(0f, 30f)]
        [SerializeField] private float yStartingOffset = 2f;
        /// <summary>
        /// Lower bound for the content height, and also the size of one page step when scrolling
        /// with the page keys.
        /// </summary>
        [SerializeField] [Range(0f, 300f)] private float minChatHeight;
        /// <summary>
        /// Distance from the bottom, in content units, within which new messages keep the view
        /// pinned to the newest message.
        /// </summary>
        [SerializeField] [Range(0f, 300f)] private float bottomAnchorRange = 30f;
        
        [Header("Bottom Area")]
        [SerializeField] private GameUIDropdown dropdown;
        [SerializeField] private Sprite dropdownActiveSprite;
        [SerializeField] private SpriteState dropdownActiveState;
        [SerializeField] private InputFieldContainer inputFieldContainer;
        [SerializeField] private GameUIButton xButton; // Go back to minimized state
        [SerializeField] private GameUIButton openButton; // Open state

        [Header("Editor Params")]
        [SerializeField] [Range(1, 100)] private int chatPoolSizePerMode = 50;
        [SerializeField] private ChatUI chatPrefab;

        public Action<int, ChatCommunityFilterType> OnToggleCommunityFilter;

        public Action<int, ChatSystemFilterType> OnToggleSystemFilter;

        public Action<int, string> OnTabNameChanged;
        public Action<string, string, Vector3> OnTabHovered;
        public Action OnTabUnhovered;

        public Action<WebSocketMessage.ChatMode> OnChatModeChanged;
        public Action<string> OnChatTextSent;
        public Action<ChatUIEntry> OnChatUiSelected;

        /// <summary>
        /// The tab whose filters were last applied; while it is null, new messages are only re-laid
        /// out, not filtered.
        /// </summary>
        private ChatTabUI lastChatTab;
        private VisualMode lastVisualMode;
        private bool isLocked;
        private bool isInitialized;
        /// <summary>
        /// Combined with lastNonOverrideVisibility in SetVisible: the panel shows only when the
        /// caller asked for it and neither the prologue nor NPC dialogue blocks it.
        /// </summary>
        private bool isOverrideVisible = true;

        private Sprite dropdownOriginalSprite;
        private SpriteState dropdownOriginalState;

        private readonly List<ChatConfigurationData.ChatModeSlashCommandLocalized> chatModeSlashCommands =
            new List<ChatConfigurationData.ChatModeSlashCommandLocalized>();
        private readonly Dictionary<WebSocketMessage.ChatMode, ChatPool> chatPoolsByMode = new Dictionary<WebSocketMessage.ChatMode, ChatPool>();
        /// <summary>
        /// Widgets that passed the current tab's filter, sorted newest first; PositionChatUIs
        /// stacks them from the bottom in this order, and ApplyScreenInput offers input only to
        /// these.
        /// </summary>
        private readonly List<ChatUI> currentlyVisibleChatUIs = new List<ChatUI>(100);
        private bool lastNonOverrideVisibility;
        
        /// <summary>
        /// Only Full mode takes keyboard input; Default and NONE do not, and this gates submit,
        /// escape and paging in ApplyScreenInput.
        /// </summary>
        public bool IsConsumingInputs => lastVisualMode == VisualMode.Full;
        
        /// <summary>
        /// Set on every real mode change and never cleared here, so whoever reads it is expected to
        /// reset it.
        /// </summary>
        public bool VisualModeChanged { get; set; }
        public float LastModeChangeTime { get; private set; }

        private Coroutine inputCoroutine;

        public override string GetResourceName()
        {
            return ResourceName;
        }

        protected override void OnDestroyInternal()
        {
            KillCoroutines();
        }

        /// <summary>
        /// Stops the pending delayed activation, if there is one, so at most one is ever
        /// outstanding.
        /// </summary>
        private void KillCoroutines()
        {
            if (inputCoroutine != null)
            {
                StopCoroutine(inputCoroutine);
                inputCoroutine = null;
            }
        }
        
        /// <summary>
        /// Detects a typed slash command once whitespace follows it. For "/party " the text without
        /// the slash and the trailing whitespace is "party", which is compared, ignoring case,
        /// against each localized command and its shortcut. Empty text fails StartsWith, so the
        /// last-character lookup only runs on text with at least one character.
        /// </summary>
        public void Update()
        {
            if (lastVisualMode == VisualMode.Full)
            {
                var message = inputFieldContainer.Text;
                if (message.StartsWith("/"))
                {
                    var lastChar = message[message.Length - 1];
                    if (char.IsWhiteSpace(lastChar))
                    {
                        // Trim last whitespace
                        message = message.Substring(1, message.Length - 1).TrimEnd();

                        // The first match wins: it raises OnChatModeChanged and clears the input,
                        // while text that matches no command stays in the field unchanged.
                        foreach (var pair in chatModeSlashCommands)
                        {
                            if (pair.slashCommandLocalized.Equals(message, StringComparison.OrdinalIgnoreCase) ||
                                pair.slashCommandShortcutLocalized.Equals(message, StringComparison.OrdinalIgnoreCase))
                            {
                                OnChatModeChanged?.Invoke(pair.chatMode);
                                inputFieldContainer.Clear();
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The pools are created here, so this must run before any message is added. The callback
        /// fields are read now and copied into the widgets and the settings UI, so reassigning
        /// OnChatUiSelected or the tab callbacks later does not reach them.
        /// </summary>
        public void Initialize(WebSocketMessage.ChatMode chatMode,
                               IReadOnlyList<ChatTabPreferenceItem> chatTabPreferenceItems,
                               LocalizationSystem.State.IReadonly localizationRo,
                               InputSystem.State input)
        {
            // Only these four modes get pools; AddIncomingChatMessage drops messages of any other
            // mode.
            chatPoolsByMode.Add(WebSocketMessage.ChatMode.Party, new ChatPool(chatPrefab));
            chatPoolsByMode.Add(WebSocketMessage.ChatMode.Local, new ChatPool(chatPrefab));
            chatPoolsByMode.Add(WebSocketMessage.ChatMode.Gameplay, new ChatPool(chatPrefab));
            chatPoolsByMode.Add(WebSocketMessage.ChatMode.Alert, new ChatPool(chatPrefab));

            // Each mode gets chatPoolSizePerMode widgets, e.g. 4 modes × 50 = 200. All are
            // parented under chatRt, placed at the origin and cleared before first use.
            foreach (var kvp in chatPoolsByMode)
            {
                for (var i = 0; i < chatPoolSizePerMode; i++)
                {
                    var chatUi = kvp.Value.chatUIs.InstantiateNew(chatRt);
                    chatUi.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                    chatUi.Clear();
                    chatUi.Initialize();
                    chatUi.OnSelected = OnChatUiSelected;
                }
            }
            
            PositionChatUIs();

            // The dropdown's original sprite and state must be captured before SetDropdownImage
            // first runs, because Default mode restores them. Tab 0 becomes the starting filter.
            if (!isInitialized)
            {
                dropdownOriginalSprite = dropdown.Button.image.sprite;
                dropdownOriginalState = dropdown.Button.spriteState;
                
                // Just need to do this once!
                UpdateChatTabFilters(chatTabPreferenceItems, localizationRo);
                SetFilterTab(chatTabUIs[0], true);
                RefreshChatModeOptions(localizationRo);
                SetCurrentChatMode(chatMode);
                RefreshChatModeSlashCommands(localizationRo);

                isInitialized = true;
            }
            
            chatTabSettingsUI.OnToggleCommunityFilter = OnToggleCommunityFilter;
            chatTabSettingsUI.OnToggleSystemFilter = OnToggleSystemFilter;
            chatTabSettingsUI.OnTabNameChanged = OnTabNameChanged;
            
            // The panel starts with input disabled, locked and in Default mode; the caller has to
            // unlock it and make chat available.
            SetChatIsAvailable(false);
            SetLocked(true);
            SetVisualMode(VisualMode.Default);
            
            inputFieldContainer.OnVirtualKeyboardSubmit = InnerOnChatTextSent;
            inputFieldContainer.Initialize(input);   
        }

        public ChatConfigurationData GetChatConfigurationData()
        {
            return chatConfigurationData;
        }

        /// <summary>
        /// Copies preferences to as many tabs as both lists allow, e.g. with 3 items and 5 tabs
        /// only tabs 0–2 change. A non-negative overrideSetChatTabSettings fills the settings panel
        /// for that tab and selects it, so it must be a valid index into both lists.
        /// </summary>
        public void UpdateChatTabFilters(IReadOnlyList<ChatTabPreferenceItem> chatTabPreferenceItems,
                                         LocalizationSystem.State.IReadonly localizationRo,
                                         int overrideSetChatTabSettings = -1)
        {
            var len = Math.Min(chatTabPreferenceItems.Count, chatTabUIs.Count);
            for (var i = 0; i < len; i++)
            {
                var chatTabPreferenceItem = chatTabPreferenceItems[i];
                var chatTabUI = chatTabUIs[i];

                chatTabUI.SetChatTabPreferenceItem(chatTabPreferenceItem);

                var tabName = GetTabName(i, localizationRo);
                chatTabUI.SetLabel(tabName);
            }

            if (overrideSetChatTabSettings != -1)
            {
                var chatTabPreferenceItem = chatTabPreferenceItems[overrideSetChatTabSettings];
                var tabName = GetTabName(overrideSetChatTabSettings, localizationRo);
                
                chatTabSettingsUI.Set(overrideSetChatTabSettings, tabName, chatTabPreferenceItem.communityFilters,
                                      chatTabPreferenceItem.systemFilters);

                SetFilterTab(chatTabUIs[overrideSetChatTabSettings], true);
            }
        }

        public void SetChatIsAvailable(bool setEnabled)
        {
            inputFieldContainer.enabled = setEnabled;
        }
        
        public override void SetLocked(bool setLocked)
        {
            isLocked = setLocked;
        }

        public void RefreshChatModeSlashCommands(LocalizationSystem.State.IReadonly localizationRo)
        {
            chatConfigurationData.GetChatModeSlashCommands(localizationRo, chatModeSlashCommands);
        }

        public void RefreshChatModeOptions(LocalizationSystem.State.IReadonly localizationRo)
        {
            chatConfigurationData.GetChatModeDisplayValues(localizationRo, out var optionTexts, out var optionColors);
            dropdown.SetOptions(optionTexts, optionColors);
        }

        /// <summary>
        /// An index outside the configured localizations leaves the dropdown on its current option.
        /// </summary>
        public void SetCurrentChatMode(WebSocketMessage.ChatMode chatMode)
        {
            var chatModeIndex = chatConfigurationData.GetIndexOfChatMode(chatMode);
            if (chatModeIndex >= 0 && chatModeIndex < chatConfigurationData.GetNumChatModeLocalizations())
            {
                dropdown.SetCurrentOption(chatModeIndex);
            }
        }

        /// <summary>
        /// Stores the override and reapplies the last requested visibility. E.g. SetVisible(true)
        /// during the prologue shows nothing, and once SetOverrideVisible(false, false) runs the
        /// panel appears without another SetVisible call.
        /// </summary>
        public void SetOverrideVisible(bool isInPrologue, bool isNpcDialogueScreenOpen)
        {
            isOverrideVisible = !isInPrologue && !isNpcDialogueScreenOpen;
            // Re-run base
            SetVisible(lastNonOverrideVisibility);
        }

        /// <summary>
        /// Keeps the caller's request apart from the override, so either can change later without
        /// losing the other.
        /// </summary>
        public override void SetVisible(bool visible)
        {
            lastNonOverrideVisibility = visible;
            base.SetVisible(lastNonOverrideVisibility && isOverrideVisible);
        }

        /// <summary>
        /// Clears and deactivates every pooled widget in all modes, but leaves each pool's
        /// headIndex and the visible list as they are.
        /// </summary>
        public void ClearAllChat()
        {
            foreach (var kvp in chatPoolsByMode)
            {
                foreach (var chatUI in kvp.Value.chatUIs.GetInstances())
                {
                    chatUI.Clear();
                    chatUI.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Writes the newest message into the slot just before the head. With 50 slots and
        /// headIndex 0, the first message goes to slot 49 and the next to 48. After 50 messages the
        /// 51st reuses slot 49, replacing the oldest message in that mode.
        /// </summary>
        public void AddIncomingChatMessage(ChatUIEntry chatUiEntry,
                                           WebSocketMessage.ChatMode chatMode,
                                           ChatSystemFilterType chatSystemFilterType,
                                           LocalizationSystem.State.IReadonly localizationRo)
        {
            if (!chatPoolsByMode.ContainsKey(chatMode))
            {
                return;
            }

            var chatPool = chatPoolsByMode[chatMode];
            
            // Update circular buffer
            var newHeadIdx = chatPool.headIndex - 1;
            if (newHeadIdx < 0)
            {
                // Wrap around
                newHeadIdx = chatPool.chatUIs.GetNumInstances() + newHeadIdx;
            }

            chatPool.headIndex = newHeadIdx;
            
            var chatUi = chatPool.chatUIs.GetAtIndex(chatPool.headIndex);
            chatUi.Set(chatUiEntry, chatMode, chatSystemFilterType, chatConfigurationData, localizationRo);
            chatUi.gameObject.SetActive(true);

            // If anchored on bottom, we want to move and expand chat
            var shouldAnchorToBottom = GetShouldAnchorToBottom();

            // shouldAnchorToBottom was read before this relayout because refiltering changes
            // chatRt's height, which would shift the measured distance from the bottom.
            if (lastChatTab != null)
            {
                SetFilterTab(lastChatTab, false);
            }
            else
            {
                PositionChatUIs();
            }

            // Only a view already at or near the bottom follows new messages; a reader who has
            // scrolled up keeps their place.
            if (shouldAnchorToBottom)
            {
                scrollRect.verticalNormalizedPosition = 0.0f;
            }
        }

        /// <summary>
        /// Ignores a request for the mode already in effect. Full focuses the input, pre-filling
        /// "/" when opened by the slash key so that Update can detect a command. Default closes the
        /// dropdown, restores its sprite, empties and unfocuses the input, and scrolls back to the
        /// bottom. Every pooled widget is then told whether to stay visible, which is true only in
        /// Full.
        /// </summary>
        public void SetVisualMode(VisualMode setVisualMode, bool fromSlashCommand = false)
        {
            if (setVisualMode == lastVisualMode)
            {
                return;
            }

            lastVisualMode = setVisualMode;
            VisualModeChanged = true;
            LastModeChangeTime = UnityTime.Time.time;
            
            onlyFullModeObjects.ForEach(obj => obj.SetActive(lastVisualMode == VisualMode.Full));
            onlyDefaultModeObjects.ForEach(obj => obj.SetActive(lastVisualMode == VisualMode.Default));
            
            // Any mode change closes the tab settings panel.
            chatTabSettingsUI.gameObject.SetActive(false);
            // The viewport catches pointer input only in Full mode.
            chatViewport.raycastTarget = lastVisualMode == VisualMode.Full;

            if (lastVisualMode == VisualMode.Full)
            {
                if (fromSlashCommand)
                {
                    inputFieldContainer.Text = "/";
                }
                inputFieldContainer.ActivateInputField();
            }
            else if (lastVisualMode == VisualMode.Default)
            {
                // Closing the dropdown first makes SetDropdownImage pick the original sprite
                // rather than the active one.
                dropdown.Close();
                SetDropdownImage();
                inputFieldContainer.Text = String.Empty;
                inputFieldContainer.DeactivateInputField();
                scrollRect.verticalNormalizedPosition = 0.0f;
            }

            foreach (var kvp in chatPoolsByMode)
            {
                foreach (var chatUI in kvp.Value.chatUIs.GetInstances())
                {
                    chatUI.SetForceVisible(lastVisualMode == VisualMode.Full);
                }
            }
        }

        /// <summary>
        /// Focuses the input two frames after the call rather than at once; a repeated call cancels
        /// the pending one first.
        /// </summary>
        public void ManuallyActivateInputField()
        {
            KillCoroutines();
            inputCoroutine = StartCoroutine(InnerActivateInputField());
        }

        private IEnumerator InnerActivateInputField()
        {
            yield return null;
            yield return null;
            
            inputFieldContainer.ActivateInputField();
        }

        /// <summary>
        /// Rebuilds currentlyVisibleChatUIs from all pools using the tab's filters, then re-lays
        /// them out. A tab with no preference item changes nothing except the tab highlight, which
        /// still goes to lastChatTab. fromExplicitClick also scrolls to the newest message.
        /// </summary>
        private void SetFilterTab(ChatTabUI chatTabUI, bool fromExplicitClick)
        {
            var chatTabPreferenceItem = chatTabUI.ChatTabPreferenceItem;
            if (chatTabPreferenceItem != null)
            {
                lastChatTab = chatTabUI;
            
                var communityFilter = chatTabPreferenceItem.communityFilters;
                var systemFilter = chatTabPreferenceItem.systemFilters;
                
                currentlyVisibleChatUIs.Clear();
                foreach (var kvp in chatPoolsByMode)
                {
                    foreach (var chatUI in kvp.Value.chatUIs.GetInstances())
                    {
                        // A widget with no height holds no message; it is skipped and its active
                        // state is left unchanged.
                        if (chatUI.PreferredHeight <= 0.0f)
                        {
                            continue;
                        }

                        var chatMode = chatUI.ChatMode;

                        bool matchesChatMode;
                        // Local and Party need their community flag set on the tab, Gameplay
                        // always passes this step, and any other mode fails it here.
                        switch (chatMode)
                        {
                            case WebSocketMessage.ChatMode.Local:
                                matchesChatMode = communityFilter.HasFlag(ChatCommunityFilterType.Local);
                                break;
                            case WebSocketMessage.ChatMode.Party:
                                matchesChatMode = communityFilter.HasFlag(ChatCommunityFilterType.Party);
                                break;
                            case WebSocketMessage.ChatMode.Gameplay:
                                matchesChatMode = true;
                                break;
                            default:
                                matchesChatMode = false;
                                break;
                        }

                        var chatUISystemFilter = chatUI.ChatSystemFilterType;
                        // A message passes the system filter if it is always on, or if it shares
                        // at least one listed flag with the tab. E.g. a tab with Pings and
                        // CombatSelf admits a CombatSelf message but not a StatusEnemy one.
                        var matchesSystemFilter = chatUISystemFilter.HasFlag(ChatSystemFilterType.AlwaysOn);
                        // pings, combat_self, combat_party, combat_enemy, draft_picks, status_self, status_party, status_enemy, npc
                        matchesSystemFilter |= systemFilter.HasFlag(ChatSystemFilterType.Pings) && chatUISystemFilter.HasFlag(ChatSystemFilterType.Pings);
                        matchesSystemFilter |= systemFilter.HasFlag(ChatSystemFilterType.CombatSelf) && chatUISystemFilter.HasFlag(ChatSystemFilterType.CombatSelf);
                        matchesSystemFilter |= systemFilter.HasFlag(ChatSystemFilterType.CombatParty) && chatUISystemFilter.HasFlag(ChatSystemFilterType.CombatParty);
                        matchesSystemFilter |= systemFilter.HasFlag(ChatSystemFilterType.CombatEnemy) && chatUISystemFilter.HasFlag(ChatSystemFilterType.CombatEnemy);
                        matchesSystemFilter |= systemFilter.HasFlag(ChatSystemFilterType.DraftPicks) && chatUISystemFilter.HasFlag(ChatSystemFilterType.DraftPicks);
                        matchesSystemFilter |= systemFilter.HasFlag(ChatSystemFilterType.StatusSelf) && chatUISystemFilter.HasFlag(ChatSystemFilterType.StatusSelf);
                        matchesSystemFilter |= systemFilter.HasFlag(ChatSystemFilterType.StatusParty) && chatUISystemFilter.HasFlag(ChatSystemFilterType.StatusParty);
                        matchesSystemFilter |= systemFilter.HasFlag(ChatSystemFilterType.StatusEnemy) && chatUISystemFilter.HasFlag(ChatSystemFilterType.StatusEnemy);
                        matchesSystemFilter |= systemFilter.HasFlag(ChatSystemFilterType.NpcChat) && chatUISystemFilter.HasFlag(ChatSystemFilterType.NpcChat);

                        // Alert messages bypass both filters; every other mode needs both the mode
                        // and the system filter to match.
                        var matchesChatFilter = chatMode == WebSocketMessage.ChatMode.Alert || matchesChatMode && matchesSystemFilter;
                        chatUI.gameObject.SetActive(matchesChatFilter);

                        if (matchesChatFilter)
                        {
                            currentlyVisibleChatUIs.Add(chatUI);
                        }
                    }
                }

                // Sorts newest first, so the newest widget is placed at the bottom offset.
                currentlyVisibleChatUIs.Sort((a, b) => a.Timestamp > b.Timestamp ? -1 : 1);

                PositionChatUIs();

                if (fromExplicitClick)
                {
                    scrollRect.verticalNormalizedPosition = 0.0f;
                }
            }
            
            // Only lastChatTab is passed true; every other tab is passed false.
            foreach (var go in chatTabUIs)
            {
                go.SetActive(go == lastChatTab);
            }
        }

        /// <summary>
        /// Stacks the visible widgets upward from yStartingOffset and sets each one's height to its
        /// preferred height. E.g. with an offset of 2 and heights of 20 and 30, they sit at 2 and
        /// 22 and the content height is 52. That height is raised to minChatHeight if minChatHeight
        /// is larger.
        /// </summary>
        private void PositionChatUIs()
        {
            // Since this is an anchored to bottom situation, we start by looking at the base yOffset.
            var yOffset = yStartingOffset;
            foreach (var chatUI in currentlyVisibleChatUIs)
            {
                var chatUiLayout = chatUI.PreferredHeight;
                // Inactive or empty widgets take no space and do not advance the offset.
                if (!chatUI.gameObject.activeSelf || chatUiLayout <= 0.0f)
                {
                    continue;
                }

                var rectTransform = chatUI.GetRectTransform();
                rectTransform.anchoredPosition = new Vector2(0.0f, yOffset);
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, chatUiLayout);

                // Adjust for next loop
                yOffset += chatUiLayout;
            }
            
            chatRt.sizeDelta = new Vector2(chatRt.sizeDelta.x, Mathf.Max(yOffset, minChatHeight)); // still add an offset buffer
        }

        /// <summary>
        /// In a ScrollRect, normalized 0 is the bottom, so the normalized position times the
        /// content height gives the distance from the bottom. E.g. 0.05 × 400 = 20 is within the
        /// default 30, so it counts as anchored. Default mode always counts as anchored.
        /// </summary>
        private bool GetShouldAnchorToBottom()
        {
            // IMPORTANT: We use 0.0f because we anchor from the bottom check distance from normalized position 0 after scrolling.
            return scrollRect.verticalNormalizedPosition * chatRt.sizeDelta.y <= bottomAnchorRange ||
                   lastVisualMode == VisualMode.Default;
        }

        /// <summary>
        /// Hides every pooled widget and empties the visible list, so no message receives input
        /// until SetFilterTab runs again.
        /// </summary>
        private void InstaHideAllChats()
        {
            foreach (var kvp in chatPoolsByMode)
            {
                foreach (var chatUI in kvp.Value.chatUIs.GetInstances())
                {
                    chatUI.Hide();
                }
            }
            currentlyVisibleChatUIs.Clear();
        }
        
        /// <summary>
        /// Shows the active sprite and state while the dropdown is open, and the ones saved in
        /// Initialize otherwise.
        /// </summary>
        private void SetDropdownImage()
        {
            if (dropdown.Open)
            {
                dropdown.Button.image.sprite = dropdownActiveSprite;
                dropdown.Button.spriteState = dropdownActiveState;
            }
            else
            {
                dropdown.Button.image.sprite = dropdownOriginalSprite;
                dropdown.Button.spriteState = dropdownOriginalState;
            }
        }

        /// <summary>
        /// Returns the tab's own name from its preferences, falling back to the localized default
        /// name from the configuration. Both the configuration's tabs and chatTabUIs must have the
        /// index; otherwise it asserts and returns an empty string.
        /// </summary>
        private string GetTabName(int tabIndex, LocalizationSystem.State.IReadonly localizationRo)
        {
            var chatConfigurationDataTabsRo = GetChatConfigurationData().GetDefaultTabsRo();
            var chatConfigHasIndex = IEnumerableUtility.HasIndex(chatConfigurationDataTabsRo, tabIndex);
            var tabUiListHasIndex = IEnumerableUtility.HasIndex(chatTabUIs, tabIndex);

            Log.Assert(LogGroups.UI, chatConfigHasIndex && tabUiListHasIndex);
            if (!chatConfigHasIndex || !tabUiListHasIndex)
            {
                return string.Empty;
            }

            var tabName = chatTabUIs[tabIndex].ChatTabPreferenceItem?.tabName ?? string.Empty;
            if (string.IsNullOrEmpty(tabName))
            {
                tabName = localizationRo.Localize(chatConfigurationDataTabsRo[tabIndex].TabNameKey);
            }

            return tabName;
        }
        
        /// <summary>
        /// Acts only in Full mode. Empty or whitespace-only text is not sent but still closes the
        /// input. Other text is trimmed before OnChatTextSent, e.g. "  hi " becomes "hi".
        /// </summary>
        private void InnerOnChatTextSent(string text)
        {
            if (IsConsumingInputs)
            {
                if (!string.IsNullOrWhiteSpace(text))
                {
                    text = text.Trim();
                    OnChatTextSent?.Invoke(text);
                }

                SetVisualMode(VisualMode.Default);
                inputFieldContainer.Clear();
            }
        }

        /// <summary>
        /// Returns true when the input is consumed and false to let it pass on; while locked,
        /// nothing is consumed. The checks run in order and the first one that consumes wins, so
        /// moving a block changes which control gets an input that several controls could take.
        /// </summary>
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            if (isLocked)
            {
                return false;
            }

            // Chat TAB Settings open, only eat inputs for that screen
            if (chatTabSettingsUI.gameObject.activeSelf && chatTabSettingsUI.ApplyScreenInput(inputSignal))
            {
                return true;
            }

            var input = inputSignal.InputName;
            switch (input)
            {
                // The slash key opens Full mode with "/" already typed. Once Full mode is open,
                // the key is not consumed here and falls through to the later checks.
                case GameInputName.ChatSlash:
                    if (!IsConsumingInputs)
                    {
                        SetVisualMode(VisualMode.Full, true);
                        return true;
                    }

                    break;
                // The chat key submits in Full mode and opens Full mode otherwise; it is consumed
                // in both cases.
                case GameInputName.Chat:
                    if (IsConsumingInputs)
                    {
                        InnerOnChatTextSent(inputFieldContainer.Text);
                    }
                    else
                    {
                        SetVisualMode(VisualMode.Full);
                    }

                    return true;
                // Escape and back discard the draft, return to Default and hide all messages;
                // outside Full mode they pass through.
                case GameInputName.EscapeScreen:
                case GameInputName.BGeneric:
                    if (IsConsumingInputs)
                    {
                        inputFieldContainer.Clear();
                        SetVisualMode(VisualMode.Default);
                        InstaHideAllChats();
                        return true;
                    }

                    break;
                // Each page moves by minChatHeight as a share of the content height. With
                // minChatHeight 100 and content 400 the step is 0.25; when the content is no
                // taller than minChatHeight the step is 1, a full jump. Page up adds because
                // normalized 1 is the top, and the result is clamped to 0–1.
                case GameInputName.ChatPageUp:
                    if (IsConsumingInputs)
                    {
                        // Setting the normalized value here will trigger the same as the user text scroll thumb dragging
                        scrollRect.verticalNormalizedPosition += minChatHeight / Mathf.Max(chatRt.sizeDelta.y, minChatHeight);
                        scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition);
                        return true;
                    }
                    break;
                // Same step as page up, subtracted toward the bottom.
                case GameInputName.ChatPageDown:
                    if (IsConsumingInputs)
                    {
                        // Setting the normalized value here will trigger the same as the user text scroll thumb dragging
                        scrollRect.verticalNormalizedPosition -= minChatHeight / Mathf.Max(chatRt.sizeDelta.y, minChatHeight);
                        scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition);
                        return true;
                    }
                    break;
            }

            // XButton
            if (xButton.TryTrigger(inputSignal))
            {
                // The close button acts like escape: Default mode and all messages hidden at once.
                SetVisualMode(VisualMode.Default);
                InstaHideAllChats();
                return true;
            }

            if (openButton.TryTrigger(inputSignal))
            {
                SetVisualMode(VisualMode.Full);
                return true;
            }

            // When a choice closes the dropdown, the mode at the selected index is reported and
            // the input is refocused.
            if (dropdown.TryClose(inputSignal))
            {
                var selectedOption = dropdown.CurrentOptionIndex;
                OnChatModeChanged?.Invoke(chatConfigurationData.GetChatModeAtIndex(selectedOption));
                inputFieldContainer.ActivateInputField();
                return true;
            }

            // Any other input the dropdown takes opens Full mode, sets its sprite to match whether
            // it is open, and reports the currently selected mode.
            if (dropdown.ApplyScreenInput(inputSignal, null))
            {
                SetVisualMode(VisualMode.Full);
                SetDropdownImage();
                
                var selectedOption = dropdown.CurrentOptionIndex;
                OnChatModeChanged?.Invoke(chatConfigurationData.GetChatModeAtIndex(selectedOption));
                inputFieldContainer.ActivateInputField();
                return true;
            }

            // Tabs are checked by index so the settings panel knows which tab it edits. A click
            // selects the tab's filters and closes the settings panel; hover, leave and settings
            // inputs apply only to tabs that have preferences.
            for (var i = 0; i < chatTabUIs.Count; i++)
            {
                var chatTabUI = chatTabUIs[i];
                var square = chatTabUI.GetButton();
                var chatTabPreferenceItem = chatTabUI.ChatTabPreferenceItem;

                // Chat TABS: Filter options
                if (square.TryTrigger(inputSignal))
                {
                    SetFilterTab(chatTabUI, true);
                    chatTabSettingsUI.gameObject.SetActive(false);
                    return true;
                }
                
                if (square.IsGameUIComponent(inputSignal.GameUI) && chatTabPreferenceItem != null)
                {
                    switch (inputSignal.InputName)
                    {
                        case GameInputName.PointerEnter:
                        {
                            if (chatTabSettingsUI.gameObject.activeSelf)
                            {
                                // break leaves only the switch, so while the settings panel is
                                // open the hover is not consumed and the loop moves on to the next
                                // tab.
                                break;
                            }

                            chatTabUI.GetTooltipStrings(out var tooltipTitle, out var tooltipBody);
                            OnTabHovered?.Invoke(tooltipTitle, tooltipBody, tabTooltipPos.transform.position);
                            return true;
                        }
                        case GameInputName.PointerExit:
                        {
                            if (chatTabSettingsUI.gameObject.activeSelf)
                            {
                                break;
                            }
                    
                            OnTabUnhovered?.Invoke();
                            return true;
                        }
                        case GameInputName.ChatTabSettings:
                        {
                            SetFilterTab(chatTabUI, true);
                                
                            // The localization state comes from the screen's components. With any
                            // other component type, the assert fires and the tab name is empty.
                            var localizationRo = (comps is ChatScreen.Components components)
                                ? components.localizationRo
                                : null;
                            Log.Assert(LogGroups.UI, localizationRo != null);
                            
                            var tabName = localizationRo != null
                                ? GetTabName(i, localizationRo)
                                : "";

                            chatTabSettingsUI.Set(i, tabName, chatTabPreferenceItem.communityFilters,
                                                  chatTabPreferenceItem.systemFilters);
                            chatTabSettingsUI.gameObject.SetActive(true);
                            OnTabUnhovered?.Invoke();
                            return true;
                        }
                    }
                }
            }
            
            
            // Message delegate (if the message eats the input)
            foreach (var chatUI in currentlyVisibleChatUIs)
            {
                // Only filtered, visible messages can claim the input, tried newest first.
                if (chatUI.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }

            // Check for and process over blockers below here
            if (input == GameInputName.Click)
            {
                // We clicked on the scrollbar - stop input from propagating
                if (scrollbar.gameObject.activeSelf && scrollbar.IsGameUIComponent(inputSignal.GameUI))
                {
                    // Clicks on the scrollbar are consumed so they do not count as a click outside
                    // the chat.
                    return true;
                }
                
                // Clicks on the Full-mode blocker are kept in the same way.
                if (fullModeBlockerGeneric.gameObject.activeSelf && fullModeBlockerGeneric.IsGameUIComponent(inputSignal.GameUI))
                {
                    return true;
                }

                // Any other click returns to Default but is not consumed, so the caller can pass
                // it on.
                SetVisualMode(VisualMode.Default);
            }

            return false;
        }
    }
}
