/*
 * A client ECS system that turns application-level events into world commands or server messages
 * for the local player, and handles some lifecycle work. Components gathers shared client state
 * during Init. Initialize subscribes to the preferences-loaded event and hooks a Steam DLC-install
 * callback that only sets a flag. World transition-in subscribes to gameplay events, and leaving
 * the world unsubscribes all of them. Each Update first shows a dialog if DLC was installed, then
 * takes the events this system has not yet handled, marks each one handled and dispatches it by
 * type. Entering a hub world also tries to grant a pending season reward and requests authored
 * challenge rewards.
 */
using LansaLix.Ares.Networking;
using LansaLix.Ares;
using LansaLix.Ares.WorldHandle;
using LansaLix.EcsEventSystem;
using static LansaLix.ReplaySystem.ReplayHelper;
using Steamworks;
using UnityEngine;
using UnityEngine.Rendering;

namespace LansaLix
{
    public sealed class AppEventSystem : EcsSystem<AppEventSystem.Components>
    {
        /// <summary>
        /// Holds references taken from the ClientApplicationState in Init; Deinit clears only
        /// worldState, and the other fields keep their references.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            public Time time;
            public IPlayerAccountSystemStateReadonly playerAccount;
            public SharedDataLoader.AssetLibrary assetLibrary;
            public WorldState.IReadonly worldState;
            public GameFsmSystem.State.IReadonly gameFsm;
            public ClientConfig.IReadonly clientConfig;
            public PreferencesSystem.State.IReadonly prefs;
            public EventSystemState events;
            public WorldClient worldClient;
            public NetworkSystem.State network;
            public EventOrchestrationSystem.State eventOrchestrationState;

            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                this.time = appState.Time;
                this.playerAccount = appState.GetPlayerAccountRo();
                this.assetLibrary = appState.AssetLibrary;
                this.worldState = appState.WorldClient.GetWorldStateRo();
                this.gameFsm = appState.GetGameFsmRo();
                this.clientConfig = appState.ClientConfig;
                this.prefs = appState.Preferences;
                this.events = appState.EventSystemState;
                this.worldClient = appState.WorldClient;
                this.network = appState.Network;
                this.eventOrchestrationState = appState.EventOrchestration;
            }

