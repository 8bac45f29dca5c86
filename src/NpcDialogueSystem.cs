/*
 * Runs NPC conversations written as Ink stories on the client, shows short random chatter lines
 * above NPCs, and relays dialogue behavior events to the viewers of interactables. Handlers
 * registered in Initialize are drained in Update, which first runs deferred callbacks, then
 * handles events, then opens any pending follow-up quest, and then checks whether a one-frame wait
 * has elapsed. Starting a story loads the Ink JSON, wraps it in a StoryWrapper keyed by
 * interactable in State.activeStories, binds external functions, and raises an event that opens
 * the dialogue screen. Work triggered from inside Ink (errors, reroutes, END_EVENT) is queued on
 * State.deferredCallbacks so it runs at the start of a later Update rather than during Ink's own
 * execution.
 */
using Ink.Runtime;
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using LansaLix.Logging;
using System;
using System.Collections.Generic;
using FixedPointy;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using LansaLix.ReplaySystem;
using UnityEngine.ResourceManagement.ResourceLocations;
using System.Threading.Tasks;
using System.IO;

namespace LansaLix
{
    /// <summary>
    /// ECS system whose per-frame work receives the Components bundle below; most behavior is
    /// driven by event handlers, not by polling.
    /// </summary>
    public sealed class NpcDialogueSystem : EcsSystem<NpcDialogueSystem.Components>
    {
        /// <summary>
        /// References this system reads each frame, copied from the client application state once
        /// in Init.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            public NpcDialogueSystem.State state;
            public ScriptableObjectDB.IReadonly scriptableObjectDB;
            public AssetLibrary assetLibrary;
            public VisualEffectsSystem.State.IFxRequest vfxRequest;
            public QuestDB.IReadonly questDB;
            public InteractableDB.IReadonly interactableDB;
            public IPlayerAccountSystemStateReadonly playerAccount;
            public WorldState.IReadonly worldStateRo;
            public NetworkSystem.State.IReadonly network;
            public PlayerRecordDBV2.IReadonly playerRecordDB;
            public WorldClient worldClient;
            public CreateUnityEntitiesSystem.State entities;
            public WorldGenerationDB.IReadonly worldGenerationDB;
            public LocalizationSystem.State.IReadonly localizationRo;
            public InputSystem.State.IReadonly inputRo;
            public EventSystemState events;
            public AppViewersDB viewersDb;

            private ClientApplicationState clientApplicationState;
            private GameState gameState;

            /// <summary>
            /// Copies the references; the quest, interactable, player record and world generation
            /// databases are all taken from the world client's read-only world state, the rest from
            /// the client application state.
            /// </summary>
            public override void Init(ClientApplicationState clientApplicationState, GameState gameState)
            {
                this.clientApplicationState = clientApplicationState;
                this.gameState = gameState;
                state = clientApplicationState.NpcDialogueState;
                assetLibrary = clientApplicationState.AssetLibrary;
                vfxRequest = clientApplicationState.GetVisualEffectsStateRequest();
                events = clientApplicationState.EventSystemState;
                // Must be assigned before the four database lookups below, which all read from it.
                worldStateRo = clientApplicationState.WorldClient.GetWorldStateRo();
                questDB = worldStateRo.GetQuestDBRo();
                interactableDB = worldStateRo.GetInteractableDBRo();
                playerAccount = clientApplicationState.GetPlayerAccountRo();
                network = clientApplicationState.GetNetworkRo();
                playerRecordDB = worldStateRo.GetPlayerRecordDBRo();
                worldClient = clientApplicationState.WorldClient;
                entities = clientApplicationState.UnityEntities;
                worldGenerationDB = worldStateRo.GetWorldGenerationDBRo();
                viewersDb = clientApplicationState.AppViewersDB;
                localizationRo = clientApplicationState.Localization;
                inputRo = clientApplicationState.Input;
            }
        }

        /// <summary>
        /// Immutable record of a follow-up quest prompt that waits until its interactable has no
        /// active story; the prediction flow decides whether it opens a predicted screen or the
        /// full quest-start story.
        /// </summary>
        public class PendingQuest
        {
            public EntityHandle InteractableHandle { get; private set; }
            public QuestData QuestData { get; private set; }
            public PredictionFlowType PredictionFlowType { get; private set; }

            public PendingQuest(EntityHandle interactableHandle, QuestData questData, PredictionFlowType predictionFlowType)
            {
                InteractableHandle = interactableHandle;
                QuestData = questData;
                PredictionFlowType = predictionFlowType;
            }
        }

        /// <summary>
        /// Mutable state shared by every handler in this system; it implements its own nested
        /// IReadonly interface so other systems get lookups without write access.
        /// </summary>
        public class State : State.IReadonly
        {
            /// <summary>
            /// Seeded randomly per instance; used to pick chatter lines, so chatter choices are not
            /// reproducible between runs.
            /// </summary>
            public RNG rng = new RNG(RNG.GetRandomSeed());
            /// <summary>
            /// At most one story per interactable: BeginInkStory removes any existing entry before
            /// adding, and END_EVENT and Ink errors remove entries.
            /// </summary>
            public Dictionary<EntityHandle, StoryWrapper> activeStories = new Dictionary<EntityHandle, StoryWrapper>();
            /// <summary>
            /// Quest offered by the most recent quest start or turn-in story; the SHOW_QUEST_BEGIN
            /// and SHOW_QUEST_TURN_IN functions read it when Ink calls them.
            /// </summary>
            public QuestData potentialQuest = null;
            /// <summary>
            /// Set on every BeginInkStory call, so it names the interactable of the most recently
            /// started story, not necessarily the one whose Ink function is running.
            /// </summary>
            public EntityHandle potentialInteractable = EntityHandle.InvalidEntity;
            /// <summary>
            /// True only between entering the World state and the next world transition in or out.
            /// </summary>
            public bool initialWorldSyncComplete = false;
            /// <summary>
            /// Follow-up quest waiting to be opened; Update consumes it once its interactable has
            /// no active story, and starting or continuing any dialogue event clears it.
            /// </summary>
            public PendingQuest pendingQuestToStart = null;
            public EventHandlers<Components> eventHandlers = new EventHandlers<Components>(SystemId.NpcDialogueSystem, true, LogGroups.Engine);

            // Text Chatter //
            public HashSet<NpcChatterLine> seenChatter = new HashSet<NpcChatterLine>();

            // Callbacks //
            public DeferredCallbacks<Components> deferredCallbacks = new DeferredCallbacks<Components>();

            /// <summary>
            /// Sim frame number captured when the current one-frame wait began; Update compares the
            /// latest client frame against it.
            /// </summary>
            public int clientSimFrame;

            /// <summary>
            /// Non-null only while a one-frame wait is in progress; completing it resumes the
            /// waiting async method.
            /// </summary>
            public TaskCompletionSource<bool> nextClientSimFrameTaskCompletionSource;

            // ReadOnly State //
            public IReadOnlyDictionary<EntityHandle, StoryWrapper> ActiveStoriesRo => activeStories;

            // Automatic Trigger //

            public bool haveAutoTriggerEventsBeenCached = false;
            /// <summary>
            /// Every NpcDialogueEventData with AutoTrigger set, collected once; ClearState does not
            /// reset the flag above, so the list is built only on the first world entry.
            /// </summary>
            public List<NpcDialogueEventData> autoTriggerDailogueEventCache = new List<NpcDialogueEventData>();

