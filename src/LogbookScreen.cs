/*
 * Runs the logbook screen. It builds the player's collection lists once from asset-library data,
 * then wires every LogbookScreenVisual callback so its work is queued through AddCallback. It
 * answers world and UI events by refreshing the quest, season and collection wrappers.
 * InitializeInternal subscribes the handlers and creates the collection, quest and superlative
 * wrappers; OnRegisterVisual then syncs lock and mastery flags with the world state, hands
 * everything to the visual, picks the opening tab and, after a run ends, plays the end-run
 * sequence. Actions that wait on the world or the server lock the visual, and the matching event
 * handlers unlock it. Leaderboard pages are fetched asynchronously from the challenge service, and
 * closing fades out, unloads the scene and destroys the screen.
 */
using Cinemachine;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using LansaLix.ReplaySystem;
using System;
using System.Collections.Generic;
using UnityEngine;
using static LansaLix.PlayerCollectionsWrapper;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    [ScreenName(ScreenName.Logbook)]
    public sealed class LogbookScreen : BaseScreen<LogbookScreenVisual, LogbookScreen.Components>
    {
        /// <summary>
        /// Why the screen was opened. EndRunFlow is the value that changes behaviour: it stops
        /// music on register, plays the end-run sequence, hides the logbook while the level pass or
        /// cosmetics screen is visible, and returns to the hub on close.
        /// </summary>
        public enum OpenReason
        {
            PlayerInput,
            EndRunFlow,
        }

        /// <summary>
        /// Signature of the leaderboard page request the visual raises. The screen passes the
        /// arguments unchanged and in this order to GetLeaderboardSlice, where page is ignored when
        /// focusPlayer is true and the friends-only flag becomes a list of platform friend IDs.
        /// </summary>
        public delegate void OnLeaderboardRefreshPageRequestedDelegate(int playerCountOption, bool focusPlayer, bool onlySteamFriends, int page, int entriesPerPage, bool isTodaysChallenge);

        /// <summary>
        /// Members used by the callbacks but not declared here, such as events, localizationRo,
        /// networkRo, screens, audioRequest and gamepadUIContextSystem, come from the base
        /// Components type.
        /// </summary>
        public sealed class Components : BaseScreen<LogbookScreenVisual, LogbookScreen.Components>.Components
        {
            public AssetLibrary assetLibrary;
            public ClientAssetDB clientAssetDb;
            public WorldClient worldClient;
            public GameFsmSystem.State.IReadonly gameFsmRo;
            public WorldState.IReadonly worldStateRo;
            public FriendshipDB.IReadonly friendshipDbRo;
            public QuestDB.IReadonly questDbRo;
            public LansaLix.Ares.PlayerRecordDBV2.IReadonly playerRecordDbRo;
            public WorldGenerationDB.IReadonly worldGenerationDbRo;
            public RunTrackingSystem.State.IReadonly runTrackingSystemStateRo;
            public LoadWorldSystem.State loadWorldSystemState;
            public NetworkSystem.State network;
            public IPlayerAccountSystemStateReadonly playerAccount;
            public IPlatformSystemState platform;

            public QuestSystem.State.IReadonly questSystemStateRo;

            /// <summary>
            /// Caches references from the application state. The friendship, quest, player-record
            /// and world-generation views are taken from worldStateRo at this point, so they follow
            /// the world state the world client returned when initialization ran.
            /// </summary>
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                assetLibrary = appState.AssetLibrary;
                clientAssetDb = appState.ClientAssetDB;
                worldClient = appState.WorldClient;
                gameFsmRo = appState.GetGameFsmRo();
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                friendshipDbRo = worldStateRo.GetFriendshipDBRo();
                questDbRo = worldStateRo.GetQuestDBRo();
                playerRecordDbRo = worldStateRo.GetPlayerRecordDBRo();
                worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
                runTrackingSystemStateRo = appState.RunTrackingState;
                loadWorldSystemState = appState.LoadWorld;
                network = appState.Network;
                playerAccount = appState.PlayerAccount;
                platform = appState.Platform;
                questSystemStateRo = appState.QuestState;
            }

            /// <summary>
            /// Clears only the world-state view and the views derived from it. The asset library,
            /// world client, system states, network, account and platform references stay assigned
            /// until the next InitInternal overwrites them.
            /// </summary>
            public override void DeinitInternal()
            {
                worldStateRo = null;
                friendshipDbRo = null;
                questDbRo = null;
                playerRecordDbRo = null;
                worldGenerationDbRo = null;
            }
        }

        /// <summary>
        /// Arguments for opening the logbook, read once in InitializeInternal through an as-cast. A
        /// screen opened with other params, or none, gets a null openParams and falls back to
        /// defaults: no initial tab handling, leaderboard player count 1, no player focus and
        /// today's daily challenge.
        /// </summary>
        public sealed class OpenParams : IScreenOpenParams
        {
            public OpenReason OpenReason { get; private set; }
            /// <summary>
            /// The only constructor assigns every property, so these initializers never survive
            /// construction. Passing Tab.NONE makes OnRegisterVisual choose the tab from the
            /// visual's gleam status.
            /// </summary>
            public LogbookScreenVisual.Tab InitialTab { get; private set; } = LogbookScreenVisual.Tab.Season;
            public QuestType? QuestType { get; private set; }
            public QuestData QuestData { get; private set; }
            /// <summary>
            /// Sent as partySize in leaderboard requests, and also used to ask the visual how many
            /// entries fit on one page.
            /// </summary>
            public int LeaderboardPlayerCountOption { get; private set; } = 1;
            /// <summary>
            /// When true, the first leaderboard request targets the local player's ID and uses page
            /// 0 instead of a page number.
            /// </summary>
            public bool LeaderboardFocusPlayerOnOpen { get; private set; }
            /// <summary>
            /// Compared with BackendChallengeService.DailyChallengeOffsetToday when the leaderboard
            /// first loads. An equal value requests today's board (offset 0); any other value
            /// requests offset -1. This is the only property with a public setter, so it can change
            /// after construction.
            /// </summary>
            public int DailyChallengeOffset { get; set; }

            public OpenParams(OpenReason openReason, LogbookScreenVisual.Tab initialTab, QuestType? questType, QuestData questData, int leaderboardPlayerCountOption, bool leaderboardFocusPlayerOnOpen, int dailyChallengeOffset)
            {
                OpenReason = openReason;
                InitialTab = initialTab;
                QuestType = questType;
                QuestData = questData;
                LeaderboardPlayerCountOption = leaderboardPlayerCountOption;
                LeaderboardFocusPlayerOnOpen = leaderboardFocusPlayerOnOpen;
                DailyChallengeOffset = dailyChallengeOffset;
            }
        }

        /// <summary>
        /// Asset library keys of the lists read in InitializeInternal. If TryGetData fails for a
        /// key, that category stays empty and no error is logged.
        /// </summary>
        private const string DraftableAbilityListDataGuid = "6hsNhmUC";
        private const string AllVestigesLootListDataGuid = "QAgrXo76";
        private const string ConsumableWorldItemLootListDataGuid = "O0OTMWII";
        private const string ConsumableAllFishLootListDataGuid = "BhXuVmxK";
        private const string ConsumableAllKeyLootListDataGuid = "rxpyO1SQ";

        private readonly HashSet<string> questsUndirtied = new HashSet<string>();

        /// <summary>
        /// Set from the open arguments in InitializeInternal. It is null when the screen was opened
        /// without LogbookScreen.OpenParams, and every reader checks for that.
        /// </summary>
        private LogbookScreen.OpenParams openParams;

        /// <summary>
        /// Each wrapper is created only while the field is null, so it is built once per screen
        /// instance and survives reinitialization. The collection lock and mastery flags are
        /// recomputed from the world state in OnRegisterVisual and RefreshCollectionsWrapper.
        /// </summary>
        private PlayerCollectionsWrapper playerCollectionsWrapper;
        private PlayerQuestsWrapper playerQuestsWrapper;
        private PlayerSuperlativeWrapper playerSuperlativesWrapper;

        protected override SystemId EventSystemId => SystemId.LogbookScreen;

        /// <summary>
        /// The close handler and the gamepad layer event both use this name, so it identifies the
        /// screen everywhere it is destroyed or announced.
        /// </summary>
        public override ScreenName GetScreenName()
        {
            return ScreenName.Logbook;
        }

        /// <summary>
        /// The close handler unloads the scene under this same name, so loading and unloading both
        /// go through this method.
        /// </summary>
        public override string GetVisualSceneToLoad()
        {
            return "Logbook";
        }

        public override string GetVisualResourceName()
        {
            return "LogbookScreenVisual";
        }

        public override bool ShouldDrawWorldBehind()
        {
            return false;
        }

        protected override LoadingScreen.DisplayParams GetFadeTransitionParams()
        {
            return DefaultFullScreenFadeTransition;
        }

        /// <summary>
        /// True only when params exist and their reason is EndRunFlow. A null openParams counts as
        /// a normal opening.
        /// </summary>
        private bool FromEndRunFlow => (openParams != null && openParams.OpenReason == OpenReason.EndRunFlow);

        /// <summary>
        /// Runs before the visual exists. It subscribes the event handlers, stores the open params
        /// and builds the collection, quest and superlative wrappers, which OnRegisterVisual later
        /// requires to be non-null.
        /// </summary>
        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            // subscribe to general events
            {
                // Every handler receives the Components instance. Handlers that touch the visual
                // fetch it again with GetVisualSpecific and skip their work when it is null.
                EventHandlers.Subscribe<EventCloseLogbookScreen>(comps.events, HandleEventCloseLogbookScreen);
                EventHandlers.Subscribe<EventOnQuestTrackingChanged>(comps.events, HandleEventOnQuestTrackingChanged);
                EventHandlers.Subscribe<EventGrantSeasonReward>(comps.events, HandleEventGrantSeasonReward);
                EventHandlers.Subscribe<EventOnCosmeticsOwnedUpdated>(comps.events, HandleEventOnCosmeticsOwnedUpdated);
                EventHandlers.Subscribe<EventPendingSeasonRewardGrantFailed>(comps.events, HandleEventGrantSeasonRewardFailed);
                EventHandlers.Subscribe<EventOnCurrentLanguageChanged>(comps.events, HandleEventOnCurrentLanguageChanged);
            }

            screenStateHelper.CheckCloseScreen();

            // Because this is an as-cast, params of any other type yield null instead of an
            // exception.
            openParams = screenParams as LogbookScreen.OpenParams;

            // Everything in this block reads static asset data, so it runs only the first time.
            // Each entry starts without world-state flags; they are filled in when the visual
            // registers.
            if (playerCollectionsWrapper == null)
            {
                playerCollectionsWrapper = new PlayerCollectionsWrapper();

                // Only loot tickets whose loot resolves to EquipmentData become vestige entries.
                // Tickets with no loot data, or with another loot type, are skipped.
                if (comps.assetLibrary.TryGetData(AllVestigesLootListDataGuid, out LootListData allVestigesLootListData))
                {
                    foreach (LootTicketData lootTicketData in allVestigesLootListData.LootTickets)
                    {
                        LootData lootData = lootTicketData.GetLootData();
                        if (lootData != null
                            && lootData.TryGetLoot(out IItemable loot, out Type lootType)
                            && lootType == typeof(EquipmentData))
                        {
                            EquipmentData itemData = loot as EquipmentData;
                            if (itemData != null)
                            {
                                playerCollectionsWrapper.vestigeWrappers.Add(new PlayerCollectionsWrapper.VestigeWrapper(itemData));
                            }
                        }
                    }
                }

                // sort vestige list
                LocalizationSystem.State.IReadonly localizationRo = comps.localizationRo;
                // Orders by RarityType value, then by en-US name compared case-insensitively. The
                // names are localized in a fixed culture, so the order does not change with the
                // player's language. Example: two vestiges of equal rarity named Zephyr and amber
                // sort as amber, then Zephyr.
                playerCollectionsWrapper.vestigeWrappers.Sort((PlayerCollectionsWrapper.VestigeWrapper a, PlayerCollectionsWrapper.VestigeWrapper b) =>
                {
                    RarityType rarityA = a.equipmentData.Rarity;
                    RarityType rarityB = b.equipmentData.Rarity;
                    if (rarityA != rarityB)
                    {
                        return rarityA.CompareTo(rarityB);
                    }
                    else
                    {
                        string nameA = localizationRo.Localize(a.equipmentData.NameKey, null, null, true, "en-US");
                        string nameB = localizationRo.Localize(b.equipmentData.NameKey, null, null, true, "en-US");
                        return string.Compare(nameA, nameB, StringComparison.InvariantCultureIgnoreCase);
                    }
                });

                // The ability list is the draftable list followed by every character class's
                // starter abilities, in asset order. This list is not sorted here.
                if (comps.assetLibrary.TryGetData(DraftableAbilityListDataGuid, out AbilityListData abilityListData))
                {
                    foreach (AbilityData data in abilityListData.Abilities)
                    {
                        playerCollectionsWrapper.abilityWrappers.Add(new AbilityWrapper(data, localizationRo));
                    }
                }
                IReadOnlyList<CharacterClassData> characterClassDataList = comps.assetLibrary.GetDataList<CharacterClassData>();
                foreach (CharacterClassData characterClassData in characterClassDataList)
                {
                    foreach (AbilityData starterAbilityData in characterClassData.StarterAbilities)
                    {
                        playerCollectionsWrapper.abilityWrappers.Add(new AbilityWrapper(starterAbilityData, localizationRo));
                    }
                }

                // The three consumable lists are read the same way as the vestiges. Each list tags
                // its entries with a ConsumableType (Potion, Fish or Key), which the sort below
                // compares first.
                if (comps.assetLibrary.TryGetData(ConsumableWorldItemLootListDataGuid, out LootListData consumableWorldItemLootListData))
                {
                    foreach (LootTicketData itemTicketData in consumableWorldItemLootListData.LootTickets)
                    {
                        LootData lootData = itemTicketData.GetLootData();
                        if (lootData != null
                            && lootData.TryGetLoot(out IItemable loot, out Type lootType)
                            && lootType == typeof(EquipmentData))
                        {
                            EquipmentData itemData = loot as EquipmentData;
                            if (itemData != null)
                            {
                                playerCollectionsWrapper.consumableWrappers.Add(new PlayerCollectionsWrapper.ConsumableWrapper(itemData, ConsumableWrapper.ConsumableType.Potion));
                            }
                        }
                    }
                }

                if (comps.assetLibrary.TryGetData(ConsumableAllFishLootListDataGuid, out LootListData consumableAllFishLootListData))
                {
                    foreach (LootTicketData fishTicketData in consumableAllFishLootListData.LootTickets)
                    {
                        LootData lootData = fishTicketData.GetLootData();
                        if (lootData != null
                            && lootData.TryGetLoot(out IItemable loot, out Type lootType)
                            && lootType == typeof(EquipmentData))
                        {
                            EquipmentData itemData = loot as EquipmentData;
                            if (itemData != null)
                            {
                                playerCollectionsWrapper.consumableWrappers.Add(new PlayerCollectionsWrapper.ConsumableWrapper(itemData, ConsumableWrapper.ConsumableType.Fish));
                            }
                        }
                    }
                }

                if (comps.assetLibrary.TryGetData(ConsumableAllKeyLootListDataGuid, out LootListData consumableAllKeyLootListData))
                {
                    foreach (LootTicketData keyTicketData in consumableAllKeyLootListData.LootTickets)
                    {
                        LootData lootData = keyTicketData.GetLootData();
                        if (lootData != null
                            && lootData.TryGetLoot(out IItemable loot, out Type lootType)
                            && lootType == typeof(EquipmentData))
                        {
                            EquipmentData itemData = loot as EquipmentData;
                            if (itemData != null)
                            {
                                playerCollectionsWrapper.consumableWrappers.Add(new PlayerCollectionsWrapper.ConsumableWrapper(itemData, ConsumableWrapper.ConsumableType.Key));
                            }
                        }
                    }
                }

                // sort consumable list
                playerCollectionsWrapper.consumableWrappers.Sort((PlayerCollectionsWrapper.ConsumableWrapper a, PlayerCollectionsWrapper.ConsumableWrapper b) =>
                {
                    // Consumables are ordered by ConsumableType enum value, then by rarity, then
                    // by en-US name. Two entries of different types are ordered by type alone,
                    // even if the later one has a lower rarity; two entries of the same type and
                    // rarity fall back to the name.
                    PlayerCollectionsWrapper.ConsumableWrapper.ConsumableType typeA = a.consumableType;
                    PlayerCollectionsWrapper.ConsumableWrapper.ConsumableType typeB = b.consumableType;

                    if (typeA != typeB)
                    {
                        return typeA.CompareTo(typeB);
                    }

                    RarityType rarityA = a.consumableData.Rarity;
                    RarityType rarityB = b.consumableData.Rarity;

                    if (rarityA != rarityB)
                    {
                        return rarityA.CompareTo(rarityB);
                    }
                    else
                    {
                        string nameA = localizationRo.Localize(a.consumableData.NameKey, null, null, true, "en-US");
                        string nameB = localizationRo.Localize(b.consumableData.NameKey, null, null, true, "en-US");

                        return string.Compare(nameA, nameB, StringComparison.InvariantCultureIgnoreCase);
                    }
                });
            }

            // Created once and bound to the local entity handle and state views available at that
            // moment. The quest wrapper also keeps its own expansion, selection and tracking
            // state, which the callbacks change.
            if (playerQuestsWrapper == null)
            {
                playerQuestsWrapper = new PlayerQuestsWrapper(comps.networkRo.LocalEntityHandleInWorld, comps.questSystemStateRo, comps.runTrackingSystemStateRo, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
            }

            if (playerSuperlativesWrapper == null)
            {
                playerSuperlativesWrapper = new PlayerSuperlativeWrapper(
                    comps.network.LocalEntityHandleInWorld,
                    comps.worldClient.GetWorldEngineRo(),
                    comps.worldStateRo,
                    comps.assetLibrary
                );
            }
        }

        /// <summary>
        /// Wires the visual's callbacks, syncs the wrappers with the world state, initializes the
        /// visual and applies the opening tab. If a wrapper is missing, it logs an error and
        /// returns before any callback is wired or the gamepad layer is announced.
        /// </summary>
        protected override void OnRegisterVisual(LogbookScreenVisual visual, Components comps)
        {
            // With no valid local entity there is nothing to show, so the screen only queues its
            // own close event and wires nothing.
            if (comps.networkRo.LocalEntityHandleInWorld.IsInvalid)
            {
                comps.events.AddEvent(EventCloseLogbookScreen.Create());
                return;
            }

            if (playerCollectionsWrapper == null)
            {
                Log.Error(LogGroups.UI, "Expected playerCollectionsWrapper to be non-null");
                return;
            }

            if (playerQuestsWrapper == null)
            {
                Log.Error(LogGroups.UI, "Expected playerQuestsWrapper to be non-null");
                return;
            }

            if (playerSuperlativesWrapper == null)
            {
                Log.Error(LogGroups.UI, "Expected playerSuperlativesWrapper to be non-null");
                return;
            }

            // reset undirtied set associated with quest category changes
            questsUndirtied.Clear();

            // Every visual callback below only forwards its body through AddCallback. The body
            // then works with the Components instance it is handed instead of capturing this
            // method's argument.
            visual.OnXButtonSelected = (FMODUnity.EventReference? audioRef) =>
            {
                // Locks the visual before queuing the close. The optional sound is played only
                // when the visual supplies a reference.
                AddCallback((comps) =>
                {
                    screenStateHelper.Lock(visual);

                    if (audioRef.HasValue)
                    {
                        comps.events.AddEvent(EventPlaySound.Create(audioRef.Value));
                    }

                    comps.events.AddEvent(EventCloseLogbookScreen.Create());
                });
            };

            visual.OnGenericUnhover = () =>
            {
                AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventUnhoverUI.Create());
                });
            };

            // Expanding a container or selecting a set changes the quest wrapper's own state,
            // which RefreshQuestsWrapper then pushes to the visual. Buttons without data are
            // ignored.
            visual.OnQuestSetContainerButtonSelected = (QuestSetContainerButtonUI questSetContainerButton) =>
            {
                AddCallback((comps) =>
                {
                    if (playerQuestsWrapper != null && questSetContainerButton.QuestSetContainerData != null)
                    {
                        playerQuestsWrapper.ExpandQuestSetContainer(questSetContainerButton.QuestSetContainerData);
                        RefreshQuestsWrapper(visual, comps);
                    }
                });
            };

            visual.OnQuestSetButtonSelected = (QuestSetButtonUI questSetButton) =>
            {
                AddCallback((comps) =>
                {
                    if (playerQuestsWrapper != null && questSetButton.QuestSetData != null)
                    {
                        playerQuestsWrapper.SelectQuestSet(questSetButton.QuestSetData);
                        RefreshQuestsWrapper(visual, comps);
                    }
                });
            };

            // The reward hover variants differ only in their payload. All of them pass the local
            // in-world entity and disable the right-click helper, and only item rewards also
            // enable the quest reward helper.
            visual.OnQuestItemRewardHovered = (IItemable item, InventoryItemUI ui) =>
            {
                AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventHoverUI.Create(comps.networkRo.LocalEntityHandleInWorld, item, EntityHandle.InvalidEntity, ui.LeftTooltipPos, ui.RightTooltipPos, TooltipAnchor.RightCenter).DisableRightClickHelper().EnableQuestRewardHelper());
                });
            };

            visual.OnQuestAbilityRewardHovered = (AbilityData abilityData, InventoryItemUI ui) =>
            {
                AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventHoverUI.Create(comps.networkRo.LocalEntityHandleInWorld, abilityData, ui.LeftTooltipPos, ui.RightTooltipPos, TooltipAnchor.RightCenter).DisableRightClickHelper());
                });
            };

            visual.OnQuestCosmeticRewardHovered = (CosmeticData cosmeticData, InventoryItemUI ui) =>
            {
                AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventHoverUI.Create(comps.networkRo.LocalEntityHandleInWorld, cosmeticData, ui.LeftTooltipPos, ui.RightTooltipPos, TooltipAnchor.RightCenter).DisableRightClickHelper());
                });
            };

            visual.OnQuestValueRewardHovered = (long value, HoverItemValueType valueType, InventoryItemUI ui) =>
            {
                AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventHoverUI.Create(comps.networkRo.LocalEntityHandleInWorld, value, valueType, ui.LeftTooltipPos, ui.RightTooltipPos, TooltipAnchor.RightCenter).DisableRightClickHelper());
                });
            };

            visual.OnQuestRewardUnhovered = () =>
            {
                AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventUnhoverUI.Create());
                });
            };

            // Untrackable quests are ignored. The maximum is checked only when a quest is about to
            // be tracked. Example: with a maximum of 5 and 5 already tracked, selecting an
            // untracked quest opens the quest-maximum dialog, while selecting a tracked one still
            // untracks it.
            visual.OnQuestTrackQuestSelected = (QuestData questData, bool isTracked) =>
            {
                AddCallback((comps) =>
                {
                    if (questData.Untrackable)
                    {
                        return;
                    }

                    int numTrackedQuests = playerQuestsWrapper?.GetNumTrackedQuests() ?? 0;
                    int maxTrackedQuests = comps.assetLibrary.GetOrLoadGlobalGameData().GetMaxTrackedQuests();

                    if (!isTracked && numTrackedQuests >= maxTrackedQuests)
                    {
                        comps.events.AddEvent(EventScreenOpen.Create(ScreenName.GeneralDialog, new SimpleDialogScreenVisual.OpenParams(DialogType.Logbook_QuestMaximum)));
                    }
                    else
                    {
                        // HandleEventOnQuestTrackingChanged releases this lock. The command asks
                        // for the opposite of the quest's current tracked state.
                        screenStateHelper.Lock(visual);

                        WorldCommandChangeQuestTracking command = new WorldCommandChangeQuestTracking(comps.networkRo.LocalEntityHandleInWorld, questData.Guid, !isTracked);
                        comps.worldClient.BufferWorldCommand(command);
                    }
                });
            };

            // Moves gamepad selection from a card to its first active vestige icon. If the card
            // has no active icon, the current selection stays as it is.
            visual.OnCollectionCardXGenericPressed = (CardUI card) =>
            {
                AddCallback((comps) =>
                {
                    IReadOnlyList<VestigeIconUI> icons = card.VestigeIcons;
                    foreach (VestigeIconUI icon in icons)
                    {
                        if (icon.gameObject.activeSelf)
                        {
                            NavigationHelper.SetNavigationSelectable(icon.Button.GetSelectable());
                            break;
                        }
                    }
                });
            };

            // Clears any open tooltip and returns gamepad selection from the vestige icon to its
            // card.
            visual.OnCollectionVestigeIconGamepadCloseInputPressed = (CardUI card) =>
            {
                AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventUnhoverUI.Create());
                    NavigationHelper.SetNavigationSelectable(card.Button.GetSelectable());
                });
            };

            // The localization context comes from a pool and is disposed at the end of the using
            // block, so the visual has to use it during the call. The ability is previewed with
            // the local entity as both source and target and with no ability-in-use handle.
            visual.OnCollectionAugmentSelected = (AbilityData abilityData, AbilityUpgradeData abilityUpgradeData) =>
            {
                AddCallback((comps) =>
                {
                    EntityHandle networkEntity = comps.networkRo.LocalEntityHandleInWorld;
                    using (AbilityDataLocalizationContext.GetFromPool(abilityData, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, networkEntity, networkEntity, DamagePreviewType.AbilityData, comps.worldStateRo, comps.localizationRo, comps.assetLibrary, out AbilityDataLocalizationContext context))
                    {
                        visual.SetCollectionAbilityHovered(abilityData, abilityUpgradeData, context);
                    }
                });
            };

            // Vestige selection also reports mastery from the world state, while consumables
            // always pass false. Ability and Augment modes show the ability with base amounts and
            // no upgrade data. Items whose data is not EquipmentData, or that lack ability data,
            // show nothing.
            visual.OnCollectionItemSelected = (InventoryItemUI ui, CollectionInnerAreaUI.Mode mode) =>
            {
                AddCallback((comps) =>
                {
                    if (mode == CollectionInnerAreaUI.Mode.Vestige)
                    {
                        EquipmentData equipmentData = ui.ItemData as EquipmentData;
                        if (equipmentData != null)
                        {
                            using (EquipmentDataLocalizationContext.GetFromPool(comps.networkRo.LocalEntityHandleInWorld, equipmentData, ui.ItemEntityHandle, DamagePreviewType.EquipmentData, comps.worldStateRo, comps.assetLibrary, out EquipmentDataLocalizationContext context))
                            {
                                bool mastered = InventoryDBHelper.IsVestigeMastered(comps.networkRo.LocalEntityHandleInWorld, equipmentData, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
                                visual.SetCollectionVestigeOrConsumableHovered(equipmentData, ui.ItemEntityHandle, mastered, context);
                            }
                        }
                    }
                    else if (mode == CollectionInnerAreaUI.Mode.Ability || mode == CollectionInnerAreaUI.Mode.Augment)
                    {
                        if (ui.AbilityData != null)
                        {
                            EntityHandle networkEntity = comps.networkRo.LocalEntityHandleInWorld;
                            using (AbilityDataLocalizationContext.GetFromPool(ui.AbilityData, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, networkEntity, networkEntity, DamagePreviewType.AbilityData, comps.worldStateRo, comps.localizationRo, comps.assetLibrary, out AbilityDataLocalizationContext context))
                            {
                                context.SetUseBaseAmount(true);
                                visual.SetCollectionAbilityHovered(ui.AbilityData, null, context);
                            }
                        }
                    }
                    else if (mode == CollectionInnerAreaUI.Mode.Consumable)
                    {
                        EquipmentData equipmentData = ui.ItemData as EquipmentData;
                        if (equipmentData != null)
                        {
                            using (EquipmentDataLocalizationContext.GetFromPool(comps.networkRo.LocalEntityHandleInWorld, equipmentData, ui.ItemEntityHandle, DamagePreviewType.EquipmentData, comps.worldStateRo, comps.assetLibrary, out EquipmentDataLocalizationContext context))
                            {
                                visual.SetCollectionVestigeOrConsumableHovered(equipmentData, ui.ItemEntityHandle, false, context);
                            }
                        }
                    }
                });
            };

            // Hover tooltips are raised only in Vestige, Ability and Consumable modes, so Augment
            // items queue no event here. The ability tooltip passes true as its last argument
            // instead of calling DisableRightClickHelper.
            visual.OnCollectionItemHovered = (InventoryItemUI ui, CollectionInnerAreaUI.Mode mode) =>
            {
                AddCallback((comps) =>
                {
                    if (mode == CollectionInnerAreaUI.Mode.Vestige)
                    {
                        EquipmentData equipmentData = ui.ItemData as EquipmentData;
                        if (equipmentData != null)
                        {
                            comps.events.AddEvent(EventHoverUI.Create(comps.network.LocalEntityHandleInWorld, equipmentData, EntityHandle.InvalidEntity, ui.LeftTooltipPos, ui.RightTooltipPos, TooltipAnchor.RightCenter).DisableRightClickHelper());
                        }
                    }
                    else if (mode == CollectionInnerAreaUI.Mode.Ability)
                    {
                        if (ui.AbilityData != null)
                        {
                            comps.events.AddEvent(EventHoverUI.Create(comps.network.LocalEntityHandleInWorld, ui.AbilityData, ui.LeftTooltipPos, ui.RightTooltipPos, TooltipAnchor.RightCenter, true));
                        }
                    }
                    else if (mode == CollectionInnerAreaUI.Mode.Consumable)
                    {
                        EquipmentData equipmentData = ui.ItemData as EquipmentData;
                        if (equipmentData != null)
                        {
                            comps.events.AddEvent(EventHoverUI.Create(comps.network.LocalEntityHandleInWorld, equipmentData, EntityHandle.InvalidEntity, ui.LeftTooltipPos, ui.RightTooltipPos, TooltipAnchor.RightCenter).DisableRightClickHelper());
                        }
                    }
                });
            };

            // The vestige set tooltip anchors at the right-top of the card, while the other
            // collection tooltips anchor at the right-center.
            visual.OnCollectionVestigeIconHovered = (VestigeSetState set, CardUI card) =>
            {
                AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventHoverUI.Create(comps.networkRo.LocalEntityHandleInWorld, set, card.LeftTooltipPos, card.RightTooltipPos, TooltipAnchor.RightTop));
                });
            };

            visual.OnCollectionVestigeIconUnhovered = () =>
            {
                AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventUnhoverUI.Create());
                });
            };

            // The card builds its own hover event from the status effect database view. A null
            // result means the card has nothing to show, and no event is queued.
            visual.OnCollectionCardHovered = (CardUI card) =>
            {
                AddCallback((comps) =>
                {
                    EventHoverUI eventHover = card.CreateHelperHoverEvent(comps.networkRo.LocalEntityHandleInWorld, comps.worldStateRo.GetStatusEffectDBRo());
                    if (eventHover != null)
                    {
                        comps.events.AddEvent(eventHover);
                    }
                });
            };

            visual.OnCollectionElementUnhovered = () =>
            {
                AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventUnhoverUI.Create());
                });
            };

            // Always clears the hover, but starts a claim only when SeasonHelper accepts the
            // reward for the local player. The lock taken here is released by
            // HandleEventGrantSeasonReward or HandleEventGrantSeasonRewardFailed. The claim event
            // carries LocalEntityHandle rather than the in-world handle.
            visual.OnSeasonRewardSelected = (SeasonRewardData rewardData) =>
            {
                AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventUnhoverUI.Create());
                    if (SeasonHelper.IsSeasonRewardValidForPlayer(comps.networkRo.LocalEntityHandleInWorld, rewardData.Guid, comps.worldStateRo, comps.assetLibrary))
                    {
                        screenStateHelper.Lock(visual);
                        comps.events.AddEvent(EventOnClaimSeasonRewardStart.Create(comps.networkRo.LocalEntityHandle, rewardData));
                    }
                });
            };

            // Chooses one tooltip from the first reward part present: cosmetic, cosmetic bundle,
            // equipment, premium currency, then trinket currency. Example: a reward with no
            // cosmetic or equipment, CurrencyAmount 100 and TrinketCurrencyAmount 50 shows only
            // the premium currency. A reward with none of these shows no tooltip.
            visual.OnSeasonRewardHovered = (SeasonRewardData rewardData, string helperTitle, string helperDescription, Vector3 botPos) =>
            {
                AddCallback((comps) =>
                {
                    EventHoverUI hover = null;

                    if (rewardData.CosmeticData != null)
                    {
                        hover = EventHoverUI.Create(comps.networkRo.LocalEntityHandleInWorld, rewardData.CosmeticData, botPos, botPos, TooltipAnchor.MiddleTop);
                    }
                    else if (rewardData.CosmeticBundleData != null)
                    {
                        hover = EventHoverUI.Create(comps.networkRo.LocalEntityHandleInWorld, rewardData.CosmeticBundleData, EntityHandle.InvalidEntity, botPos, botPos, TooltipAnchor.MiddleTop);
                    }
                    else if (rewardData.EquipmentData != null)
                    {
                        hover = EventHoverUI.Create(comps.network.LocalEntityHandleInWorld, rewardData.EquipmentData, EntityHandle.InvalidEntity, botPos, botPos, TooltipAnchor.MiddleTop);
                    }
                    else if (rewardData.CurrencyAmount > 0)
                    {
                        hover = EventHoverUI.Create(comps.network.LocalEntityHandleInWorld, rewardData.CurrencyAmount, HoverItemValueType.PremiumCurrency, botPos, botPos, TooltipAnchor.MiddleTop);
                    }
                    else if (rewardData.TrinketCurrencyAmount > 0)
                    {
                        hover = EventHoverUI.Create(comps.network.LocalEntityHandleInWorld, rewardData.TrinketCurrencyAmount, HoverItemValueType.TrinketCurrency, botPos, botPos, TooltipAnchor.MiddleTop);
                    }

                    if (hover != null)
                    {
                        // Every season tooltip gets the fancy frame and the helper title and
                        // description supplied by the visual.
                        comps.events.AddEvent(hover.DisableRightClickHelper().EnableFancyFrame().AppendManualHelper(helperTitle, helperDescription));
                    }
                });
            };

            visual.OnSeasonRewardUnhovered = () =>
            {
                AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventUnhoverUI.Create());
                });
            };

            // Shows a fixed localized victory-details text, titled with the quest's localized
            // name.
            visual.OnVictoryBoardQuestHovered = (QuestData questData, Vector3 leftPos, Vector3 rightPos, TooltipAnchor anchor) =>
            {
                AddCallback((comps) =>
                {
                    string infoOverwriteText = comps.localizationRo.Localize("UI_Logbook_VictoryDetails");
                    string questName = comps.localizationRo.Localize(questData.NameKey);
                    comps.events.AddEvent(EventHoverUI.Create(comps.networkRo.LocalEntityHandleInWorld, infoOverwriteText, questName, null, leftPos, rightPos, anchor));
                });
            };

            visual.OnVictoryBoardQuestUnhovered = () =>
            {
                AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventUnhoverUI.Create());
                });
            };

            // Acts only while the reward is still pending for the local player. It locks the
            // visual and sends the server a refresh of owned cosmetics for that reward;
            // HandleEventOnCosmeticsOwnedUpdated releases the lock. A reward that is not pending
            // does nothing.
            visual.OnVictoryBoardRewardSelected = (SeasonRewardData rewardData, CosmeticData cosmeticData) =>
            {
                AddCallback((comps) =>
                {
                    bool isPending = comps.worldStateRo.GetSeasonDBRo().IsSeasonRewardPending(comps.network.LocalEntityHandleInWorld, rewardData.Guid);
                    if (isPending)
                    {
                        screenStateHelper.Lock(visual);
                        comps.events.AddEvent(EventUnhoverUI.Create());
                        comps.worldClient.SendMessageToServer(new ClientMessageRefreshCosmeticsOwned(comps.playerAccount.PlayerId, rewardData.Guid));
                    }
                });
            };

            visual.OnVictoryBoardRewardHovered = (CosmeticData cosmeticData, Vector3 bottomPos) =>
            {
                AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventHoverUI.Create(comps.network.LocalEntityHandleInWorld, cosmeticData, bottomPos, bottomPos, TooltipAnchor.MiddleTop));
                });
            };

            visual.OnVictoryBoardRewardUnhovered = () =>
            {
                AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventUnhoverUI.Create());
                });
            };

            // Both leaderboard callbacks end in GetLeaderboardSlice. The initial load takes its
            // arguments from openParams, while later pages use whatever the visual requests.
            visual.OnInitializeLeaderboard = () =>
            {
                AddCallback((comps) =>
                {
                    InitializeLeaderboardEntries(comps);
                });
            };

            visual.OnLeaderboardRefreshPageRequested = (int playerCountOption, bool focusPlayer, bool onlySteamFriends, int page, int entriesPerPage, bool isTodaysChallenge) =>
            {
                AddCallback((comps) =>
                {
                    GetLeaderboardSlice(playerCountOption, focusPlayer, onlySteamFriends, page, entriesPerPage, isTodaysChallenge, comps);
                });
            };

            // Selecting a superlative set changes the wrapper's selection and pushes the whole
            // wrapper back to the visual. Buttons without set data are ignored.
            visual.OnSuperlativeSetButtonSelected = (superlativesButton) =>
            {
                AddCallback((comps) =>
                {
                    SuperlativeSetData selectedSuperlativesData = superlativesButton.SuperlativeSetData;
                    if (selectedSuperlativesData == null)
                    {
                        return;
                    }

                    if (playerSuperlativesWrapper == null)
                    {
                        return;
                    }

                    playerSuperlativesWrapper.SelectSuperlativeSet(selectedSuperlativesData);
                    visual.SetSuperlativesWrapper(playerSuperlativesWrapper);
                });
            };

            comps.worldStateRo.GetAbilityDBRo();

            // synchronize the player's collections with the world state after the screen has loaded
            if (playerCollectionsWrapper != null)
            {
                // Vestiges get both a lock flag and a mastery flag. Abilities and their nested
                // ascension wrappers are locked unless all their required player record conditions
                // hold. Consumables only get a lock flag.
                foreach (VestigeWrapper vestigeWrapper in playerCollectionsWrapper.vestigeWrappers)
                {
                    EquipmentData vestigeData = vestigeWrapper.equipmentData;
                    vestigeWrapper.isLocked = !InventoryDBHelper.IsItemUnlocked(comps.networkRo.LocalEntityHandleInWorld, vestigeData, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
                    vestigeWrapper.isMastered = InventoryDBHelper.IsVestigeMastered(comps.networkRo.LocalEntityHandleInWorld, vestigeData, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
                }

                foreach (AbilityWrapper abilityWrapper in playerCollectionsWrapper.abilityWrappers)
                {
                    AbilityData abilityData = abilityWrapper.abilityData;

                    abilityWrapper.isLocked = !PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(comps.networkRo.LocalEntityHandleInWorld, abilityData.RequiredPlayerRecordConditions, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
                    foreach (AbilityWrapper ascentionWrapper in abilityWrapper.ascenionAbilityWrappers)
                    {
                        AbilityData ascentionAbilityData = ascentionWrapper.abilityData;
                        ascentionWrapper.isLocked = !PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(comps.networkRo.LocalEntityHandleInWorld, ascentionAbilityData.RequiredPlayerRecordConditions, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
                    }
                }

                foreach (PlayerCollectionsWrapper.ConsumableWrapper consumableWrapper in playerCollectionsWrapper.consumableWrappers)
                {
                    EquipmentData consumableData = consumableWrapper.consumableData;
                    consumableWrapper.isLocked = !InventoryDBHelper.IsItemUnlocked(comps.networkRo.LocalEntityHandleInWorld, consumableData, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
                }
            }

            // claimed season rewards are judged by the world state at the start of the run, if that snapshot is available
            WorldState.IReadonly worldStateForClaims = comps.runTrackingSystemStateRo.WorldStateAtRunStartRo ?? comps.worldStateRo;

            // The end-run sequence receives this same season wrapper. It is built from the claims
            // state chosen above and the current world state.
            PlayerSeasonWrapper playerSeasonWrapper = new PlayerSeasonWrapper(comps.networkRo.LocalEntityHandleInWorld, comps.worldClient.GetWorldEngineRo(), worldStateForClaims, comps.worldStateRo, comps.assetLibrary);
            IReadOnlyList<CharacterClassData> characterClassDatas = comps.assetLibrary.GetDataList<CharacterClassData>();

            bool isOfflineMode = comps.offline.IsOfflineMode();

            // The visual receives every wrapper and state view here. The quest refresh, record
            // updates and tab selection below all act on the initialized visual.
            visual.Initialize(comps.network.LocalEntityHandleInWorld, isOfflineMode, playerQuestsWrapper, playerCollectionsWrapper, playerSeasonWrapper, playerSuperlativesWrapper, characterClassDatas, comps.clientAssetDb, comps.events.GetEventDB(), comps.worldStateRo, comps.worldClient.GetWorldEngineRo(), comps.questSystemStateRo, comps.localizationRo, comps.assetLibrary);
            RefreshQuestsWrapper(visual, comps);

            // Marks each record the visual lists for screen opening as set. A command is buffered
            // only for records that are not already true, so opening again after the world has
            // applied them queues nothing.
            foreach (PlayerRecordVariableData playerRecordVariableData in visual.OnScreenOpenPlayerRecords)
            {
                bool recordIsSet = PlayerRecordQuerySystem.MakeSimpleBoolVariableQuery(comps.networkRo.LocalEntityHandleInWorld, playerRecordVariableData.Guid, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
                if (!recordIsSet)
                {
                    comps.worldClient.BufferWorldCommand(new WorldCommandSetPlayerRecord(comps.networkRo.LocalEntityHandleInWorld, playerRecordVariableData.Guid, true));
                }
            }

            // handle initially selected tab
            if (openParams != null)
            {
                // With Tab.NONE, the tab comes from the visual's gleam status in the priority
                // Quests, Season, VictoryBoard, falling back to Quests. Example: season and
                // victory gleam on with quest gleam off opens Season.
                LogbookScreenVisual.Tab initialTab = openParams.InitialTab;
                if (initialTab == LogbookScreenVisual.Tab.NONE)
                {
                    visual.GetGleamStatus(out bool questGlean, out bool seasonGleam, out bool victoryGleam);

                    if (questGlean)
                    {
                        initialTab = LogbookScreenVisual.Tab.Quests;
                    }
                    else if (seasonGleam)
                    {
                        initialTab = LogbookScreenVisual.Tab.Season;
                    }
                    else if (victoryGleam)
                    {
                        initialTab = LogbookScreenVisual.Tab.VictoryBoard;
                    }
                    else
                    {
                        initialTab = LogbookScreenVisual.Tab.Quests;
                    }
                }
                visual.SetNextTab(initialTab);

                // A specific quest is expanded when one was given. Otherwise the wrapper opens to
                // the requested type, or to QuestType's default value when no type was given.
                if (initialTab == LogbookScreenVisual.Tab.Quests)
                {
                    if (openParams.QuestData != null)
                    {
                        visual.ExpandSelectedQuestData(playerQuestsWrapper, openParams.QuestData);
                    }
                    else
                    {
                        playerQuestsWrapper.OpenToQuestType(openParams.QuestType.GetValueOrDefault());
                    }

                    RefreshQuestsWrapper(visual, comps);
                    // Gamepad focus moves to the visual's first selectable only while the gamepad
                    // context is in UI mode.
                    if (comps.gamepadUIContextSystem.Mode == GamepadUIContextSystem.Mode.UI)
                    {
                        NavigationHelper.SetNavigationSelectable(visual.FirstGamepadSelectable);
                    }
                }
                else if (initialTab == LogbookScreenVisual.Tab.Leaderboard)
                {
                    // Only the Quests and Leaderboard tabs get extra setup here; every other tab
                    // is only set as the next tab.
                    visual.InitializeLeaderboardEntries();
                }
            }

            if (FromEndRunFlow)
            {
                // stop combat music
                comps.audioRequest.StopMusic();

                // Collects the vestiges mastered during the run into a new list. The end-run
                // sequence receives that list together with the daily-challenge flag and the
                // season and quest wrappers.
                List<EquipmentData> vestigesMasteredThisRun = new List<EquipmentData>();
                comps.runTrackingSystemStateRo.GetVestigesMasteredThisRun(comps.networkRo.LocalEntityHandleInWorld, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary, vestigesMasteredThisRun);

                visual.PlayEndRunSequence(comps.worldGenerationDbRo.GetIsDailyChallenge(), playerSeasonWrapper, playerQuestsWrapper, vestigesMasteredThisRun);
            }

            // Announced last, after setup succeeded; the early returns above skip it. The close
            // handler removes the layer again.
            comps.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));
        }

        /// <summary>
        /// Loads the first leaderboard page, never filtered to friends. Without open params it uses
        /// player count 1, no focus and today's challenge, and the page size comes from the visual
        /// for that player count. Example: a DailyChallengeOffset equal to today's offset requests
        /// today's board, and any other offset requests the other board.
        /// </summary>
        private void InitializeLeaderboardEntries(Components comps)
        {
            LogbookScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            int playerCountOption = 1;
            bool focusPlayer = false;
            int dailyChallengeOffset = BackendChallengeService.DailyChallengeOffsetToday;

            if (openParams != null)
            {
                playerCountOption = openParams.LeaderboardPlayerCountOption;
                focusPlayer = openParams.LeaderboardFocusPlayerOnOpen;
                dailyChallengeOffset = openParams.DailyChallengeOffset;
            }

            int entriesPerPage = visual.GetNumLeaderboardEntriesPerPage(playerCountOption);
            GetLeaderboardSlice(playerCountOption, focusPlayer, false, 0, entriesPerPage, dailyChallengeOffset == BackendChallengeService.DailyChallengeOffsetToday, comps);
        }

        /// <summary>
        /// Builds one leaderboard request and turns on the spinner. The visual is looked up again
        /// inside the reply, because it can be null by the time the reply arrives.
        /// </summary>
        private void GetLeaderboardSlice(int playerCountOption, bool focusPlayer, bool onlySteamFriends, int page, int entriesPerPage, bool isTodaysChallenge, Components comps)
        {
            LogbookScreenVisual visual = GetVisualSpecific();
            if (visual != null)
            {
                visual.SetLeaderboardSpinnerActive(true);
            }

            // friendPlayerIds stays null unless friends-only is requested. With friends-only and
            // no friends, the array is empty rather than null.
            string[] friendPlayerIds = null;
            if (onlySteamFriends)
            {
                List<PlatformFriend> platformFriends = comps.platform.GetFriends();
                friendPlayerIds = new string[platformFriends.Count];
                for (int i = 0; i < platformFriends.Count; ++i)
                {
                    friendPlayerIds[i] = platformFriends[i].playerId;
                }
            }

            // Example: focusPlayer true with page 3 sends page 0 and the local player ID as
            // target, while focusPlayer false with page 3 sends page 3 and an empty target.
            // isTodaysChallenge true sends offset 0, and false sends -1.
            BackendChallengeService.GetDailyChallengeLeaderboardRequestData requestData = new BackendChallengeService.GetDailyChallengeLeaderboardRequestData
            {
                offset = isTodaysChallenge ? 0 : -1,
                partySize = playerCountOption,
                page = focusPlayer ? 0 : page,
                limit = entriesPerPage,
                targetPlayerId = focusPlayer ? comps.playerAccount.PlayerId : string.Empty,
                friendPlayerIds = friendPlayerIds,
            };
            // If the challenge service is null, the null-conditional call sends no request. On
            // success the entries are applied through AddCallback with the player count and
            // challenge flag captured from this request. On failure the error is logged and the
            // visual is switched to its error state.
            comps.network.ChallengeService?.GetDailyChallengeLeaderboard(requestData, (RequestResult result, DailyChallengeLeaderboardWrapper wrapper) =>
            {
                if (result.Success && wrapper != null)
                {
                    AddCallback((comps) =>
                    {
                        LogbookScreenVisual visual = GetVisualSpecific();
                        if (visual != null)
                        {
                            visual.SetLeaderboardEntries(wrapper, playerCountOption, comps.playerAccount.PlayerId, isTodaysChallenge);
                        }
                    });
                }
                else
                {
                    Log.Warning(LogGroups.UI, result.Error.ToString());
                    LogbookScreenVisual visual = GetVisualSpecific();
                    if (visual != null)
                    {
                        visual.SetLeaderboardErrorState();
                    }
                }
            });
        }

        /// <summary>
        /// Does nothing more when StandardUpdateWithVisual returns false.
        /// </summary>
        protected override void UpdateInternalWithVisual(LogbookScreenVisual visual, Components comps)
        {
            if (!StandardUpdateWithVisual(visual, comps))
            {
                return;
            }

            // After an end-of-run opening, the logbook hides whenever the level pass decoration or
            // cosmetics screen is open and visible, and shows again once neither is.
            if (FromEndRunFlow)
            {
                bool levelPassScreenIsOpen = comps.screens.IsScreenOpenAndVisible(ScreenName.LevelPassStoreDecoration, out IScreen levelPassScreen);
                bool cosmeticsScreenIsOpen = comps.screens.IsScreenOpenAndVisible(ScreenName.Cosmetics, out IScreen cosmeticsScreen);

                // hide the logbook if the level pass or cosmetics screen is open
                visual.SetVisible(!levelPassScreenIsOpen && !cosmeticsScreenIsOpen);
            }

            // The difference is not clamped, so it turns negative once the refresh time has
            // passed. Example: a refresh 90 seconds from now gives a TimeSpan of 00:01:30.
            TimeSpan timeUntilRefresh = QuestHelper.TimeForDailyQuestRefreshUtc(comps.assetLibrary.GetOrLoadGlobalGameData()) - SystemTime.DateTime.UtcNow;
            visual.RefreshTimerLabels(timeUntilRefresh);
        }

        /// <summary>
        /// Recomputes only the isLocked flags of vestiges, top-level abilities and consumables from
        /// the current world state, then pushes the wrapper to the visual. It does nothing when the
        /// collections wrapper is null.
        /// </summary>
        private void RefreshCollectionsWrapper(LogbookScreenVisual visual, Components comps)
        {
            if (playerCollectionsWrapper != null)
            {
                foreach (VestigeWrapper vestigeWrapper in playerCollectionsWrapper.vestigeWrappers)
                {
                    EquipmentData vestigeData = vestigeWrapper.equipmentData;
                    vestigeWrapper.isLocked = !InventoryDBHelper.IsItemUnlocked(comps.networkRo.LocalEntityHandleInWorld, vestigeData, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
                }

                foreach (AbilityWrapper abilityWrapper in playerCollectionsWrapper.abilityWrappers)
                {
                    AbilityData abilityData = abilityWrapper.abilityData;
                    abilityWrapper.isLocked = !PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(comps.networkRo.LocalEntityHandleInWorld, abilityData.RequiredPlayerRecordConditions, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
                }

                foreach (ConsumableWrapper consumableWrapper in playerCollectionsWrapper.consumableWrappers)
                {
                    EquipmentData consumableData = consumableWrapper.consumableData;
                    consumableWrapper.isLocked = !InventoryDBHelper.IsItemUnlocked(comps.networkRo.LocalEntityHandleInWorld, consumableData, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
                }

                visual.SetCollectionsWrapper(playerCollectionsWrapper);
            }
        }

        /// <summary>
        /// Pushes the quest wrapper with the current state views, and skips the push when the
        /// wrapper is null. It is called after every change to the wrapper's expansion, selection
        /// or tracking.
        /// </summary>
        private void RefreshQuestsWrapper(LogbookScreenVisual visual, Components comps)
        {
            if (playerQuestsWrapper != null)
            {
                visual.SetQuestsWrapper(playerQuestsWrapper, comps.network.LocalEntityHandleInWorld, comps.worldStateRo, comps.worldClient.GetWorldEngineRo(), comps.questSystemStateRo, comps.assetLibrary);
            }
        }

        private void HandleEventCloseLogbookScreen(EventCloseLogbookScreen ev, bool wasQueued, Components comps)
        {
            // we need to make sure hover state gets cleaned up for tooltips or they can get stuck
            comps.events.AddEvent(EventUnhoverUI.Create());

            // Everything inside runs once the fade finishes: unload the scene, destroy the screen,
            // and after an end-run opening stop the music and return to the hub. It then removes
            // the gamepad layer added at the end of OnRegisterVisual.
            DoFadeTransitionToCloseScreen(comps, (comps) =>
            {
                comps.events.AddEvent(EventUnloadScene.Create(GetVisualSceneToLoad()));
                comps.events.AddEvent(EventScreenDestroy.Create(GetScreenName()));

                if (openParams != null && openParams.OpenReason == LogbookScreen.OpenReason.EndRunFlow)
                {
                    comps.audioRequest.StopMusic();
                    LoadWorldSystemHelper.ReturnToHubFromScreen(comps.loadWorldSystemState, comps.screens, comps.events);
                }

                comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
            });
        }

        /// <summary>
        /// Answers a tracking change by rebuilding the wrapper's tracking from the current state,
        /// pushing it to the visual and releasing the lock taken when the track button was pressed.
        /// Nothing happens if the visual or the wrapper is gone.
        /// </summary>
        private void HandleEventOnQuestTrackingChanged(EventOnQuestTrackingChanged ev, bool wasQueued, Components comps)
        {
            LogbookScreenVisual visual = GetVisualSpecific();
            if (visual != null && playerQuestsWrapper != null)
            {
                playerQuestsWrapper.UpdateTracking(comps.questSystemStateRo, comps.runTrackingSystemStateRo, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
                RefreshQuestsWrapper(visual, comps);

                screenStateHelper.Unlock(visual);
            }
        }

        /// <summary>
        /// Answers a granted reward with a new season wrapper built from the current world state
        /// for both of its state arguments. It then refreshes the collection lock flags, releases
        /// the claim lock and, in gamepad UI mode, moves focus to the first selectable.
        /// </summary>
        private void HandleEventGrantSeasonReward(EventGrantSeasonReward ev, bool wasQueued, Components comps)
        {
            LogbookScreenVisual visual = GetVisualSpecific();
            if (visual != null)
            {
                PlayerSeasonWrapper playerSeasonWrapper = new PlayerSeasonWrapper(comps.networkRo.LocalEntityHandleInWorld, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.worldStateRo, comps.assetLibrary);
                visual.SetSeasonWrapper(playerSeasonWrapper, comps.network.LocalEntityHandleInWorld, comps.worldStateRo, comps.assetLibrary);

                RefreshCollectionsWrapper(visual, comps);

                screenStateHelper.Unlock(visual);

                if (comps.gamepadUIContextSystem.Mode == GamepadUIContextSystem.Mode.UI)
                {
                    NavigationHelper.SetNavigationSelectable(visual.FirstGamepadSelectable);
                }
            }
        }

        /// <summary>
        /// Answers the cosmetics refresh sent from the victory board by refreshing the quest view
        /// and releasing the lock taken there.
        /// </summary>
        private void HandleEventOnCosmeticsOwnedUpdated(EventOnCosmeticsOwnedUpdated ev, bool wasQueued, Components comps)
        {
            LogbookScreenVisual visual = GetVisualSpecific();
            if (visual != null)
            {
                RefreshQuestsWrapper(visual, comps);
                screenStateHelper.Unlock(visual);
            }
        }

        /// <summary>
        /// Opens the cannot-obtain-reward error dialog and releases the claim lock, so the screen
        /// accepts input again after a failed grant.
        /// </summary>
        private void HandleEventGrantSeasonRewardFailed(EventPendingSeasonRewardGrantFailed ev, bool wasQueued, Components comps)
        {
            LogbookScreenVisual visual = GetVisualSpecific();
            if (visual != null)
            {
                comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams(DialogType.Logbook_CannotObtainReward)));
                screenStateHelper.Unlock(visual);
            }
        }

        /// <summary>
        /// A language change only clears the visual's search cache; nothing else on the screen is
        /// rebuilt here.
        /// </summary>
        private void HandleEventOnCurrentLanguageChanged(EventOnCurrentLanguageChanged ev, bool wasQueued, Components comps)
        {
            LogbookScreenVisual visual = GetVisualSpecific();
            if (visual != null)
            {
                visual.ClearSearchCache();
            }
        }
    }
}