            public override void Deinit()
            {
                this.worldState = null;
            }
        }

        /// <summary>
        /// Raised by the Steam callback and read and reset by UpdateDlcOwnership during the next
        /// Update.
        /// </summary>
        private bool installedNewDlc = false;

        public override void Initialize(Components comps)
        {
            // Subscribed once at initialization, unlike the gameplay events, which are subscribed
            // again on each world transition-in.
            comps.events.Subscribe<EventOnPreferencesLoaded>(SystemId.Application);

            // The callback only raises the flag, so the dialog work happens later inside Update on
            // the system's own schedule.
            SteamApps.OnDlcInstalled += (_ => installedNewDlc = true);
        }

        public override void Deinitialize(Components comps)
        {
        }

        /// <summary>
        /// Subscriptions are made on every world entry and are removed again by UnsubscribeAll in
        /// OnLeaveWorld.
        /// </summary>
        public override void OnEnterState_WorldTransitionIn(Components comps)
        {
            comps.events.Subscribe<EventEndCombatTurn>(SystemId.Application);
            comps.events.Subscribe<EventResumeCombatTurn>(SystemId.Application);
            comps.events.Subscribe<EventOnInteractInventoryItemStart>(SystemId.Application);
            comps.events.Subscribe<EventEntityInteractionStateChange>(SystemId.Application);
            comps.events.Subscribe<EventOnEquipmentSwapStart>(SystemId.Application);
            comps.events.Subscribe<EventOnPlayCosmetic>(SystemId.Application);
            comps.events.Subscribe<EventOnClaimSeasonRewardStart>(SystemId.Application);
            comps.events.Subscribe<EventOnFullReplayPrefChanged>(SystemId.Application);
            comps.events.Subscribe<EventGrantSeasonReward>(SystemId.Application);
            comps.events.Subscribe<EventCancelSwap>(SystemId.Application);
            comps.events.Subscribe<EventOnRequestRefreshCosmeticsOwned>(SystemId.Application);
        }

        public override void OnEnterState_World(Components comps)
        {
            TryAutoGrantNextPendingRewardForLocalPlayer(comps);

            // Only in the hub world, this buffers a command that grants authored challenge rewards
            // to the local player's in-world entity.
            if (WorldGenerationHelper.IsCurrentWorldHub(comps.worldState.GetWorldGenerationDBRo()))
            {
                EntityHandle localPlayer = comps.network.LocalEntityHandleInWorld;
                comps.worldClient.BufferWorldCommand(new WorldCommandGrantAuthoredChallengeRewards(localPlayer));
            }
        }

        public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed)
        {
            // When the transition target is EndRun, cleanup is left to
            // OnEnterState_EndRunTransitionOut instead of happening here.
            if (comps.gameFsm.GetGameStateTarget().gameState != GameState.EndRun)
            {
                OnLeaveWorld(comps, transitionInFailed);
            }
        }

        public override void OnEnterState_EndRunTransitionOut(Components comps, bool transitionInFailed)
        {
            OnLeaveWorld(comps, transitionInFailed);
        }

        private void OnLeaveWorld(Components comps, bool transitionInFailed)
        {
            // Removes every subscription held under SystemId.Application, not only the ones added
            // on world entry.
            comps.events.UnsubscribeAll(SystemId.Application);
        }
        
        public override void Update(Components comps, GameState gameState)
        {
            UpdateDlcOwnership(comps);
            
            // The pooled list is returned when the using scope ends at the end of Update.
            using var listPool = ListPool<EcsEventSystem.Event>.Get(out var events);
            var unhandledEvents = comps.events.GetEventDB().CollectUnhandledEventsForSystem(SystemId.Application, comps.events, events);
            foreach (var evt in unhandledEvents)
            {
                LansaLix.Log.Info(LogGroups.Engine, $"ClientApplicationSystem handling event: {evt}");
                // The event is marked handled before dispatch, so later collections for this
                // system do not return it again.
                evt.SetHandledBy(SystemId.Application);
                
                if (evt is EventEndCombatTurn endCombatTurn)
                {
                    // Ending the turn buffers the command, then raises lock events for targeting,
                    // action finalizing and movement, plus an awaiting event, while the server
                    // response is pending.
                    comps.worldClient.BufferWorldCommand(new WorldCommandEndTurnAction(comps.network.LocalEntityHandle));
                    Log.Info(LogGroups.Gameplay, "Player Toggled Ready To End Turn. Creating world command for WorldCommandEndTurnAction and locking local player input and awaiting a server response to the action");
                    var eventDB = comps.events.GetEventDB();
                    eventDB.AddEvent(EventOnAbilityBeginTargetingLocked.Create());
                    eventDB.AddEvent(EventOnActionFinalizeLocked.Create());
                    eventDB.AddEvent(EventOnMovementLocked.Create());
                    eventDB.AddEvent(EventOnClientAwaitingEndTurnWorldStateChange.Create());
                }
                else if (evt is EventResumeCombatTurn unlockCombatTurn)
                {
                    var eventDB = comps.events.GetEventDB();
                    // Resuming buffers the command and raises only an awaiting event; no lock or
                    // unlock events are sent here.
                    comps.worldClient.BufferWorldCommand(new WorldCommandResumeTurnAction(comps.network.LocalEntityHandle));
                    eventDB.AddEvent(EventOnClientAwaitingResumeTurnWorldStateChange.Create());
                    Log.Info(LogGroups.Gameplay, "Player Toggled Resume Turn. Creating world command for WorldCommandResumeTurnAction");
                }
                else if (evt is EventOnInteractInventoryItemStart eventOnInventoryItemInteractStart)
                {
                    Handle<Inventory> inventoryHandle = eventOnInventoryItemInteractStart.InventoryItemUI.InventoryHandle;
                    // The owner entity type of the inventory item decides the command; any type
                    // other than the three cases below is ignored.
                    EntityType itemOwnerEntityType = InventoryDBHelper.GetItemEntityType(comps.network.LocalEntityHandle,
                        inventoryHandle, comps.worldState.GetEntityDBRo(), comps.worldState.GetInventoryDBRo());

                    switch (itemOwnerEntityType)
                    {
                        case EntityType.Equipment:
                            comps.worldClient.BufferWorldCommand(new WorldCommandConsumeEquipment(comps.network.LocalEntityHandle, inventoryHandle));
                            break;
                        case EntityType.QuestRewardLootPack:
                            comps.worldClient.BufferWorldCommand(new WorldCommandOpenQuestRewardLootPack(comps.network.LocalEntityHandle, inventoryHandle));
                            break;
                        case EntityType.PlayerRecordLootPack:
                            comps.worldClient.BufferWorldCommand(new WorldCommandOpenPlayerRecordLootPack(comps.network.LocalEntityHandle, inventoryHandle));
                            break;
                    }
                }
                else if (evt is EventEntityInteractionStateChange interactionStateChangeEvent)
                {
                    comps.worldClient.BufferWorldCommand(new WorldCommandEntityInteractionStateChange(
                        interactionStateChangeEvent.GetEntityHandleInstigator(),
                        interactionStateChangeEvent.GetEntityHandle(),
                        interactionStateChangeEvent.GetTransitionHandle(),
                        interactionStateChangeEvent.IsScheduled()));
                }
                else if (evt is EventOnEquipmentSwapStart eventOnEquipmentSwapStart)
                {
                    comps.worldClient.BufferWorldCommand(new WorldCommandPickUpAndDropLoot(
                        eventOnEquipmentSwapStart.UnitEntityHandle,
                        eventOnEquipmentSwapStart.OptionalLootEntityHandle,
                        eventOnEquipmentSwapStart.OptionalToDropInventoryHandle));
                }
                else if (evt is EventCancelSwap eventCancelSwap)
                {
                    comps.worldClient.BufferWorldCommand(new WorldCommandCancelItemSwap(
                        eventCancelSwap.UnitEntityHandle,
                        eventCancelSwap.CanceledSwapItem
                    ));
                }
                else if (evt is EventOnPlayCosmetic cosmeticEvent)
                {
                    comps.worldClient.BufferWorldCommand(new WorldCommandPlayCosmetic(
                        cosmeticEvent.UnitEntHandle,
                        cosmeticEvent.CosmeticDataId,
                        true,
                        cosmeticEvent.IsScheduled
                    ));
                }
                else if (evt is EventOnClaimSeasonRewardStart seasonReward)
                {
                    // Claiming a season reward sends a refresh-cosmetics message to the server
                    // with the player id and reward Guid, rather than buffering a world command.
                    comps.worldClient.SendMessageToServer((new ClientMessageRefreshCosmeticsOwned(comps.playerAccount.PlayerId, seasonReward.SeasonRewardData.Guid)));
                }
                else if (evt is EventOnFullReplayPrefChanged eventOnFullReplayPrefChanged)
                {
                    // A change to the full-replay preference can only turn full recording off,
                    // when additional debugging data is disabled; it never turns recording on.
                    if (!comps.prefs.GatherAdditionalDebuggingData)
                    {
                        Replay.TurnOffRecordingFullReplay();
                    }
                }
                else if (evt is EventOnPreferencesLoaded eventOnPreferencesLoaded)
                {
                    if (!comps.prefs.GatherAdditionalDebuggingData)
                    {
                        Replay.TurnOffRecordingFullReplay();
                    }

                    // After preferences load, the current full-recording state is recorded as the
                    // full-replay preference.
                    Replay.RecPlayFullReplayPreference(Replay.IsRecordingFull());
                }
                else if (evt is EventGrantSeasonReward eventGrantReward)
                {
                    // Runs the same hub-only grant attempt that is made on world entry.
                    TryAutoGrantNextPendingRewardForLocalPlayer(comps);
                }
                else if (evt is EventOnRequestRefreshCosmeticsOwned eventOnRequestRefreshCosmeticsOwned)
                {
                    WorldStateChangeRequestRefreshCosmeticsOwned worldstateChange = eventOnRequestRefreshCosmeticsOwned
                        .WorldStateChange;
                    // Forwards the player id and season reward id carried by the world state
                    // change in a refresh-cosmetics message.
                    comps.worldClient.SendMessageToServer((new ClientMessageRefreshCosmeticsOwned(worldstateChange.PlayerId, worldstateChange.SeasonRewardDataId)));
                }
            }
        }
        
        /// <summary>
        /// Shows at most one dialog per Update after an install: the within-Atheneum variant in the
        /// hub, the plain DlcInstalled variant elsewhere. The flag is then reset.
        /// </summary>
        private void UpdateDlcOwnership(Components comps)
        {
            if (this.installedNewDlc)
            {
                DialogType dialogToShow = DialogType.DlcInstalledWithinAtheneum;
                if (!WorldGenerationHelper.IsCurrentWorldHub(comps.worldState.GetWorldGenerationDBRo()))
                {
                    dialogToShow = DialogType.DlcInstalled;
                }
                comps.events.AddEvent(EventScreenOpen.Create(ScreenName.GeneralDialog, new SimpleDialogScreenVisual.OpenParams(dialogToShow)));
                this.installedNewDlc = false;
            }
        }

        /// <summary>
        /// Acts only in the hub world. When SeasonHelper finds the next pending reward for the
        /// local in-world entity, it sends a refresh-cosmetics message with that reward id.
        /// </summary>
        private void TryAutoGrantNextPendingRewardForLocalPlayer(Components comps) 
        {
            if (WorldGenerationHelper.IsCurrentWorldHub(comps.worldState.GetWorldGenerationDBRo()))
            {
                string playerSeasonRewardData;
                if (SeasonHelper.TryGetNextPendingPremiumSeason1Or2Reward(comps.network.LocalEntityHandleInWorld, comps.worldState, comps.assetLibrary, out playerSeasonRewardData))
                {
                    comps.worldClient.SendMessageToServer((new ClientMessageRefreshCosmeticsOwned(comps.playerAccount.PlayerId, playerSeasonRewardData)));
                }
            }
        }
    }
}