            // Helper methods
            public bool TryGetDialogueVoEvent(Story story, string speakerName, out string fmodVoEventPath)
            {
                // Finds the wrapper by reference equality with the given Ink story; a story not in
                // activeStories, or any exception thrown while reading the knot, line index or
                // helper result, yields false with an empty path.
                try
                {
                    // Find our active story
                    foreach (KeyValuePair<EntityHandle, StoryWrapper> entry in activeStories)
                    {
                        StoryWrapper storyWrapper = entry.Value;
                        if (storyWrapper.inkStory == story)
                        {
                            // Found the story we needed, now get the relevant VO asset information
                            string knotName = storyWrapper.GetCurrentKnotName();
                            // This call also updates the wrapper's lastLineIndex, so reading the
                            // VO event has a side effect on later fallback line numbers.
                            int lineIndex = storyWrapper.GetCurrentLineIndex();


                            string voAssetId = NpcDialogueSystemHelper.GetDialogueVoFmodEvent(
                                storyWrapper.assetFileName,
                                knotName,
                                speakerName,
                                lineIndex
                            );
                            // Builds the FMOD event path from the speaker and the asset id; for
                            // speaker "Guard" and id "abc" the path is
                            // "event:/Voiceover/NPC/Guard/abc".
                            fmodVoEventPath = $"event:/Voiceover/NPC/{speakerName}/{voAssetId}";

                            return true;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error(LogGroups.GameData, $"[NpcDialogueSystem] Error parsing VO line: {e}");
                }

                fmodVoEventPath = string.Empty;
                return false;
            }

            /// <summary>
            /// Unlike the dialogue lookup this does not consult activeStories; only an empty or
            /// null speaker name makes it fail.
            /// </summary>
            public bool TryGetChatterVoEvent(NpcChatterType type, string speakerName, int chatterLineNumber, bool isConditional, out string fmodVoEventPath)
            {
                if (!string.IsNullOrEmpty(speakerName))
                {
                    string voAssetId = NpcDialogueSystemHelper.GetChatterVoFmodEvent(
                        type,
                        speakerName,
                        chatterLineNumber,
                        isConditional
                    );
                    fmodVoEventPath = $"event:/Voiceover/NPC/{speakerName}/{voAssetId}";
                    return true;
                }

                fmodVoEventPath = string.Empty;
                return false;
            }

            /// <summary>
            /// Linear scan matching the story by reference; returns the GUID of the Ink asset that
            /// story was created from.
            /// </summary>
            public bool TryGetInkAssetGuid(Story story, out string inkAssetGuid)
            {
                foreach (KeyValuePair<EntityHandle, StoryWrapper> entry in activeStories)
                {
                    StoryWrapper storyWrapper = entry.Value;
                    if (storyWrapper.inkStory == story)
                    {
                        inkAssetGuid = storyWrapper.assetGuid;
                        return true;
                    }
                }

                inkAssetGuid = string.Empty;
                return false;
            }

            /// <summary>
            /// Read-only surface of State; ActiveStoriesRo is the same dictionary viewed through
            /// IReadOnlyDictionary, not a copy, so it reflects later changes.
            /// </summary>
            public interface IReadonly
            {
                public IReadOnlyDictionary<EntityHandle, StoryWrapper> ActiveStoriesRo { get; }
                public bool TryGetDialogueVoEvent(Story story, string speakerName, out string fmodVoEventPath);
                public bool TryGetChatterVoEvent(NpcChatterType type, string speakerName, int chatterLineNumber, bool isConditional, out string fmodVoEventPath);
                public bool TryGetInkAssetGuid(Story story, out string inkAssetGuid);
            }
        }

        /// <summary>
        /// Pairs an Ink story with its asset file name, used for voice-over lookup, and asset GUID,
        /// and tracks tags seen so the current line number can be derived from Ink's content
        /// pointer.
        /// </summary>
        public class StoryWrapper
        {
            public Story inkStory;
            public string assetFileName = string.Empty;
            public string assetGuid = string.Empty;

            /// <summary>
            /// Remembered so a line number can still be produced after the content pointer becomes
            /// null.
            /// </summary>
            public int lastLineIndex;
            /// <summary>
            /// Raised by OnInkStoryContinued for each tag on an emitted line and reset to zero
            /// whenever a new path is chosen.
            /// </summary>
            public int countTagsSeenSoFar;

            public bool IsValid => inkStory != null;

            public StoryWrapper(Story inkStory, string assetFileName, string assetGuid)
            {
                this.inkStory = inkStory;
                this.assetFileName = assetFileName;
                this.assetGuid = assetGuid;
                countTagsSeenSoFar = 0;
            }

            /// <summary>
            /// Uses the container of the current pointer, falling back to the previous pointer when
            /// the current one is null, and returns an empty string if both are null.
            /// </summary>
            public string GetCurrentKnotName()
            {
                if (!inkStory.state.currentPointer.isNull)
                {
                    return inkStory.state.currentPointer.container.name;
                }
                if (!inkStory.state.previousPointer.isNull)
                {
                    return inkStory.state.previousPointer.container.name;
                }

                return string.Empty;
            }

            /// <summary>
            /// Derives a zero-based line number within the current knot from Ink's pointer index
            /// after discounting tags.
            /// </summary>
            public int GetCurrentLineIndex()
            {
                if (!inkStory.state.currentPointer.isNull)
                {
                    // Tags seen so far are subtracted from the raw index; e.g. index 7 with 1 tag
                    // gives 6.
                    int lineIndex = inkStory.state.currentPointer.index - countTagsSeenSoFar;
                    // Integer division halves the adjusted index; continuing the example, 6 / 2 =
                    // 3, which is stored and returned. An odd value truncates, so 7 would also
                    // give 3.
                    lastLineIndex = lineIndex / 2;

                    return lastLineIndex;
                }

                // With no current pointer the next line is assumed; if lastLineIndex is 3 this
                // returns 4 without storing it, so repeated calls keep returning 4.
                return lastLineIndex + 1;
            }
        }

        /// <summary>
        /// Registers every handler once; handlers returning HandlerResult can answer QueueEvent to
        /// have their event retried later, while void handlers cannot.
        /// </summary>
        public override void Initialize(Components comps)
        {
            // Initialize NPC dialogue RNG seeding callback
            StoryState.getTimeSeed = RNG.GetRandomSeed;

            // Subscribe prompts
            comps.state.eventHandlers.Subscribe<EventPromptStartQuest>(comps.events, OnEventPromptStartQuest);
            // Turn-in prompts have no prediction handling and always start their story at once.
            comps.state.eventHandlers.Subscribe<EventPromptTurnInQuest>(comps.events, OnEventPromptTurnInQuest);

            // Subscribe events
            comps.state.eventHandlers.Subscribe<EventTriggerNpcDialogue>(comps.events, OnEventTriggerDialog);
            // Specific triggers restart a story from a chosen knot instead of continuing the
            // current one.
            comps.state.eventHandlers.Subscribe<EventTriggerSpecificNpcDialogue>(comps.events, OnEventTriggerSpecificDialogueOrResumeQuestDialogue);
            comps.state.eventHandlers.Subscribe<EventCheatTriggerQuestDialogue>(comps.events, OnEventCheatTriggerQuestDialogue);
            comps.state.eventHandlers.Subscribe<EventNpcDialogueBehaviorActivated>(comps.events, OnEventNpcDialogueActivated);
            comps.state.eventHandlers.Subscribe<EventNpcDialogueBehaviorDeactivated>(comps.events, OnEventNpcDialogueDeactivated);
            comps.state.eventHandlers.Subscribe<EventNpcDialogueBehaviorFirstLine>(comps.events, OnEventNpcDialogueFirstLine);
            comps.state.eventHandlers.Subscribe<EventNpcDialogueBehaviorNextLine>(comps.events, OnEventNpcDialogueNextLine);

            // Subscribe world state change events
            comps.state.eventHandlers.Subscribe<EventOnInteractableQuestOrDialogueChanged>(comps.events, OnEventOnInteractableQuestOrDialogueChanged);
            // These world-change handlers all refresh quest and dialogue markers for one
            // interactable once its viewer has finished initializing.
            comps.state.eventHandlers.Subscribe<EventControllerFullyInitialized>(comps.events, OnEventControllerFullyInitialized);
            comps.state.eventHandlers.Subscribe<EventOnNpcDialogueSeen>(comps.events, OnEventNpcDialogueSeen);
            comps.state.eventHandlers.Subscribe<EventInteractableSummonStatusChanged>(comps.events, OnEventInteractableSummonStatusChanged);

            // Subscribe client events
            comps.state.eventHandlers.Subscribe<EventOnStageChangedDoneWaiting>(comps.events, OnEventStageChanged);
        }

        /// <summary>
        /// Removes every subscription made in Initialize through the same handler collection.
        /// </summary>
        public override void Deinitialize(Components comps)
        {
            comps.state.eventHandlers.UnsubscribeAll(comps.events);
        }

        /// <summary>
        /// Cleared during transitions so nothing treats the world as synced until
        /// OnEnterState_World runs.
        /// </summary>
        public override void OnEnterState_WorldTransitionIn(Components comps)
        {
            comps.state.initialWorldSyncComplete = false;
        }

        public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed)
        {
            comps.state.initialWorldSyncComplete = false;
        }

