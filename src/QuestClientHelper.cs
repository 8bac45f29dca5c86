/*
 * Client-side quest and dialogue queries for an interactable, as seen by the local player.
 * UpdateQuestAndDialogueVisibility checks the player, viewer and interactable data. It then
 * gathers the quest state (ready to turn in, ready to accept, awaiting interaction), rolled or
 * active dialogue and the interaction-prompt state, and queues
 * EventUpdateQuestAndDialogueVisibility events. Depending on the summon state, it either shows
 * these on the interactable or moves them to a linked summoner interactable, clearing the other
 * one. HasQuestInteractionForPlayer runs the same checks but returns true on the first hit. The
 * remaining helpers count completed quests in season-achievement sets, build an ActiveQuestInfo
 * with per-sub-objective progress, and read the required progress of a run quest.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using LansaLix.Ares.SharedSOs;
namespace LansaLix
{
    public static class QuestClientHelper
    {
        public static void UpdateQuestAndDialogueVisibility(
            EntityHandle localPlayerUnitHandle,
            EntityHandle interactableHandle,
            NpcDialogueSystem.State.IReadonly npcDialogueSystemStateRo,
            EventSystemState eventSystemState,
            AppViewersDB.IReadonly appViewersDb,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary)
        {
            var interactableDbRo = worldStateRo.GetInteractableDBRo();
            var decorationDbRo = worldStateRo.GetDecorationDBRo();
            var scriptableObjectDbRo = worldStateRo.GetScriptableObjectDBRo();
            var playerRecordDbRo = worldStateRo.GetPlayerRecordDBRo();
            var questDbRo = worldStateRo.GetQuestDBRo();
            // The player must be valid and present in the quest database. Otherwise no event is
            // queued at all, so existing icons are left untouched.
            if (!localPlayerUnitHandle.IsValid || !questDbRo.GetHasEntity(localPlayerUnitHandle))
            {
                return;
            }
            // A viewer is needed for its summon state below; without one the method returns
            // without queuing anything.
            if (!appViewersDb.TryGetViewer(interactableHandle, out IDataViewerInteractable dataViewer) || !interactableHandle.IsValid)
            {
                return;
            }
            string interactableDataGuid = interactableDbRo.GetInteractableDataGuid(interactableHandle);
            if (string.IsNullOrEmpty(interactableDataGuid))
            {
                return;
            }
            if (!assetLibrary.TryGetData(interactableDataGuid, out InteractableData interactableData))
            {
                return;
            }
            // Summoner interactables get no update of their own here. They receive events only
            // through the pass made for the interactable they summon.
            if (interactableData.IsSummoner)
            {
                return;
            }

            // If the interaction check fails or reports false, the interactable gets one event
            // with every quest value null and every flag false. This clears its icons.
            if (!(InteractableHelper.TryGetCanInteractInCurrentState(interactableHandle, localPlayerUnitHandle, interactableDbRo, assetLibrary, out bool canInteract) &&
                  canInteract))
            {
                eventSystemState.AddEvent(EventUpdateQuestAndDialogueVisibility.Create(
                    interactableHandle,
                    null,
                    null,
                    null,
                    false,
                    false,
                    false));
                return;
            }

            // The three quest lookups are passed into the event as-is; a null result means there
            // is nothing of that kind.
            var questReadyToTurnIn = QuestHelper.QuestReadyToTurnIn(localPlayerUnitHandle, interactableHandle, worldStateRo, assetLibrary, true);
            var questReadyToAccept = QuestHelper.QuestReadyToAccept(localPlayerUnitHandle, interactableHandle, worldStateRo.GetQuestDBRo(), worldStateRo.GetScriptableObjectDBRo(),
                worldEngineRo, worldStateRo, assetLibrary, true);
            var questQuestAwaitingInteraction = QuestHelper.QuestAwaitingInteraction(localPlayerUnitHandle, interactableHandle, worldStateRo.GetQuestDBRo(),
                worldEngineRo, worldStateRo, worldStateRo.GetScriptableObjectDBRo(), assetLibrary);
            // A rolled dialogue event counts only if its asset id also resolves to
            // NpcDialogueEventData in the asset library.
            NpcDialogueEventData currentDialogueEventData =
                playerRecordDbRo.TryGetRolledDialogueEvent(localPlayerUnitHandle, interactableHandle, out string assetEntryId) &&
                assetLibrary.TryGetData(assetEntryId, out NpcDialogueEventData npcDialogueEventData)
                    ? npcDialogueEventData
                    : null;
            // Active dialogue is true for a resolved rolled event or for an active story keyed by
            // this interactable.
            var hasActiveDiaogue = currentDialogueEventData != null ||
                                   npcDialogueSystemStateRo.ActiveStoriesRo.TryGetValue(interactableHandle, out _);
            var hasGenericDialogue = currentDialogueEventData != null && currentDialogueEventData.ShowInteractionIconOverhead;
            var hasInteractionIcon = DoesInteractableStateRequestInteractionPrompt(localPlayerUnitHandle, interactableHandle, worldStateRo, assetLibrary);
            // The return value is ignored and only the out handle is used. That handle keeps
            // whatever FindInteractableWithSOGuid returned, even when the summoner then fails its
            // interaction check, so it can be valid while the method returns false.
            TryGetInteractableSummoner(localPlayerUnitHandle, interactableHandle, interactableDbRo, assetLibrary, out EntityHandle interactableSummoner);

            // All values above were computed for the original interactable. Only the event target
            // is redirected to a decoration holding the redirect asset, and only if such a
            // decoration is found.
            if (interactableData.QuestPromptRedirect != null)
            {
                var decorationHandleWithGuid = DecorationHelper.FindDecorationWithSOGuid(interactableData.QuestPromptRedirect.Guid, decorationDbRo, scriptableObjectDbRo);
                interactableHandle = decorationHandleWithGuid.IsValid ? decorationHandleWithGuid : interactableHandle;
            }

            // Covers plain interactables and summonable ones with no summoner handle; the icons go
            // on the interactable itself.
            if (!dataViewer.CanBeSummoned || interactableSummoner.IsInvalid)
            {
                eventSystemState.AddEvent(EventUpdateQuestAndDialogueVisibility.Create(
                    interactableHandle,
                    questReadyToTurnIn,
                    questReadyToAccept,
                    questQuestAwaitingInteraction,
                    hasGenericDialogue,
                    hasActiveDiaogue,
                    hasInteractionIcon));
            }

            // Once summoned, the icons belong to the interactable and the summoner is cleared. If
            // the summoner handle is invalid, the block above has already queued the same event,
            // so two identical events are added.
            if (dataViewer.CanBeSummoned && dataViewer.IsSummoned)
            {
                eventSystemState.AddEvent(EventUpdateQuestAndDialogueVisibility.Create(
                     interactableHandle,
                     questReadyToTurnIn,
                     questReadyToAccept,
                     questQuestAwaitingInteraction,
                    hasGenericDialogue,
                    hasActiveDiaogue,
                    hasInteractionIcon));
                if (interactableSummoner.IsValid)
                {
                    eventSystemState.AddEvent(EventUpdateQuestAndDialogueVisibility.Create(
                        interactableSummoner,
                        null,
                        null,
                        null,
                        false,
                        false,
                        false));
                }
                return;
            }

            // Summonable but not summoned with a summoner present: the icons move to the summoner
            // and the interactable is cleared.
            if (dataViewer.CanBeSummoned && interactableSummoner.IsValid)
            {
                eventSystemState.AddEvent(EventUpdateQuestAndDialogueVisibility.Create(
                    interactableSummoner,
                    questReadyToTurnIn,
                    questReadyToAccept,
                    questQuestAwaitingInteraction,
                    hasGenericDialogue,
                    hasActiveDiaogue,
                    hasInteractionIcon));

                eventSystemState.AddEvent(EventUpdateQuestAndDialogueVisibility.Create(
                    interactableHandle,
                    null,
                    null,
                    null,
                    false,
                    false,
                    false));
            }
        }

        /// <summary>
        /// Checks the same conditions as the visibility update, in order: turn-in, accept, awaiting
        /// interaction, rolled or active dialogue, generic dialogue and prompt request. It returns
        /// true on the first hit. It does not check the viewer, the data guid, the summoner flag or
        /// the redirect, and it returns false whenever the interaction check fails.
        /// </summary>
        public static bool HasQuestInteractionForPlayer(
            EntityHandle localPlayerUnitHandle,
            EntityHandle interactableHandle,
            NpcDialogueSystem.State.IReadonly npcDialogueSystemStateRo,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary)
        {
            var interactableDbRo = worldStateRo.GetInteractableDBRo();
            var playerRecordDbRo = worldStateRo.GetPlayerRecordDBRo();
            var questDbRo = worldStateRo.GetQuestDBRo();
            if (!localPlayerUnitHandle.IsValid || !questDbRo.GetHasEntity(localPlayerUnitHandle))
            {
                return false;
            }

            if (InteractableHelper.TryGetCanInteractInCurrentState(interactableHandle, localPlayerUnitHandle, interactableDbRo, assetLibrary, out bool canInteract) &&
                canInteract)
            {
                if (QuestHelper.QuestReadyToTurnIn(localPlayerUnitHandle, interactableHandle, worldStateRo, assetLibrary, true) != null)
                {
                    return true;
                }
                if (QuestHelper.QuestReadyToAccept(localPlayerUnitHandle, interactableHandle, worldStateRo.GetQuestDBRo(), worldStateRo.GetScriptableObjectDBRo(),
                    worldEngineRo, worldStateRo, assetLibrary, true) != null)
                {
                    return true;
                }
                if (QuestHelper.QuestAwaitingInteraction(localPlayerUnitHandle, interactableHandle, worldStateRo.GetQuestDBRo(),
                    worldEngineRo, worldStateRo, worldStateRo.GetScriptableObjectDBRo(), assetLibrary) != null)
                {
                    return true;
                }
                NpcDialogueEventData currentDialogueEventData =
                    playerRecordDbRo.TryGetRolledDialogueEvent(localPlayerUnitHandle, interactableHandle, out string assetEntryId) &&
                    assetLibrary.TryGetData(assetEntryId, out NpcDialogueEventData npcDialogueEventData)
                        ? npcDialogueEventData
                        : null;
                if (currentDialogueEventData != null ||
                    npcDialogueSystemStateRo.ActiveStoriesRo.TryGetValue(interactableHandle, out _))
                {
                    return true;
                }
                if (currentDialogueEventData != null && currentDialogueEventData.ShowInteractionIconOverhead)
                {
                    return true;
                }
                if (DoesInteractableStateRequestInteractionPrompt(localPlayerUnitHandle, interactableHandle, worldStateRo, assetLibrary))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Looks up the summoner through the interactable's data. Returns false if the entity, guid
        /// or data is missing, if no summoner is set, or if the summoner cannot be interacted with
        /// right now.
        /// </summary>
        private static bool TryGetInteractableSummoner(EntityHandle playerHandle, EntityHandle interactableHandle, InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary, out EntityHandle summonerHandle)
        {
            summonerHandle = EntityHandle.InvalidEntity;

            if (!interactableDbRo.GetHasEntity(interactableHandle))
            {
                return false;
            }

            string interactableDataGuid = interactableDbRo.GetInteractableDataGuid(interactableHandle);
            if (string.IsNullOrEmpty(interactableDataGuid))
            {
                return false;
            }

            if (!assetLibrary.TryGetData(interactableDataGuid, out InteractableData interactableData))
            {
                return false;
            }

            if (interactableData.Summoner != null)
            {
               summonerHandle = interactableDbRo.FindInteractableWithSOGuid(interactableData.Summoner.Guid);
               // This overload takes the summoner's data asset along with the found handle,
               // instead of resolving the data from the handle.
               if(InteractableHelper.TryGetCanInteractInCurrentState(interactableData.Summoner, summonerHandle, playerHandle, interactableDbRo, out bool canInteract) && canInteract)
               {
                   return true;
               }
            }
            return false;
        }
        
        /// <summary>
        /// Returns the prompt flag from the current interactable state. It returns false when the
        /// entity or its data is missing, or when the state query itself fails.
        /// </summary>
        private static bool DoesInteractableStateRequestInteractionPrompt(EntityHandle playerHandle, EntityHandle interactableHandle, 
            WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            var interactableDbRo = worldStateRo.GetInteractableDBRo();

            if (!interactableDbRo.GetHasEntity(interactableHandle))
            {
                return false;
            }
            
            string interactableDataGuid = interactableDbRo.GetInteractableDataGuid(interactableHandle);
            if (!assetLibrary.TryGetData(interactableDataGuid, out InteractableData interactableData))
            {
                return false;
            }

            if (InteractableHelper.TryGetShouldShowInteractionPromptInCurrentState(interactableData, interactableHandle, playerHandle, interactableDbRo, out bool requestPrompt))
            {
                return requestPrompt;
            }

            return false;
        }
        
        /// <summary>
        /// Counts completed quests only in quest sets that contain season achievements. For
        /// example, a qualifying set with 3 of 5 quests complete, plus another set without
        /// achievements, gives 3.
        /// </summary>
        public static int GetNumVictoryBoardQuestsCompleted(PlayerQuestsWrapper playerQuestsWrapper)
        {
            int numQuestsCompleted = 0;
            foreach (PlayerQuestSetContainerWrapper playerQuestSetContainerWrapper in playerQuestsWrapper.questSetContainerWrappers)
            {
                foreach (PlayerQuestSetWrapper playerQuestSet in playerQuestSetContainerWrapper.questSetWrappers)
                {                    
                    if (!playerQuestSet.ContainsSeasonAchievements()) continue;
                    
                    foreach (PlayerQuestSetSectionWrapper playerQuestSetSection in playerQuestSet.questCategoryWrappers)
                    {
                        foreach (ActiveQuestInfo playerQuest in playerQuestSetSection.activeQuestInfos)
                        {
                            numQuestsCompleted += playerQuest.IsComplete ? 1 : 0 ;
                        }
                    }
                }
            }
            return numQuestsCompleted;
        }
        /// <summary>
        /// Gathers a quest's flags and sub-objective progress into an ActiveQuestInfo. It logs an
        /// error and returns null when the registry cannot place the quest in both a quest set and
        /// a section.
        /// </summary>
        public static ActiveQuestInfo GetActiveQuestInfo(QuestData questData, EntityHandle playerEntHandle, RunTrackingSystem.State.IReadonly runTrackingSystemStateRo,
            WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            var questRegistry = assetLibrary.GetQuestRegistry();
            var questDbRo = worldStateRo.GetQuestDBRo();
            string questDataGuid = questData.Guid;
            // Required progress scales with the world's maximum player count, not with the number
            // of players currently present.
            int playerCount = worldStateRo.GetWorldGenerationDBRo().GetMaxPlayerCount();

            if (questRegistry.TryGetQuestSetForQuest(questData, out QuestSetData questSetData) &&
                questRegistry.TryGetQuestSetSectionForQuest(questData, out QuestSetSection questSetSection))
            {
                bool isActive = questDbRo.IsQuestActive(playerEntHandle, questDataGuid);
                bool isTracked = questDbRo.GetIsQuestTracked(playerEntHandle, questDataGuid);
                bool isDirty = questDbRo.IsQuestDirty(playerEntHandle, questDataGuid);
                bool isUnlocked = QuestHelper.IsQuestUnlocked(playerEntHandle, questData, worldEngineRo, worldStateRo, assetLibrary);
                bool isFinished = QuestHelper.QuestFinished(playerEntHandle, questData, worldEngineRo, worldStateRo, assetLibrary);
                // Without a run-start snapshot, this falls back to the current finished state, so
                // a quest finished now also counts as finished at the run's start.
                bool wasQuestCompletedAtStartOfRun = isFinished;
                if (runTrackingSystemStateRo != null && runTrackingSystemStateRo.WorldStateAtRunStartRo != null)
                {
                    wasQuestCompletedAtStartOfRun = QuestHelper.QuestFinished(playerEntHandle, questData, worldEngineRo, 
                        runTrackingSystemStateRo.WorldStateAtRunStartRo, assetLibrary);
                }
                QuestObjectiveData currentQuestObjective = QuestHelper.CurrentQuestObjective(playerEntHandle, questData, worldStateRo);
                List<SubObjectiveProgressInfo> subObjectives = new List<SubObjectiveProgressInfo>();
                // Lists sub-objectives for every objective up to and including the current one,
                // then stops. Earlier objectives always allow completion; only the current one
                // asks QuestHelper.
                if (currentQuestObjective != null || isActive)
                {
                    foreach (QuestObjectiveData objective in questData.Objectives)
                    {
                        foreach (QuestSubObjectiveData subObjective in objective.SubObjectives)
                        {
                            int progress = questDbRo.FindQuestSubObjectiveProgress(playerEntHandle, questDataGuid, subObjective.Id);
                            int required = subObjective.GetRequiredProgressForPlayerCount(playerCount);
							bool allowSubObjectiveCompletion = objective != currentQuestObjective || QuestHelper.IsSubObjectiveCompletionAllowed(playerEntHandle, questData.Guid, subObjective, worldStateRo);
                            subObjectives.Add(new SubObjectiveProgressInfo(subObjective, objective, progress, required, allowSubObjectiveCompletion));
                        }

                        if (objective == currentQuestObjective)
                        {
                            break;
                        }
                    }
                }
                else if (isFinished)
                {
                    foreach (QuestObjectiveData objective in questData.Objectives)
                    {
                        foreach (QuestSubObjectiveData subObjective in objective.SubObjectives)
                        {
                            int required = subObjective.GetRequiredProgressForPlayerCount(playerCount);
                            subObjectives.Add(new SubObjectiveProgressInfo(subObjective, objective, required, required, true));
                        }
                    }
                }

                return new ActiveQuestInfo(
                    questData, 
                    questSetData, 
                    questSetSection, 
                    currentQuestObjective, 
                    subObjectives, 
                    playerCount, 
                    isActive,
                    isTracked,
                    isDirty,
                    isUnlocked,
                    isFinished,
                    wasQuestCompletedAtStartOfRun);
            }
            else
            {
                Log.Error(LogGroups.Gameplay, string.Format("Cannot generate active quest information for {0}", questData));
                return null;
            }
        }
        /// <summary>
        /// Only the first objective is read. Composite objectives use the objective-level
        /// requirement, and others use their first sub-objective's requirement. The result is 0
        /// when there is no objective or the first objective has no sub-objectives.
        /// </summary>
        public static int GetRequiredProgressForRunQuest(QuestData questData, int playerCount)
        {
            if (questData.Objectives.Count < 1)
            {
                return 0;
            }

            var firstObjective = questData.Objectives[0];

            if (firstObjective.SubObjectives.Count < 1)
            {
                return 0;
            }

            var firstSubObjective = firstObjective.SubObjectives[0];

            return firstObjective.IsCompositeObjective ? firstObjective.GetCompositeObjectiveRequiredProgressForPlayerCount(playerCount) :
                        firstSubObjective.GetRequiredProgressForPlayerCount(playerCount);
        }
    }
}