        /// <summary>
        /// Clears state before queueing the initial and auto-triggered dialogue events, so the
        /// queued triggers are handled against an empty activeStories.
        /// </summary>
        public override void OnEnterState_World(Components comps)
        {
            comps.state.initialWorldSyncComplete = true;
            ClearState(comps);

            TryShowInitialDialogueEvents(comps);
            TryShowAutoTriggeredDialogue(comps);
        }

        /// <summary>
        /// Drops per-world dialogue state; seenChatter, the RNG, deferred callbacks and the
        /// auto-trigger cache are kept.
        /// </summary>
        private void ClearState(Components comps)
        {
            comps.state.activeStories.Clear();
            comps.state.potentialQuest = null;
            comps.state.potentialInteractable = EntityHandle.InvalidEntity;
            comps.state.pendingQuestToStart = null;

            // Dropping the reference without completing it leaves an earlier one-frame wait
            // unresumed, so its END_EVENT callback does not run.
            comps.state.nextClientSimFrameTaskCompletionSource = null;
            comps.state.clientSimFrame = 0;
        }

        #region Prompts
        /// <summary>
        /// Three paths: a misprediction undoes the prediction, a follow-up is stored and opened
        /// later by Update, and any other prompt starts the quest story immediately.
        /// </summary>
        private void OnEventPromptStartQuest(EventPromptStartQuest eventPromptStartQuest, bool wasQueued, Components comps)
        {
            if (eventPromptStartQuest.PredictionFlowType == PredictionFlowType.Misprediction)
            {
                ResolveMisprediction(comps, eventPromptStartQuest);
                return;
            }

            if (eventPromptStartQuest.IsFollowUp)
            {
                Log.Info(LogGroups.Gameplay, $"Adding follow up quest {eventPromptStartQuest.QuestData.name} {eventPromptStartQuest.PredictionFlowType}");
                // Replaces any earlier pending quest; only the latest follow-up prompt is kept.
                comps.state.pendingQuestToStart = new PendingQuest(eventPromptStartQuest.InteractableHandle, eventPromptStartQuest.QuestData, eventPromptStartQuest.PredictionFlowType);
                return;
            }

            BeginQuestStartDialog(comps, eventPromptStartQuest.InteractableHandle, eventPromptStartQuest.QuestData);
        }

        /// <summary>
        /// When no quest is pending, the pending entry has already been consumed by Update, which
        /// may have opened a screen, so the screen is closed; when one is still pending nothing was
        /// shown and discarding it is enough.
        /// </summary>
        private void ResolveMisprediction(Components comps, EventPromptStartQuest mispredictedEvent)
        {
            if (comps.state.pendingQuestToStart == null)
            {
                comps.events.AddEvent(EventCloseNpcDialogueScreen.Create());
            }

            comps.state.pendingQuestToStart = null;

            // Non-hub world these are the same
            if (comps.network.LocalEntityHandleInWorld.IsValid)
            {
                // Refreshes markers for the mispredicted interactable; skipped when the local
                // player has no valid in-world handle.
                QuestClientHelper.UpdateQuestAndDialogueVisibility(comps.network.LocalEntityHandleInWorld, mispredictedEvent.InteractableHandle, comps.state, comps.events, comps.viewersDb, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
            }
        }

        /// <summary>
        /// Starts the completion knot of the quest's Ink file at once, replacing any story the
        /// interactable had.
        /// </summary>
        private void OnEventPromptTurnInQuest(EventPromptTurnInQuest eventPromptTurnInQuest, bool wasQueued, Components comps)
        {
            BeginQuestTurnInDialog(comps, eventPromptTurnInQuest.InteractableHandle, eventPromptTurnInQuest.QuestData);
        }

        #endregion

        /// <summary>
        /// Removing the entry first makes the story restart at the requested knot even if one was
        /// in progress; the event's knot wins when non-empty, otherwise the event data's InkKnot is
        /// used, and the event is not marked as seen.
        /// </summary>
        private HandlerResult OnEventTriggerSpecificDialogueOrResumeQuestDialogue(EventTriggerSpecificNpcDialogue eventTriggerSpecificDialogue, bool wasQueued, Components comps)
        {
            EntityHandle interactable = eventTriggerSpecificDialogue.interactableHandle;
            comps.state.activeStories.Remove(interactable);

            NpcDialogueEventData dialogEvent = eventTriggerSpecificDialogue.dialogEventData;
            string knotName = string.IsNullOrEmpty(eventTriggerSpecificDialogue.knot) ? dialogEvent.InkKnot : eventTriggerSpecificDialogue.knot;

            return BeginDialogEventDialog(comps, interactable, dialogEvent, knotName, false);
        }

        /// <summary>
        /// Debug path that opens a quest's start or turn-in story without the usual prompt flow.
        /// </summary>
        private void OnEventCheatTriggerQuestDialogue(EventCheatTriggerQuestDialogue eventCheatTriggerQuestDialog, bool wasQueued, Components comps)
        {
            if (eventCheatTriggerQuestDialog.questStartDialogue)
            {
                // Find who gives the quest
                EntityHandle interactable = EntityHandle.InvalidEntity;
                // Scans all interactable data and stops at the first one whose given quests
                // include this quest; with no match the story still starts with an invalid handle,
                // which skips cinematic and behavior activation.
                foreach (InteractableData sharedSoInteractableData in comps.assetLibrary.GetDataList<InteractableData>())
                {
                    // The pooled list is returned when the using block ends, once per interactable
                    // checked.
                    using (GenericPools.GetList<QuestData>(out List<QuestData> list))
                    {
                        QuestHelper.CollectQuestsGivenFromInteractable(sharedSoInteractableData, comps.assetLibrary, list);
                        if (list.Contains(eventCheatTriggerQuestDialog.questData))
                        {
                            interactable = comps.interactableDB.FindInteractableWithSOGuid(sharedSoInteractableData.Guid);
                            break;
                        }
                    }
                }
                comps.state.activeStories.Remove(interactable);

                BeginQuestStartDialog(comps, interactable, eventCheatTriggerQuestDialog.questData);
            }
            else
            {
                // Turn-in goes to the quest's endpoint interactable rather than to the giver.
                EntityHandle interactable = comps.interactableDB.FindInteractableWithSOGuid(eventCheatTriggerQuestDialog.questData.InteractableEndpoint.Guid);
                comps.state.activeStories.Remove(interactable);

                BeginQuestTurnInDialog(comps, interactable, eventCheatTriggerQuestDialog.questData);
            }
        }

        /// <summary>
        /// Chooses, in priority order, proximity chatter, continuing an active story, a dialogue
        /// event rolled for the player, the hub or prologue opening, an auto-triggered event, and
        /// finally interact chatter with the screen closed.
        /// </summary>
        private HandlerResult OnEventTriggerDialog(EventTriggerNpcDialogue eventTriggerDialog, bool wasQueued, Components comps)
        {
            EntityHandle interactable = eventTriggerDialog.InteractableEntityHandle;
            EventTriggerNpcDialogue.TriggeredDialogType triggeredDialogType = eventTriggerDialog.DialogType;

            Log.Info(LogGroups.Gameplay, $"Evaluating EventTriggerDialog for {interactable}");

            if (triggeredDialogType == EventTriggerNpcDialogue.TriggeredDialogType.Proximity)
            {
                TryShowChatter(comps, interactable, NpcChatterType.Proximity);
            }
            else
            {
                StoryWrapper storyWrapper;
                if (comps.state.activeStories.TryGetValue(interactable, out storyWrapper))
                {
                    Log.Info(LogGroups.Gameplay, $"Continuing Ink story for {interactable}");
                    ContinueInkStory(comps, interactable, storyWrapper.inkStory);
                }
                else if (comps.playerRecordDB.TryGetRolledDialogueEvent(comps.network.LocalEntityHandle, interactable, out string dialogEventGuid))
                {
                    if (comps.assetLibrary.TryGetData(dialogEventGuid, out NpcDialogueEventData dialogEvent))
                    {
                        Log.Info(LogGroups.Gameplay, $"Beginning Ink story for {interactable} dialog event:{dialogEvent.DevName}");
                        return BeginDialogEventDialog(comps, interactable, dialogEvent, dialogEvent.InkKnot, true);
                    }
                }
                else if (triggeredDialogType == EventTriggerNpcDialogue.TriggeredDialogType.HubInitialDialog)
                {
                    NpcDialogueEventData hubInitialDialogueEvent = comps.assetLibrary.GetOrLoadGlobalGameData().GetClientOnlyPropertiesData().HubInitialDialogueEvent;
                    Log.Info(LogGroups.Gameplay, $"Beginning Ink story for {interactable} dialog event:{hubInitialDialogueEvent.DevName} (Hub initial dialog)");
                    // A non-success result here means the viewer was still initializing, so the
                    // trigger is queued and retried on a later frame.
                    if (BeginDialogEventDialog(comps, interactable, hubInitialDialogueEvent, hubInitialDialogueEvent.InkKnot, true) != HandlerResult.Success)
                    {
                        return HandlerResult.QueueEvent;
                    }
                }
                else if (triggeredDialogType == EventTriggerNpcDialogue.TriggeredDialogType.PrologueInitialDialog)
                {
                    NpcDialogueEventData prologueInitialDialogueEvent = comps.assetLibrary.GetOrLoadGlobalGameData().GetClientOnlyPropertiesData().PrologueDialogueEvent;
                    Log.Info(LogGroups.Gameplay, $"Beginning Ink story for {interactable} dialog event:{prologueInitialDialogueEvent.DevName} (Prologue initial dialog)");
                    if (BeginDialogEventDialog(comps, interactable, prologueInitialDialogueEvent, prologueInitialDialogueEvent.InkKnot, true) != HandlerResult.Success)
                    {
                        return HandlerResult.QueueEvent;
                    }
                }
                else if (triggeredDialogType == EventTriggerNpcDialogue.TriggeredDialogType.AutoTriggeredDialog)
                {
                    // Selection is repeated here rather than taken from when the trigger was
                    // queued, since conditions may have changed; finding nothing returns Success
                    // silently.
                    if (TryFindNextAutoTriggerDialogueEvent(comps, out NpcDialogueEventData dialogEventResult))
                    {
                        Log.Info(LogGroups.Gameplay, $"Beginning Ink story for {interactable} dialog event:{dialogEventResult.DevName} (Auto Triggered)");
                        if (BeginDialogEventDialog(comps, interactable, dialogEventResult, dialogEventResult.InkKnot, true) != HandlerResult.Success)
                        {
                            return HandlerResult.QueueEvent;
                        }
                    }
                }
                else
                {
                    // Default for plain interaction with no story or rolled event: a random
                    // chatter line, and any open dialogue screen is closed.
                    TryShowChatter(comps, interactable, NpcChatterType.Interact);
                    comps.events.AddEvent(EventCloseNpcDialogueScreen.Create());
                }
            }

            return HandlerResult.Success;
        }

        #region viewerWorldSync

        /// <summary>
        /// Forwarded only to the viewer of the activated entity, and only when the handle is valid.
        /// </summary>
        private void OnEventNpcDialogueActivated(EventNpcDialogueBehaviorActivated eventNpcDialogue, bool wasQueued, Components comps)
        {
            EntityHandle interactableEntityHandle = eventNpcDialogue.EntityHandle;
            if (interactableEntityHandle.IsValid && comps.viewersDb.TryGetViewer(eventNpcDialogue.EntityHandle, out IDataViewerInteractable dataViewerInteractable))
            {
                dataViewerInteractable.NotifyEcsEvent(eventNpcDialogue, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
            }
        }

        /// <summary>
        /// Forwarded to every viewer, since the event is not matched to a particular entity here.
        /// </summary>
        private void OnEventNpcDialogueDeactivated(EventNpcDialogueBehaviorDeactivated eventNpcDialogue, bool wasQueued, Components comps)
        {
            if (comps.viewersDb.TryGetViewers(out IList<IDataViewerInteractable> dataViewerInteractables))
            {
                foreach (IDataViewerInteractable dataViewerInteractable in dataViewerInteractables)
                {
                    dataViewerInteractable.NotifyEcsEvent(eventNpcDialogue, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
                }
            }
        }

        /// <summary>
        /// Forwarded to each viewer built from the NPC's interactable asset; events without NPC or
        /// interactable data are ignored.
        /// </summary>
        private void OnEventNpcDialogueFirstLine(EventNpcDialogueBehaviorFirstLine eventNpcDialogue, bool wasQueued, Components comps)
        {
            if (eventNpcDialogue.NpcData == null || eventNpcDialogue.NpcData.Interactable == null)
            {
                return;
            }

            if (comps.viewersDb.TryGetViewers(out IList<IDataViewerInteractable> dataViewerInteractables))
            {
                foreach (IDataViewerInteractable dataViewerInteractable in dataViewerInteractables)
                {
                    if (dataViewerInteractable.IsScriptableObjectDataGuid(eventNpcDialogue.NpcData.Interactable.Guid))
                    {
                        dataViewerInteractable.NotifyEcsEvent(eventNpcDialogue, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
                    }
                }
            }
        }

        /// <summary>
        /// Same routing as the first-line event, matching viewers by the NPC's interactable asset
        /// GUID.
        /// </summary>
        private void OnEventNpcDialogueNextLine(EventNpcDialogueBehaviorNextLine eventNpcDialogue, bool wasQueued, Components comps)
        {
            if (eventNpcDialogue.NpcData == null || eventNpcDialogue.NpcData.Interactable == null)
            {
                return;
            }

            if (comps.viewersDb.TryGetViewers(out IList<IDataViewerInteractable> dataViewerInteractables))
            {
                foreach (IDataViewerInteractable dataViewerInteractable in dataViewerInteractables)
                {
                    if (dataViewerInteractable.IsScriptableObjectDataGuid(eventNpcDialogue.NpcData.Interactable.Guid))
                    {
                        dataViewerInteractable.NotifyEcsEvent(eventNpcDialogue, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
                    }
                }
            }
        }

        /// <summary>
        /// Queues the change while the interactable's viewer is still initializing so markers are
        /// not applied to a viewer that is not ready.
        /// </summary>
        private HandlerResult OnEventOnInteractableQuestOrDialogueChanged(EventOnInteractableQuestOrDialogueChanged ev, bool wasQueued, Components comps)
        {
            EntityHandle interactableEntityHandle = ev.WorldStateChange.InteractableEntityHandle;
            EntityHandle playerEntityHandle = comps.network.LocalEntityHandle;
            if (ClientViewerHelper.IsInteractableViewerInitializing(interactableEntityHandle, comps.interactableDB, comps.viewersDb))
            {
                return HandlerResult.QueueEvent;
            }

            QuestClientHelper.UpdateQuestAndDialogueVisibility(playerEntityHandle, interactableEntityHandle, comps.state, comps.events, comps.viewersDb, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
            return HandlerResult.Success;
        }

        /// <summary>
        /// The controller's own entity is treated as the interactable whose markers are refreshed.
        /// </summary>
        private HandlerResult OnEventControllerFullyInitialized(EventControllerFullyInitialized ev, bool wasQueued, Components comps)
        {
            EntityHandle interactableEntityHandle = ev.GetEntityHandle();
            EntityHandle playerEntityHandle = comps.network.LocalEntityHandle;
            if (ClientViewerHelper.IsInteractableViewerInitializing(interactableEntityHandle, comps.interactableDB, comps.viewersDb))
            {
                return HandlerResult.QueueEvent;
            }

            QuestClientHelper.UpdateQuestAndDialogueVisibility(playerEntityHandle, interactableEntityHandle, comps.state, comps.events, comps.viewersDb, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
            return HandlerResult.Success;
        }

        /// <summary>
        /// Seen dialogue can remove a marker, so visibility is recomputed for that interactable.
        /// </summary>
        private HandlerResult OnEventNpcDialogueSeen(EventOnNpcDialogueSeen ev, bool wasQueued, Components comps)
        {
            EntityHandle interactableEntityHandle = ev.WorldStateChange.InteractableHandle;
            EntityHandle playerEntityHandle = comps.network.LocalEntityHandle;
            if (ClientViewerHelper.IsInteractableViewerInitializing(interactableEntityHandle, comps.interactableDB, comps.viewersDb))
            {
                return HandlerResult.QueueEvent;
            }

            QuestClientHelper.UpdateQuestAndDialogueVisibility(playerEntityHandle, interactableEntityHandle, comps.state, comps.events, comps.viewersDb, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
            return HandlerResult.Success;
        }

        /// <summary>
        /// Summon status changes the interactable's presence, so markers are recomputed once its
        /// viewer is ready.
        /// </summary>
        private HandlerResult OnEventInteractableSummonStatusChanged(EventInteractableSummonStatusChanged ev, bool wasQueued, Components comps)
        {
            EntityHandle interactableEntityHandle = ev.InteractableHandle;
            EntityHandle playerEntityHandle = comps.network.LocalEntityHandle;
            if (ClientViewerHelper.IsInteractableViewerInitializing(interactableEntityHandle, comps.interactableDB, comps.viewersDb))
            {
                return HandlerResult.QueueEvent;
            }

            QuestClientHelper.UpdateQuestAndDialogueVisibility(playerEntityHandle, interactableEntityHandle, comps.state, comps.events, comps.viewersDb, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
            return HandlerResult.Success;
        }

        #endregion

        #region npcChatter

        /// <summary>
        /// A new stage may satisfy auto-trigger conditions, so the search is repeated; the cache
        /// itself is not rebuilt.
        /// </summary>
        private HandlerResult OnEventStageChanged(EventOnStageChangedDoneWaiting ev, bool wasQueued, Components comps)
        {
            // Now that the stage has changed - check if we can load any dialog events
            TryShowAutoTriggeredDialogue(comps);

            return HandlerResult.Success;
        }

        /// <summary>
        /// Starts from the NPC's default chatter data; every conditional set with a non-empty
        /// condition list whose conditions all hold replaces it, so the last matching set in list
        /// order wins.
        /// </summary>
        private NpcChatterList ChatterListWithType(Components comps, NpcDialogueData npc, NpcChatterType type, out bool isConditional)
        {
            NpcChatterData chatterData = npc.ChatterData;
            isConditional = false;

            foreach (NpcChatterData npcChatterData in npc.ConditionalChatterData)
            {
                // Sets with null or empty condition lists are never chosen, even though an empty
                // list would otherwise be vacuously true.
                if (npcChatterData.Conditions != null && npcChatterData.Conditions.Count > 0 && PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(comps.network.LocalEntityHandle, npcChatterData.Conditions, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary))
                {
                    chatterData = npcChatterData;
                    isConditional = true;
                }
            }

            // Returns the first list of the requested type from the chosen set, or null if that
            // set has none, without falling back to the default set.
            foreach (NpcChatterList chatterList in chatterData.ChatterLists)
            {
                if (chatterList.ChatterType == type)
                {
                    return chatterList;
                }
            }

            return null;
        }

        /// <summary>
        /// Shows one random line for the NPC bound to this interactable; a missing NPC, list or
        /// pickable line shows nothing.
        /// </summary>
        private void TryShowChatter(Components comps, EntityHandle interactable, NpcChatterType chatterType)
        {
            Log.Info(LogGroups.Gameplay, $"Chattering with {interactable}");
            NpcDialogueData npcData = FindNpcDataForInteractable(comps, interactable);
            if (npcData != null)
            {
                NpcChatterList chatterList = ChatterListWithType(comps, npcData, chatterType, out bool isConditional);
                if (chatterList != null)
                {
                    NpcChatterLine line = PickRandomChatterLine(comps, chatterList, out int chatterLineNum);
                    if (line != null)
                    {
                        WorldBoardDB.IReadonly worldBoardDB = comps.worldStateRo.GetWorldBoardDBRo();
                        ClientOnlyPropertiesData cliSOs = comps.assetLibrary.GetOrLoadGlobalGameData().GetClientOnlyPropertiesData();
                        // The input state is passed as a formatting argument to the localizer.
                        string lineText = comps.localizationRo.Localize(line.Text, null, new object[] { comps.inputRo });
                        FixVec2 position = FixVec2.Zero;
                        // Entities not on the world board get the zero position.
                        if (worldBoardDB.GetHasEntity(interactable))
                        {
                            position = worldBoardDB.GetEntityPosition(interactable);
                        }

                        // The result is ignored; with an empty NPC name the path stays empty and
                        // the chatter is shown without voice-over.
                        comps.state.TryGetChatterVoEvent(chatterType, npcData.name, chatterLineNum, isConditional, out string voEventPath);
                        comps.events.AddEvent(EventShowChatter.Create(interactable, ChatterDisplayType.Npc, lineText, cliSOs.SecondsPerChatterChar, cliSOs.MinSecondsChatter, position, voEventPath));
                        // Recorded after showing so ShowOnlyOnce lines are excluded from later
                        // picks.
                        comps.state.seenChatter.Add(line);
                    }
                }
            }
        }

        /// <summary>
        /// Picks uniformly among lines not already used up, and reports the line's one-based number
        /// for voice-over lookup, or 0 when nothing is picked.
        /// </summary>
        private NpcChatterLine PickRandomChatterLine(Components comps, NpcChatterList chatterList, out int chatterLineNum)
        {
            chatterLineNum = 0;

            if (chatterList == null)
            {
                return null;
            }

            using (GenericPools.GetList(out List<NpcChatterLine> pickableLines))
            {
                pickableLines.AddRange(chatterList.Lines);
                // Only ShowOnlyOnce lines already in seenChatter are removed; other lines can
                // repeat.
                pickableLines.RemoveAll(i => i.ShowOnlyOnce && comps.state.seenChatter.Contains(i));

                if (pickableLines.Count > 0)
                {
                    NpcChatterLine chatterLine = pickableLines.RandomElement(comps.state.rng, out _);
                    // Number is the first index in the full list with the same text, plus one;
                    // picking the third line gives 3, and duplicate texts share the number of
                    // their first occurrence.
                    chatterLineNum = chatterList.Lines.FindIndex(line => line.Text == chatterLine.Text) + 1;

                    return chatterLine;
                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Deferred callbacks run before events, so work queued from Ink callbacks last frame takes
        /// effect before new events are handled.
        /// </summary>
        public override void Update(Components comps, GameState gameState)
        {
            State state = comps.state;

            state.deferredCallbacks.InvokeAll(comps);
            state.eventHandlers.HandleEvents(comps.events, comps);

            // Runs after events and callbacks, so a story removed by an END_EVENT callback this
            // frame lets a pending quest open in the same Update.
            AdvanceToPendingQuestToStartIfNecessary(comps);
            UpdateNextClientSimFrameDetection(comps);
        }

        /// <summary>
        /// Waits until the pending quest's interactable has no active story, then handles it
        /// exactly once.
        /// </summary>
        private void AdvanceToPendingQuestToStartIfNecessary(Components comps)
        {
            State state = comps.state;
            if (state.pendingQuestToStart != null && !state.activeStories.ContainsKey(state.pendingQuestToStart.InteractableHandle))
            {
                if (state.pendingQuestToStart.PredictionFlowType == PredictionFlowType.Prediction)
                {
                    // If we are a prediction, we use this logic to identify which dialog screen to open
                    if (NpcDialogueSystemHelper.TryGetWillOpenDialogueScreenType(state.pendingQuestToStart.InteractableHandle, comps.network.LocalEntityHandle, state.pendingQuestToStart.QuestData.InkJSON, state.pendingQuestToStart.QuestData.DescriptionTextKnot, comps.state, comps.assetLibrary, out NpcDialogueType screenType, out NpcDialogueData npcDialogueData))
                    {
                        comps.events.AddEvent(EventOpenNpcDialogueScreenDazzle.Create(screenType, npcDialogueData, state.pendingQuestToStart.InteractableHandle));
                    }
                }
                else
                {
                    // If we are a misprediction or a server predicted action, we wan't to show the quest as though we advanced the state
                    BeginQuestStartDialog(comps, state.pendingQuestToStart.InteractableHandle, state.pendingQuestToStart.QuestData);
                }
                // Cleared on both branches, so a pending quest is acted on only once.
                state.pendingQuestToStart = null;
            }
        }

        #region Ink Stories
        /// <summary>
        /// potentialQuest is set before the story starts so the SHOW_QUEST_BEGIN function sees this
        /// quest.
        /// </summary>
        private void BeginQuestStartDialog(Components comps, EntityHandle interactable, QuestData questData)
        {
            comps.state.potentialQuest = questData;
            BeginInkStory(comps, interactable, questData.InkJSON, questData.DescriptionTextKnot);
        }

        /// <summary>
        /// Uses the completion knot, and the story's SHOW_QUEST_TURN_IN function reads
        /// potentialQuest.
        /// </summary>
        private void BeginQuestTurnInDialog(Components comps, EntityHandle interactable, QuestData questData)
        {
            comps.state.potentialQuest = questData;
            BeginInkStory(comps, interactable, questData.InkJSON, questData.CompletionTextKnot);
        }

        /// <summary>
        /// Checks the viewer before touching any state, so a QueueEvent result leaves the pending
        /// quest and stories unchanged for the retry.
        /// </summary>
        private HandlerResult BeginDialogEventDialog(Components comps, EntityHandle interactable, NpcDialogueEventData dialogEvent, string knotName, bool markAsSeen)
        {
            // Check if the viewer is fully initialized
            if (ClientViewerHelper.IsInteractableViewerInitializing(interactable, comps.interactableDB, comps.viewersDb))
            {
                return HandlerResult.QueueEvent;
            }

            // Cancel any potentially pending quests
            comps.state.pendingQuestToStart = null;

            BeginInkStory(comps, interactable, dialogEvent.InkJSONFile, knotName);
            if (markAsSeen)
            {
                EntityHandle playerEntityHandle = comps.network.LocalEntityHandle;
                // The seen mark is sent as a world command, then markers are refreshed locally for
                // this interactable.
                comps.worldClient.BufferWorldCommand(new WorldCommandMarkDialogEventAsSeen(playerEntityHandle, interactable, dialogEvent.Guid));
                QuestClientHelper.UpdateQuestAndDialogueVisibility(playerEntityHandle, interactable, comps.state, comps.events, comps.viewersDb, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
            }

            return HandlerResult.Success;
        }

        /// <summary>
        /// Reopens the screen on the existing story without choosing a path, so the conversation
        /// resumes where it stopped.
        /// </summary>
        private void ContinueInkStory(Components comps, EntityHandle interactable, Story inkStory)
        {
            // Cancel any potentially pending quests
            comps.state.pendingQuestToStart = null;

            comps.events.AddEvent(EventOpenNpcDialogueScreen.CreateDialogue(interactable, inkStory));
            if (interactable.IsValid)
            {
                // A cinematic decoration, when one applies, activates the NPC itself; otherwise
                // the plain behavior activation event is raised.
                if (comps.vfxRequest.TryGetCinematicForNpcDialogue(inkStory, comps.state, comps.viewersDb, out IDataViewerCinematicDecoration cinematicDecoration))
                {
                    cinematicDecoration.ActivateNpcCinematic(comps.worldClient, interactable, comps.events, comps.viewersDb);
                }
                else
                {
                    comps.events.AddEvent(EventNpcDialogueBehaviorActivated.Create(interactable));
                }
            }
        }

        /// <summary>
        /// Creates a fresh Ink story for the interactable at the given knot, replacing any story it
        /// had, and opens the dialogue screen.
        /// </summary>
        private void BeginInkStory(Components comps, EntityHandle interactable, AssetReference inkAsset, string knot)
        {
            // If the Ink file cannot be loaded the method returns before any state is changed.
            if (!NpcDialogueSystemHelper.TryLoadInkStoryFile(inkAsset, knot, out string storyStandInSource))
            {
                return;
            }

            // Start a new story
            var assetHandle = Addressables.LoadResourceLocationsAsync(inkAsset.RuntimeKey);
            // Blocks until Addressables resolves the resource locations; they are used only to
            // derive the file name for voice-over lookup.
            assetHandle.WaitForCompletion();

            var assetFileName = string.Empty;
            // With no locations the file name stays empty, and that empty name is what VO lookups
            // receive.
            if (assetHandle.Result.Count > 0)
            {
                assetFileName = Path.GetFileNameWithoutExtension(assetHandle.Result[0].PrimaryKey);
            }
            Story inkStory = new Story(storyStandInSource);
            StoryWrapper inkWrapper = new StoryWrapper(inkStory, assetFileName, inkAsset.AssetGUID);
            // Only the callbacks queue is captured for the error handler, not the Components
            // bundle.
            DeferredCallbacks<Components> deferredCallbacks = comps.state.deferredCallbacks;

            // Handlers are attached before ChoosePathString below so that the path choice resets
            // the tag counter.
            inkStory.onError += (string message, ErrorType error) => OnInkStoryError(message, error, inkWrapper, deferredCallbacks);
            inkStory.onDidContinue += () => OnInkStoryContinued(inkWrapper);
            inkStory.onChoosePathString += (string path, object[] arguments) => OnInkStoryPathChosen(inkWrapper);

            // Begin the dialog
            comps.state.activeStories.Remove(interactable);
            // Remove then Add replaces any existing story; Add alone would throw on a duplicate
            // key.
            comps.state.activeStories.Add(interactable, inkWrapper);
            comps.state.potentialInteractable = interactable;
            // The second argument resets Ink's call stack, so the story starts cleanly at the
            // knot.
            inkStory.ChoosePathString(knot, true);

            // Bind external func callbacks
            BindInkFunctions(inkStory, comps, interactable);

            comps.events.AddEvent(EventOpenNpcDialogueScreen.CreateDialogue(interactable, inkStory));
            if (interactable.IsValid)
            {
                if (comps.vfxRequest.TryGetCinematicForNpcDialogue(inkStory, comps.state, comps.viewersDb, out IDataViewerCinematicDecoration cinematicDecoration))
                {
                    cinematicDecoration.ActivateNpcCinematic(comps.worldClient, interactable, comps.events, comps.viewersDb);
                }
                else
                {
                    comps.events.AddEvent(EventNpcDialogueBehaviorActivated.Create(interactable));
                }
            }
        }

        /// <summary>
        /// Abandons every interactable mapped to the failing wrapper and closes the dialogue
        /// screen.
        /// </summary>
        private void OnInkStoryError(string message, ErrorType errorType, StoryWrapper storyWrapper, DeferredCallbacks<Components> deferredCallbacks)
        {
            // Use deferred callbacks so it does not run within the ink lib's state-machine
            //  (running this immediately after would crash unity)
            deferredCallbacks.AddCallback(comps =>
            {
                Log.Error(LogGroups.Gameplay, $"Ink story generated error {message} with error type {errorType}. Abandoning this dialog and closing any dialog windows.");

                using (GenericPools.GetList(out List<EntityHandle> interactablesToClearStateOf))
                {
                    // Matches wrappers by reference; keys are collected first because removing
                    // from a dictionary while enumerating it throws.
                    foreach (KeyValuePair<EntityHandle, StoryWrapper> kvp in comps.state.activeStories)
                    {
                        EntityHandle key = kvp.Key;
                        StoryWrapper value = kvp.Value;

                        if (value == storyWrapper)
                        {
                            interactablesToClearStateOf.Add(key);
                        }
                    }

                    foreach (EntityHandle interactable in interactablesToClearStateOf)
                    {
                        comps.state.activeStories.Remove(interactable);
                    }

                    comps.events.AddEvent(EventCloseNpcDialogueScreen.Create());
                }

                // We cant really recover from ink failure because there is no surefire way to know if the story is in a valid state,
                // so the dialog is abandoned and the dialog screen closed.
            });
        }

        /// <summary>
        /// Adds the tag count of the line just emitted so GetCurrentLineIndex can discount tags
        /// from the pointer index.
        /// </summary>
        private void OnInkStoryContinued(StoryWrapper inkWrapper)
        {
            if (inkWrapper.inkStory.currentTags != null && inkWrapper.inkStory.currentTags.Count > 0)
            {
                inkWrapper.countTagsSeenSoFar += inkWrapper.inkStory.currentTags.Count;
            }
        }

        /// <summary>
        /// Any path choice, including reroutes and accept heads, restarts the tag count at zero.
        /// </summary>
        private void OnInkStoryPathChosen(StoryWrapper inkWrapper)
        {
            inkWrapper.countTagsSeenSoFar = 0;
        }

        /// <summary>
        /// Copies references into locals so each closure captures them together with this story's
        /// interactable.
        /// </summary>
        private void BindInkFunctions(Story inkStory, Components comps, EntityHandle interactable)
        {
            State state = comps.state;
            EventSystemState events = comps.events;
            NetworkSystem.State.IReadonly network = comps.network;
            WorldClient worldClient = comps.worldClient;
            AssetLibrary assetLibrary = comps.assetLibrary;
            AppViewersDB viewers = comps.viewersDb;

            // Ink call that jumps to another knot: the screen closes now, the reroute runs at the
            // next Update, and markers are refreshed immediately.
            inkStory.BindExternalFunction("SET_CONVERSATION_HEAD", (string newHead) =>
            {
                RerouteInkStorySafe(state, events, inkStory, newHead, false);
                if (interactable.IsValid)
                {
                    QuestClientHelper.UpdateQuestAndDialogueVisibility(network.LocalEntityHandle, interactable, state, events, viewers, worldClient.GetWorldEngineRo(), worldClient.GetWorldStateRo(), assetLibrary);
                }
            });

            // Ink call that ends the conversation; cleanup waits one client sim frame.
            inkStory.BindExternalFunction("END_EVENT", () =>
            {
                // This allows us to wait a frame before closing the story dialog, in case there is some closing vfx (such as walking off)
                DeferUntilNextClientSimFrame(state, (comps) =>
                {
                    state.activeStories.Remove(interactable);
                    if (interactable.IsValid)
                    {
                        QuestClientHelper.UpdateQuestAndDialogueVisibility(network.LocalEntityHandle, interactable, state, events, viewers, worldClient.GetWorldEngineRo(), worldClient.GetWorldStateRo(), assetLibrary);
                    }

                    // While it is possible to open up the quest starting ink screen while we have something to accept, we dont want to close the dialog if we are in that situation.
                    if (state.pendingQuestToStart == null)
                    {
                        events.AddEvent(EventCloseNpcDialogueScreen.Create());
                    }
                });
            });

            // Ink call that opens the quest-start screen for the current potentialQuest and
            // potentialInteractable as read at call time.
            inkStory.BindExternalFunction("SHOW_QUEST_BEGIN", (string text, string acceptHead, string declineHead, string externalTag) =>
            {
                if (state.potentialQuest != null)
                {
                    EntityHandle playerEntityHandle = network.LocalEntityHandle;
                    EntityHandle interactableHandle = state.potentialInteractable;
                    QuestData questData = state.potentialQuest;
                    // The accept action buffers the start-quest command and moves the story to the
                    // accept knot.
                    events.AddEvent(EventOpenNpcDialogueScreen.Create(interactableHandle, NpcDialogueType.NpcQuestStart, questData, text, inkStory, externalTag, () =>
                    {
                        WorldCommand worldCommand = new WorldCommandStartQuest(playerEntityHandle, interactableHandle, questData.Guid);
                        worldClient.BufferWorldCommand(worldCommand);
                        inkStory.ChoosePathString(acceptHead, true);
                    }));
                }
                else
                {
                    Log.Error(LogGroups.Gameplay, "Trying to show the quest begin dialog, but this interactable has no quests to begin.");
                }
            });

            // Ink call that opens the turn-in screen; the turn-in command carries only the player
            // and quest, not the interactable.
            inkStory.BindExternalFunction("SHOW_QUEST_TURN_IN", (string text, string acceptHead, string externalTag) =>
            {
                if (state.potentialQuest != null)
                {
                    EntityHandle playerEntityHandle = network.LocalEntityHandle;
                    EntityHandle interactableHandle = state.potentialInteractable;
                    QuestData questData = state.potentialQuest;
                    events.AddEvent(EventOpenNpcDialogueScreen.Create(interactableHandle, NpcDialogueType.NpcQuestEnd, questData, text, inkStory, externalTag, () =>
                    {
                        WorldCommand worldCommand = new WorldCommandTurnInQuest(playerEntityHandle, questData.Guid);
                        worldClient.BufferWorldCommand(worldCommand);
                        inkStory.ChoosePathString(acceptHead, true);
                    }));
                }
                else
                {
                    Log.Error(LogGroups.Gameplay, "Trying to show the quest turn in dialog, but this interactable has no quests to turn in.");
                }
            });
        }

        /// <summary>
        /// Redirects a story to a new knot from deferred work, outside Ink's execution; with
        /// advance false the screen closes at once, before the deferred reroute runs.
        /// </summary>
        private void RerouteInkStorySafe(State state, EventSystemState events, Story inkStory, string newHead, bool advance)
        {
            state.deferredCallbacks.AddCallback((comps) =>
            {
                // Resets the whole story state, not only visit marks, before the new path is
                // chosen.
                inkStory.ResetState();          // un-mark visited
                inkStory.ChoosePathString(newHead, true);
                if (advance)
                {
                    // Asks the screen to show the next line of the rerouted story.
                    comps.events.AddEvent(EventAdvanceNpcDialogue.Create());
                }
            });

            if (!advance)
            {
                events.AddEvent(EventCloseNpcDialogueScreen.Create());
            }
        }
        #endregion

        /// <summary>
        /// Linear search of the global NPC list for the entry whose interactable asset GUID matches
        /// this entity's; null when the entity is not in the interactable database or nothing
        /// matches.
        /// </summary>
        private NpcDialogueData FindNpcDataForInteractable(Components comps, EntityHandle interactable)
        {
            NpcDialogueDataListData npcSOs = comps.assetLibrary.GetOrLoadGlobalGameData().GetNpcListData();
            if (comps.interactableDB.GetHasEntity(interactable))
            {
                string interactableSoGuid = comps.interactableDB.GetInteractableDataGuid(interactable);
                foreach (NpcDialogueData npc in npcSOs.NPCs)
                {
                    if (npc.Interactable != null && npc.Interactable.Guid == interactableSoGuid)
                    {
                        return npc;
                    }
                }
            }
            return null;
        }


        #region Automatic Trigger Events


        /// <summary>
        /// Hub and prologue checks are independent, so both events can be queued if both apply and
        /// neither has been seen.
        /// </summary>
        private void TryShowInitialDialogueEvents(Components comps)
        {
            // Attempt to Load the first HUB / Intro Stage Dialog Events
            NpcDialogueEventData hubDataEvent = comps.assetLibrary.GetOrLoadGlobalGameData().GetClientOnlyPropertiesData().HubInitialDialogueEvent;
            if (hubDataEvent != null && WorldGenerationHelper.IsCurrentWorldHub(comps.worldGenerationDB) && !DialogueHelper.DialogEventHasBeenSeen(comps.network.LocalEntityHandle, hubDataEvent, comps.playerRecordDB))
            {
                // The local player's handle is passed as the interactable, so the resulting story
                // is keyed by the player.
                comps.events.AddEvent(EventTriggerNpcDialogue.Create(comps.network.LocalEntityHandle, EventTriggerNpcDialogue.TriggeredDialogType.HubInitialDialog));
            }

            NpcDialogueEventData prologueDataEvent = comps.assetLibrary.GetOrLoadGlobalGameData().GetClientOnlyPropertiesData().PrologueDialogueEvent;
            if (prologueDataEvent != null && WorldGenerationHelper.IsCurrentWorldIntroStage(comps.worldGenerationDB, comps.assetLibrary.GetOrLoadGlobalGameData()) && !DialogueHelper.DialogEventHasBeenSeen(comps.network.LocalEntityHandle, prologueDataEvent, comps.playerRecordDB))
            {
                comps.events.AddEvent(EventTriggerNpcDialogue.Create(comps.network.LocalEntityHandle, EventTriggerNpcDialogue.TriggeredDialogType.PrologueInitialDialog));
            }
        }

        /// <summary>
        /// Builds the auto-trigger cache once, then queues a trigger event if any cached event is
        /// currently eligible.
        /// </summary>
        private void TryShowAutoTriggeredDialogue(Components comps)
        {
            // Attempt to Load Automatically Triggered dialog (Attempt only once!)
            if (!comps.state.haveAutoTriggerEventsBeenCached)
            {
                comps.state.haveAutoTriggerEventsBeenCached = true;

                foreach (NpcDialogueEventData dialogueData in comps.assetLibrary.GetDataList<NpcDialogueEventData>())
                {
                    if (dialogueData.AutoTrigger)
                    {
                        comps.state.autoTriggerDailogueEventCache.Add(dialogueData);
                    }
                }
            }
            // Only a trigger is queued; the event itself is chosen again when the trigger is
            // handled.
            if (TryFindNextAutoTriggerDialogueEvent(comps, out NpcDialogueEventData dialogEventResult))
            {
                // Attempt to Begin Auto Triggered dialog again
                comps.events.AddEvent(EventTriggerNpcDialogue.Create(comps.network.LocalEntityHandle, EventTriggerNpcDialogue.TriggeredDialogType.AutoTriggeredDialog));
            }
        }

        /// <summary>
        /// Returns the first cached event, in asset list order, that is allowed in this world, not
        /// yet seen, has its conditions met, and whose activating NPC, if any, exists.
        /// </summary>
        private bool TryFindNextAutoTriggerDialogueEvent(Components comps, out NpcDialogueEventData result)
        {
            // Uses the in-world handle for these checks, while other dialogue paths use
            // LocalEntityHandle.
            EntityHandle playerEntityHandle = comps.network.LocalEntityHandleInWorld;

            foreach (NpcDialogueEventData dataEvent in comps.state.autoTriggerDailogueEventCache)
            {
                if (!dataEvent.OnlyAutoTriggerInHub || WorldGenerationHelper.IsCurrentWorldHub(comps.worldGenerationDB))
                {
                    if (!DialogueHelper.DialogEventHasBeenSeen(playerEntityHandle, dataEvent, comps.playerRecordDB) && DialogueHelper.ArePlayerRecordConditionsMetForDialogEvent(playerEntityHandle, dataEvent, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary))
                    {
                        // Events with no activating NPC or no interactable on it skip the
                        // existence check and are accepted.
                        if (dataEvent.ActivatingNPC != null && dataEvent.ActivatingNPC.Interactable != null)
                        {
                            // We cant kick off our NPC conversation with an interactable that doesnt exist
                            if (comps.worldStateRo.GetInteractableDBRo().FindInteractableWithSOGuid(dataEvent.ActivatingNPC.Interactable.Guid).IsInvalid)
                            {
                                continue;
                            }
                        }
                        result = dataEvent;
                        return true;
                    }
                }
            }

            result = null;
            return false;
        }

        #endregion

        #region Defer Until Next Sim Frame

        /// <summary>
        /// Delays a callback until the client has created a newer sim frame than the one current at
        /// the start of the next Update.
        /// </summary>
        private void DeferUntilNextClientSimFrame(State state, Action<Components> callback)
        {
            // Defer to the deferred callback, so this method is always ran at the very beginning of the tick
            state.deferredCallbacks.AddCallback((comps) =>
            {
                // The frame is read inside the deferred callback, so the baseline is the frame at
                // the start of the next Update, not at call time.
                DeferUntilNextClientSimFrame_Internal(comps.state, comps.worldClient.GetLastSimFrameCreatedByClient(), callback);
            });
        }

        /// <summary>
        /// async void so callers do not wait; the continuation after the await schedules the
        /// callback.
        /// </summary>
        private async void DeferUntilNextClientSimFrame_Internal(State state, int currentSimFrame, Action<Components> callback)
        {
            //  Incase we put multiple events in a row - cancel the old one and start fresh
            if (state.nextClientSimFrameTaskCompletionSource != null)
            {
                // Only one wait is tracked; the previous source is completed before it is
                // replaced.
                state.nextClientSimFrameTaskCompletionSource.SetResult(true);
                state.nextClientSimFrameTaskCompletionSource = null;
            }

            // Cache information 
            state.clientSimFrame = currentSimFrame;
            state.nextClientSimFrameTaskCompletionSource = new TaskCompletionSource<bool>();

            // Wait for TaskCompletionSource to finish
            await state.nextClientSimFrameTaskCompletionSource.Task.RecPlayAwait();

            // Cleared after resuming so the next Update stops checking for this wait.
            state.nextClientSimFrameTaskCompletionSource = null;

            // Defer to the deferred callback, so this method is always ran at the very beginning of the tick
            state.deferredCallbacks.AddCallback((comps) =>
            {
                callback(comps);
            });
        }

        /// <summary>
        /// Completes the wait once the client's last created sim frame is strictly greater than the
        /// stored one; the same frame number does not count.
        /// </summary>
        private void UpdateNextClientSimFrameDetection(Components comps)
        {
            // Check if we are ready to resolve this callback
            if (comps.state.nextClientSimFrameTaskCompletionSource != null && comps.worldClient.GetLastSimFrameCreatedByClient() > comps.state.clientSimFrame)
            {
                comps.state.nextClientSimFrameTaskCompletionSource.SetResult(true);
            }
        }

        #endregion
    }
}
