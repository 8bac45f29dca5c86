/*
 * Holds the per-player quest rules: whether a quest can be accepted, which objective is current,
 * whether it can be turned in, and which interactable should show which indicator. It also applies
 * progress when player records change and carries out start, fail, turn-in and tracking. Queries
 * read live quest state through QuestDB and static definitions through the asset library. Mutating
 * methods write QuestDB and append WorldStateChanges so clients can mirror the result. Record
 * updates flow through UpdateQuestProgressForPlayerRecordUpdate into UpdateQuestProgressCommand,
 * which may auto-start passive quests or call TurnInQuest. Mutators set a per-player should-eval
 * flag that EvaluateQuestStateChanges later consumes to refresh interactables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /// <summary>
    /// Keeps no state of its own. Every method receives the databases and asset library it needs,
    /// so the same helpers serve read-only queries, which take IReadonly views, and mutations,
    /// which take the writable WorldState plus a WorldStateChanges sink. Callers own the ordering
    /// between calls, such as setting acceptance records before running progress passes.
    /// </summary>
    public static class QuestHelper
    {
        /// <summary>
        /// Predicate used by GetActiveQuestSubObjectivesMatchingCriteria. It receives the queried
        /// entity and a QuestDataSet already filled for one unfinished sub-objective, and returns
        /// true to keep that entry in the results.
        /// </summary>
        private delegate bool QuestSubObjectiveDelegate(EntityHandle entityHandle, QuestDataSet info);

        /// <summary>
        /// Bundles a quest, its current objective, one sub-objective of that objective, and that
        /// sub-objective's progress at gather time. Matchers and callers can then use any level of
        /// the hierarchy without looking it up again.
        /// </summary>
        public struct QuestDataSet
        {
            public QuestData QuestData { get; set; }
            public QuestObjectiveData QuestObjectiveData { get; set; }
            public QuestSubObjectiveData QuestSubObjectiveData { get; set; }
            /// <summary>
            /// A snapshot copied from QuestDB when the set is built. Progress written later does
            /// not change it, so it is only accurate for the call that gathered it.
            /// </summary>
            public int SubObjectiveProgress { get; set; }

            /// <summary>
            /// Positional constructor used by the sub-objective gatherer. The default struct value,
            /// used by TryGetQuestSubObjectiveWithLootRequirement on failure, leaves every
            /// reference null and progress 0.
            /// </summary>
            public QuestDataSet(QuestData setQuestData, QuestObjectiveData setQuestObjectiveData, QuestSubObjectiveData setQuestSubObjecitveData, int setSubObjectiveProgress)
            {
                QuestData = setQuestData;
                QuestObjectiveData = setQuestObjectiveData;
                QuestSubObjectiveData = setQuestSubObjecitveData;
                SubObjectiveProgress = setSubObjectiveProgress;
            }
        }

        #region QuestData queryset
        /// <summary>
        /// Gates are checked in order and stop at the first failure. The quest must not be active,
        /// and must not be both finished and non-repeatable. A repeatable or run-only quest must
        /// not already have been started in this run. The owning set and section must be found and
        /// unlocked. Finally the quest's own unlock conditions must hold, with no prohibition
        /// condition met. The method only reads state; nothing is written.
        /// </summary>
        public static bool CanAcceptQuest(EntityHandle playerHandle, QuestData questData, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldState, SharedDataLoader.AssetLibrary assetLibrary)
        {
            QuestDB.IReadonly questDbRo = worldState.GetQuestDBRo();

            //If the quest is active or considered done, there's no point in continuing to check.
            if (questDbRo.IsQuestActive(playerHandle, questData.Guid)) return false;
            // A finished repeatable quest is not rejected here. QuestFinished reports false for
            // plain repeatables and only checks the in-run completion list for run-only
            // repeatables, so the run-start check on the next gate is what limits them.
            if (QuestFinished(playerHandle, questData, worldEngineRo, worldState, assetLibrary) && !questData.Repeatable) return false;

            //Handle restrictions on how often Run-only quests can show up
            if ((questData.Repeatable || questData.RunOnly) && worldState.GetQuestDBRo().WasQuestStartedInCurrentRun(playerHandle, questData.Guid)) return false;

            //Check the quest's set & section to make sure they're unlocked, this will block the quest from being acceptable
            if (!assetLibrary.GetQuestRegistry().TryGetQuestSetForQuest(questData, out QuestSetData owningSet)) return false;
            // Both registry lookups must succeed before any conditions are read, because owningSet
            // and owningSection are only assigned when found. A quest missing from either registry
            // lookup cannot be accepted.
            if (!assetLibrary.GetQuestRegistry().TryGetQuestSetSectionForQuest(questData, out QuestSetSection owningSection)) return false;
            // Set conditions are checked before section conditions. An empty UnlockConditions list
            // passes, because AreAllQuestRecordConditionsMet returns true when it has nothing to
            // check.
            if (!AreAllQuestRecordConditionsMet(playerHandle, owningSet.UnlockConditions, worldEngineRo, worldState, assetLibrary)) return false;
            if (!AreAllQuestRecordConditionsMet(playerHandle, owningSection.UnlockConditions, worldEngineRo, worldState, assetLibrary)) return false;

            //Check the quest's own unlock conditions
            if (!IsQuestUnlocked(playerHandle, questData, worldEngineRo, worldState, assetLibrary)) return false;

            // Reaching here means every gate passed. The order above only changes how much work is
            // done before an early return, since each gate can veto on its own.
            return true;
        }

        /// <summary>
        /// Adds one interactable-specific rule to CanAcceptQuest. If this player already has a
        /// run-only quest rolled for this interactable, only that rolled quest is acceptable from
        /// it. Example: with rolled guid A, checking run-only quest B from the same interactable
        /// returns false even when B passes CanAcceptQuest. Non-run-only quests and interactables
        /// with no roll are unaffected.
        /// </summary>
        public static bool CanAcceptQuestFromInteractable(EntityHandle playerHandle, EntityHandle interactableHandle, QuestData questData, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldState, SharedDataLoader.AssetLibrary assetLibrary)
        {
            if (!CanAcceptQuest(playerHandle, questData, worldEngineRo, worldState, assetLibrary)) return false;

            //Don't let players turn in a run quest if they results in a different outcome than the quest assigned to this player
            if (questData.RunOnly && worldState.GetQuestDBRo().TryGetRolledRunOnlyQuestForInteractable(playerHandle, interactableHandle, out string rolledGuid))
            {
                // Guid strings compare by value, so the check does not depend on which QuestData
                // instance the caller holds.
                if (questData.Guid != rolledGuid)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Finished means different things per quest kind. Run-only repeatables count as finished
        /// once they appear in QuestDB's completed-in-current-run list, which TurnInQuest fills.
        /// Other repeatables report false. Everything else is finished when every completion record
        /// reads true. A non-repeatable quest with an empty CompletionPlayerRecords list counts as
        /// finished immediately, since the loop has nothing to fail.
        /// </summary>
        public static bool QuestFinished(EntityHandle entHandle, QuestData questData, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldState, SharedDataLoader.AssetLibrary assetLibrary)
        {
            using (var sample = new ProfilingUtils.Sample("QuestHelper.QuestFinished", ""))
            {
                // Tested before the plain repeatable branch, because a run-only repeatable is also
                // Repeatable and would otherwise take that always-false branch.
                if (questData.RunOnly && questData.Repeatable)
                {
                    return worldState.GetQuestDBRo().GetRunQuestsCompletedInCurrentRun(entHandle).Contains(questData.Guid);
                }
                else if (questData.Repeatable)
                {
                    return false; //repeatable is a easier way to check than checking the player record
                }
                else
                {
                    foreach (PlayerRecordVariableData completionPlayerRecord in questData.CompletionPlayerRecords)
                    {
                        // Each completion record is read as a simple bool. The first false record
                        // ends the check with false.
                        if (!PlayerRecordQuerySystem.MakeSimpleBoolVariableQuery(entHandle, completionPlayerRecord, worldEngineRo, worldState, assetLibrary))
                            return false;
                    }
                    return true;
                }
            }
        }
        #endregion

        #region QuestObjective queryset
        /// <summary>
        /// Convenience overload that discards the objective index.
        /// </summary>
        public static QuestObjectiveData CurrentQuestObjective(EntityHandle entityHandle, QuestData questData, WorldState.IReadonly worldStateRo)
        {
            return CurrentQuestObjective(entityHandle, questData, worldStateRo, out int _);
        }

        /// <summary>
        /// Returns the first objective whose work is not done, or null. Null is returned when a
        /// non-passive quest has no state, and also when every objective is done, meaning it is
        /// ready to turn in. Required amounts scale with the world's max player count, so the same
        /// stored progress can be complete in one lobby size and incomplete in another.
        /// objectiveIndex is set to 0 for the inactive passive case and to i when a non-composite
        /// objective is returned; every other return leaves it at -1.
        /// </summary>
        public static QuestObjectiveData CurrentQuestObjective(EntityHandle entityHandle, QuestData questData, WorldState.IReadonly worldStateRo, out int objectiveIndex)
        {
            using (var sample = new ProfilingUtils.Sample("QuestHelper.CurrentQuestObjective", ""))
            {
                QuestDB.IReadonly questDbRo = worldStateRo.GetQuestDBRo();
                // Read once, so every sub-objective in this call is judged against the same
                // player-count threshold.
                int maxPlayerCount = worldStateRo.GetWorldGenerationDBRo().GetMaxPlayerCount();

                objectiveIndex = -1;
                // A null state means QuestDB has no entry for this player and quest: never
                // accepted, already turned in, removed by FailQuest, or a passive quest not yet
                // started.
                QuestState questState = questDbRo.FindQuestState(entityHandle, questData.Guid);
                if (questState == null)
                {
                    //If questState is null, the quest isn't active.
                    //Passive quests still report their first objective, so that we can keep track on its progress.
                    if (questData.Passive)
                    {
                        objectiveIndex = 0;
                        // Guards the index below against a missing or empty list. The error is
                        // logged and null is returned, the same value used for a finished quest.
                        if (questData.Objectives == null || questData.Objectives.Count <= 0)
                        {
                            Log.Error(LogGroups.Gameplay, $"Trying to get current objective for passive quest {questData.Guid} but can't find any objectives");
                            return null;
                        }
                        return questData.Objectives[0];
                    }
                    return null;
                }
                else
                {
                    // Objectives are walked in authored order. Completed ones are skipped, so the
                    // first unfinished one becomes current even if later objectives already have
                    // enough progress.
                    for (int i = 0; i < questData.Objectives.Count; i++)
                    {
                        QuestObjectiveData objective = questData.Objectives[i];

                        //Composite objectives are one objective that needs a bunch of things done to it,
                        //which could all happen out of order, or even all at once
                        if (objective.IsCompositeObjective)
                        {
                            // Composite progress is the sum of every sub-objective's stored
                            // progress, compared against one objective-level threshold. Example:
                            // sub-objectives at 2 and 3 total 5. With a threshold of 5 for this
                            // player count the objective is skipped; with 6 it is returned as
                            // current.
                            int totalProgress = GetTotalProgressForCompositeObjective(entityHandle, questState, objective);

                            //Check the total amount done
                            if (totalProgress >= objective.GetCompositeObjectiveRequiredProgressForPlayerCount(maxPlayerCount))
                                continue;  //Objective is complete, move on

                            //Otherwise, this is our current objective
                            return objective;
                        }
                        else
                        {
                            //Otherwise check the sub objectives in order, and fast forward over any that are already done.
                            foreach (QuestSubObjectiveData subObjective in objective.SubObjectives)
                            {
                                // Each non-composite sub-objective has its own threshold. A single
                                // one below it makes the whole objective current. Sub-objectives
                                // already met, for instance through retroactive record values, are
                                // passed over without stopping.
                                int requiredSubObjectiveProgress = subObjective.GetRequiredProgressForPlayerCount(maxPlayerCount);

                                //Check the vallue in case an included sub-objective might have been done already
                                if (questState.FindAbsoluteProgressForSubObjective(subObjective.Id) < requiredSubObjectiveProgress)
                                {
                                    // Records the position within questData.Objectives. This is
                                    // the only place an active quest sets the index.
                                    objectiveIndex = i;
                                    //That sub objective isn't complete, so this is our current objective
                                    return objective;
                                }
                            }
                        }
                    }

                    //Out of objectives; this quest is complete and should be turned in.
                    return null;
                }
            }
        }

        /// <summary>
        /// Sums the absolute progress of every sub-objective in the objective, in no particular
        /// weighting. An objective with no sub-objectives totals 0. Shared by CurrentQuestObjective
        /// for the completion test and by UpdateQuestProgressCommand for the value it reports.
        /// </summary>
        private static int GetTotalProgressForCompositeObjective(EntityHandle entityHandle, QuestState questState, QuestObjectiveData objective)
        {
            int total = 0;

            foreach (QuestSubObjectiveData subObjective in objective.SubObjectives)
            {
                total += questState.FindAbsoluteProgressForSubObjective(subObjective.Id);
            }

            return total;
        }

        /// <summary>
        /// Turn-in needs an existing quest state and no remaining objective. The state check
        /// matters because CurrentQuestObjective also returns null for a non-passive quest that was
        /// never accepted. Without it, an unaccepted quest would look finished.
        /// </summary>
        public static bool CanTurnInQuest(EntityHandle entityHandle, QuestData questData, WorldState.IReadonly worldStateRo)
        {
            if (worldStateRo.GetQuestDBRo().FindQuestState(entityHandle, questData.Guid) == null) return false;

            // With a state present, null here means every objective's player-count-scaled
            // thresholds are reached.
            return CurrentQuestObjective(entityHandle, questData, worldStateRo) == null;
        }

        /// <summary>
        /// Forwards to the quest registry's list of quests this interactable gives, writing into
        /// the caller's list. Filtering for acceptability is left to callers such as
        /// QuestReadyToAccept.
        /// </summary>
        public static void CollectQuestsGivenFromInteractable(InteractableData interactableData, SharedDataLoader.AssetLibrary assetLibrary, List<QuestData> results)
        {
            assetLibrary.GetQuestRegistry().GetQuestsGivenFromInteractable(interactableData, results);
        }

        /// <summary>
        /// Forwards to the registry's separate list of quests tied to this interactable as a
        /// map-direction giver, used by QuestAwaitingMapChoiceToAccept.
        /// </summary>
        public static void CollectQuestsGivenFromMapDirectionInteractable(InteractableData interactableData, SharedDataLoader.AssetLibrary assetLibrary, List<QuestData> results)
        {
            assetLibrary.GetQuestRegistry().GetQuestsGivenFromMapDirectionInteractable(interactableData, results);
        }

        /// <summary>
        /// Picks one quest this interactable can hand out now, in fixed priority. Regular quests
        /// come first, skipping run-only ones when the interactable rolls run quests. Next is the
        /// run-only quest already rolled for this player here, then any acceptable run-only quest
        /// from the interactable's list. Null is returned when the interactable has no data, when
        /// nothing qualifies, or when a rolled quest exists but cannot be accepted.
        /// includePassive=false drops passive quests in both loops.
        /// </summary>
        public static QuestData QuestReadyToAccept(EntityHandle playerHandle, EntityHandle interactableHandle, QuestDB.IReadonly questDB, ScriptableObjectDB.IReadonly scriptableObjectDB, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldState, SharedDataLoader.AssetLibrary assetLibrary, bool includePassive = true)
        {
            // Poll quest database to see if one is ready
            if (scriptableObjectDB.TryGetGuid(interactableHandle, out string interactableDataGuid, false) &&
                assetLibrary.TryGetData<InteractableData>(interactableDataGuid, out InteractableData interactableData))
            {
                //Interactables that roll run-only quests offer those only after their regular quests
                bool isInRunQuestRoll = interactableData.RollRandomRunOnlyQuest;
                // The list is taken from a pool and handed back when the using block ends,
                // including on the early returns inside it.
                using (GenericPools.GetList(out List<QuestData> activeQuestsGivenByInteractable))
                {
                    CollectQuestsGivenFromInteractable(interactableData, assetLibrary, activeQuestsGivenByInteractable);
                    //Check for standard accepted quests for this NPC
                    foreach (var questData in activeQuestsGivenByInteractable)
                    {
                        // TryAdvanceToNextQuestAction passes false here, so passive quests are not
                        // offered as follow-ups when one quest leads into the next.
                        if (!includePassive && questData.Passive) continue;
                        // When the interactable rolls run quests, run-only entries are held back
                        // in this first pass. They can then only be offered through the rolled
                        // path or the fallback loop below.
                        if (isInRunQuestRoll && questData.RunOnly) continue;

                        // The first acceptable quest in the registry's order wins. Later quests
                        // from the same interactable wait until this one is taken or blocked.
                        if (CanAcceptQuestFromInteractable(playerHandle, interactableHandle, questData, worldEngineRo, worldState, assetLibrary))
                        {
                            return questData;
                        }
                    }

                    //Check for a run-only quest already rolled for this interactable
                    if (questDB.TryGetRolledRunOnlyQuestForInteractable(playerHandle, interactableHandle, out string rolledGuid) && assetLibrary.TryGetData<QuestData>(rolledGuid, out QuestData rolledQuestData))
                    {
                        // Once a roll exists for this player here, its result decides. The rolled
                        // quest is returned if acceptable, otherwise null, without falling through
                        // to the run-only loop below. A roll whose guid no longer resolves in the
                        // asset library is ignored and does fall through.
                        if (CanAcceptQuestFromInteractable(playerHandle, interactableHandle, rolledQuestData, worldEngineRo, worldState, assetLibrary))
                        {
                            return rolledQuestData;
                        }
                        else
                        {
                            return null;
                        }
                    }

                    //Check for NPCs who can roll RunOnly quests
                    if (isInRunQuestRoll)
                    {
                        // Only reached when no roll exists yet. The first acceptable run-only
                        // quest in registry order is offered. CanAcceptQuestFromInteractable's
                        // rolled-guid rule passes trivially here because there is nothing rolled
                        // to compare against.
                        foreach (var questData in activeQuestsGivenByInteractable)
                        {
                            if (!includePassive && questData.Passive) continue;
                            if (!questData.RunOnly) continue;

                            if (CanAcceptQuestFromInteractable(playerHandle, interactableHandle, questData, worldEngineRo, worldState, assetLibrary))
                            {
                                return questData;
                            }
                        }

                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Works like the regular-quest pass of QuestReadyToAccept, but over the registry's
        /// map-direction list for this interactable. It uses plain CanAcceptQuest because run-only
        /// quests are excluded, so the rolled-quest rule has nothing to enforce. Returns the first
        /// acceptable quest, or null when none qualifies or the interactable has no data.
        /// </summary>
        public static QuestData QuestAwaitingMapChoiceToAccept(EntityHandle playerHandle, EntityHandle interactableHandle, QuestDB.IReadonly questDB, ScriptableObjectDB.IReadonly scriptableObjectDB, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldState, SharedDataLoader.AssetLibrary assetLibrary, bool includePassive = true)
        {
            if (scriptableObjectDB.TryGetGuid(interactableHandle, out string interactableDataGuid, false) &&
                assetLibrary.TryGetData<InteractableData>(interactableDataGuid, out InteractableData interactableData))
            {
                // Poll quest database to see if one is ready
                using (GenericPools.GetList(out List<QuestData> activeQuestsGivenByInteractable))
                {
                    // This list is distinct from CollectQuestsGivenFromInteractable's, so a quest
                    // can be acceptable here without being offered directly by the interactable.
                    CollectQuestsGivenFromMapDirectionInteractable(interactableData, assetLibrary, activeQuestsGivenByInteractable);

                    foreach (QuestData firstQuestWithMapChoice in activeQuestsGivenByInteractable)
                    {
                        if (!includePassive && firstQuestWithMapChoice.Passive) continue;
                        //Run Only quests technically have map choices, but they're programatically determined at runtime.
                        //When they're acceptable, they should be in the normal "QuestReadyToAccept", not this one
                        if (firstQuestWithMapChoice.RunOnly) continue;

                        // Same acceptance gates as a direct offer: not active, not finished, not
                        // started this run, set and section unlocked, and own conditions met.
                        if (CanAcceptQuest(playerHandle, firstQuestWithMapChoice, worldEngineRo, worldState, assetLibrary))
                        {
                            return firstQuestWithMapChoice;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Scans the player's active quest guids for one whose InteractableEndpoint is this
        /// interactable and which CanTurnInQuest allows. The first match in QuestDB's order is
        /// returned. Guids missing from the asset library are skipped. Only quests stored in
        /// QuestDB are considered, so season and task quests built on the fly are not turned in
        /// through this path unless QuestDB also lists them.
        /// </summary>
        public static QuestData QuestReadyToTurnIn(EntityHandle playerHandle, EntityHandle interactableHandle, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary, bool includePassive = true)
        {
            ScriptableObjectDB.IReadonly scriptableObjectDB = worldStateRo.GetScriptableObjectDBRo();
            QuestDB.IReadonly questDB = worldStateRo.GetQuestDBRo();
            if (scriptableObjectDB.TryGetGuid(interactableHandle, out string interactableDataGuid, false) &&
                assetLibrary.TryGetData<InteractableData>(interactableDataGuid, out InteractableData interactableData))
            {
                //Building active quests on the fly instead of caching on DB because seasonal/task quests must be rebuilt every time
                List<string> activeQuests = new List<string>();
                // QuestDB's order of active guids decides which of several ready quests is
                // returned.
                questDB.GetActiveQuests(playerHandle, activeQuests);

                //Poll quest database to see if one is ready
                foreach (string questGuid in activeQuests)
                {
                    // The asset lookup and endpoint guid comparison run before CanTurnInQuest,
                    // which walks objectives, so mismatched quests exit cheaply.
                    if (assetLibrary.TryGetData<QuestData>(questGuid, out QuestData quest) && quest.InteractableEndpoint.Guid == interactableData.Guid && CanTurnInQuest(playerHandle, quest, worldStateRo))
                    {
                        // The passive filter runs after a match, so a filtered passive quest is
                        // skipped with continue and a later active quest can still be returned. A
                        // passive quest that uses the standard turn-in flow is kept even when
                        // passives are excluded.
                        if (!includePassive && quest.Passive && !quest.PassiveQuestUsesStandardTurnInFlow) continue;
                        return quest;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds an active, turn-in-ready quest whose endpoint map choice points at this
        /// interactable through either its book-choice or its chunk-choice interactable. The
        /// explicit null checks let quests lacking either choice, or lacking map choice data
        /// altogether, be skipped instead of throwing. The first match in QuestDB order wins.
        /// </summary>
        public static QuestData QuestAwaitingMapChoiceTowardsTurnIn(EntityHandle playerHandle, EntityHandle interactableHandle, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary, bool includePassive = true)
        {
            ScriptableObjectDB.IReadonly scriptableObjectDB = worldStateRo.GetScriptableObjectDBRo();
            QuestDB.IReadonly questDB = worldStateRo.GetQuestDBRo();
            if (scriptableObjectDB.TryGetGuid(interactableHandle, out string interactableDataGuid, false) &&
                assetLibrary.TryGetData<InteractableData>(interactableDataGuid, out InteractableData interactableData))
            {
                //Building active quests on the fly instead of caching on DB because seasonal/task quests must be rebuilt every time
                List<string> activeQuests = new List<string>();
                questDB.GetActiveQuests(playerHandle, activeQuests);

                // Poll quest database to see which ones are active and have a map choice going to this direction
                foreach (string questGuid in activeQuests)
                {
                    // A quest qualifies through either choice interactable. A quest with no
                    // endpoint map choice data is rejected before any guid comparison, and
                    // CanTurnInQuest runs last.
                    if (assetLibrary.TryGetData<QuestData>(questGuid, out QuestData quest) &&
                        quest.EndpointMapChoiceData != null && (
                            (quest.EndpointMapChoiceData.BookChoiceInteractable != null && quest.EndpointMapChoiceData.BookChoiceInteractable.Guid == interactableData.Guid) ||
                            (quest.EndpointMapChoiceData.ChunkChoiceInteractable != null && quest.EndpointMapChoiceData.ChunkChoiceInteractable.Guid == interactableData.Guid)
                        ) &&
                        CanTurnInQuest(playerHandle, quest, worldStateRo))
                    {
                        // Same passive filter as QuestReadyToTurnIn, applied after a match is
                        // found so the scan continues past a filtered quest.
                        if (!includePassive && quest.Passive && !quest.PassiveQuestUsesStandardTurnInFlow) continue;
                        return quest;
                    }
                }
            }

            return null;
        }
        #endregion

        #region UpdateProgress
        /// <summary>
        /// Re-checks every active quest, including season and task quests that can be updated
        /// retroactively, against current record values. It does nothing during a combat preview,
        /// while quest updates are blocked for this entity, or for non-player units. StartQuest and
        /// TurnInQuest call it so newly reachable objectives pick up progress the player already
        /// has.
        /// </summary>
        public static void UpdateQuestProgress(EntityHandle playerHandle, QuestDB questDB, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges, SharedDataLoader.AssetLibrary assetLibrary)
        {
            using (var sample = new ProfilingUtils.Sample("QuestHelper.UpdateQuestProgress", ""))
            {
                // While a combat preview runs, no quest progress is written.
                if (worldEngine.IsDoingCombatPreview)
                    return;
                if (worldEngine.AreQuestUpdatesBlocked(playerHandle))
                    return;
                // Only player units have quests to update; other entities return here before any
                // quest list is built.
                if (!UnitCombatDBHelper.GetUnitIsPlayer(worldState.GetUnitCombatDBRo(), playerHandle))
                    return;

                using (GenericPools.GetList(out List<QuestData> activeQuestsList))
                {
                    // The trailing true keeps only season and task quests the registry says can be
                    // updated retroactively. Active quests from QuestDB are added regardless of
                    // that flag.
                    GetQuestDataForAllActiveQuests(playerHandle, questDB, worldEngine, worldState, assetLibrary, activeQuestsList, null, true);
                    //After figuring out which quests are active and which are Passive Quests & ObjectiveProgress related
                    foreach (QuestData quest in activeQuestsList)
                    {
                        // Each quest replays only its current objective's records. Quests with no
                        // current objective return at once.
                        UpdateQuestProgressRetroactive(playerHandle, quest, questDB, worldEngine, worldState, worldStateChanges, assetLibrary);
                    }
                }
            }
        }

        /// <summary>
        /// Replays each sub-objective's own record through the per-quest update with retroactive
        /// set, for the quest's current objective only, so values the player already earned count
        /// immediately. Sub-objectives whose record has quest-objective-only lifetime are not
        /// replayed, since their progress exists only as increments stored in the quest. Because
        /// retroactive is set, the failure-record check is skipped during the replay.
        /// </summary>
        public static void UpdateQuestProgressRetroactive(EntityHandle playerHandle, QuestData questData, QuestDB questDB, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges, SharedDataLoader.AssetLibrary assetLibrary)
        {
            QuestObjectiveData currentObjective = CurrentQuestObjective(playerHandle, questData, worldState);
            if (currentObjective == null)
                return;

            //Check if our new current objectives have progress against its SubObjectives
            foreach (QuestSubObjectiveData subObjectiveData in currentObjective.SubObjectives)
            {
                // Sub-objectives driven by this one fixed record guid are not replayed. The
                // per-quest update and CanPlayerRecordAdvanceQuest also exclude the same guid.
                if (subObjectiveData.PlayerRecord.Guid == "ayq7tKCu")
                    continue;

                //If the player record guid is valid, we want to not only check if we need to progress the quest or generate a stack,
                //but go ahead and retroactively check if this objective is already satisfied
                if (subObjectiveData.PlayerRecord.Lifetime != PlayerRecordVariableLifetime.QuestObjectiveOnly)
                {
                //This function will only update the quests if the PlayerRecord Variable matches
                    UpdateQuestProgressForPlayerRecordUpdate(playerHandle, playerHandle, questData, subObjectiveData.PlayerRecord, questDB, worldEngine, worldState, worldStateChanges, assetLibrary, retroactive: true);
                }
            }
        }
        /// <summary>
        /// Entry point when a player record changes. It first updates every active quest the
        /// registry says that record can influence. It then lets other run players' run-only and
        /// daily quests share quest-objective-only progress, and finally flags the player for
        /// re-evaluation. amount is used only as an increment for quest-objective-only records;
        /// other records are read back as absolute values.
        /// </summary>
        public static void UpdateQuestProgressForPlayerRecordUpdate(EntityHandle playerHandle,
                                                                    PlayerRecordVariableData playerRecordVariable,
                                                                    QuestDB questDB, WorldEngine worldEngine, WorldState worldState,
                                                                    WorldStateChanges worldStateChanges, SharedDataLoader.AssetLibrary assetLibrary,
                                                                    int amount = 1)
        {
            // Record updates during a combat preview, or while quest updates are blocked for this
            // player, are dropped entirely, including the shared-objective pass further down.
            if (worldEngine.IsDoingCombatPreview)
                return;
            if (worldEngine.AreQuestUpdatesBlocked(playerHandle))
                return;

            // Poll all quests to see if any change status based on this update
            using (GenericPools.GetList(out List<QuestData> questDatas))
            {
                // Passing the record narrows season and task quests to those it can influence.
                // false keeps quests that cannot be updated retroactively, since this is a live
                // update.
                GetQuestDataForAllActiveQuests(playerHandle, questDB, worldEngine, worldState, assetLibrary, questDatas, playerRecordVariable, false);

                foreach (QuestData questData in questDatas)
                {
                    // playerHandle is passed as both trigger and target. The failure check can
                    // therefore fire, and non-shared sub-objectives are processed for the player's
                    // own quests.
                    UpdateQuestProgressForPlayerRecordUpdate(playerHandle,
                                                             playerHandle, questData, playerRecordVariable, questDB,
                                                             worldEngine, worldState, worldStateChanges, assetLibrary,
                                                             amount);
                }

                // Runs after the triggering player's own quests. Other players are handled inside
                // with this player as trigger, so they only advance shared sub-objectives.
                UpdateSharedObjectiveQuestsForPlayerRecordUpdate(playerHandle, playerRecordVariable, questDB, worldEngine, worldState, worldStateChanges, assetLibrary, amount);

                // Flags the player so the next EvaluateQuestStateChanges call refreshes
                // interactable indicators for them.
                questDB.SetShouldEvalQuestChanges(playerHandle);
            }
        }

        /// <summary>
        /// Spreads one player's quest-objective-only record increment to every other player found
        /// in the run, but only into their run-only or daily quests. It is skipped in the hub world
        /// and for records with any other lifetime. Because the original player is passed as
        /// trigger, the per-quest update ignores non-shared sub-objectives and the failure check
        /// for these players.
        /// </summary>
        static void UpdateSharedObjectiveQuestsForPlayerRecordUpdate(EntityHandle playerHandle, PlayerRecordVariableData playerRecordVariable, QuestDB questDB, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges, SharedDataLoader.AssetLibrary assetLibrary, int amount = 1)
        {
            using (var sample = new ProfilingUtils.Sample("QuestHelper.UpdateSharedObjectiveQuestsForPlayerRecordUpdate", ""))
            {
                // In the hub world, no progress is shared between players.
                if (WorldGenerationHelper.IsCurrentWorldHub(worldState.GetWorldGenerationDBRo()))
                {
                    return;
                }

                // Only records whose lifetime is quest-objective-only are shared. Their progress
                // is an increment added to each receiving quest, not a value read from the
                // receiving player's records.
                if (playerRecordVariable.Lifetime == PlayerRecordVariableLifetime.QuestObjectiveOnly)
                {
                    UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
                    using (GenericPools.GetList(out List<EntityHandle> players))
                    {
                        // Fills the pooled list with every player entity the helper finds for the
                        // run, including the triggering player, who is skipped below.
                        PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDbRo, players);
                        foreach (EntityHandle player in players)
                        {
                            // The triggering player was already handled by the caller. Processing
                            // them again here would apply the increment twice.
                            if (player == playerHandle)
                            {
                                continue;
                            }

                            using (GenericPools.GetList(out List<QuestData> questDatas))
                            {
                                // Each other player's quest list is built from their own unlocked
                                // sections and active quests, narrowed to quests this record can
                                // influence.
                                GetQuestDataForAllActiveQuests(player, questDB, worldEngine, worldState, assetLibrary, questDatas, playerRecordVariable, false);

                                foreach (QuestData questData in questDatas)
                                {
                                    // Only run-only and daily quests receive shared progress;
                                    // other quest types of the other players stay untouched.
                                    if (!questData.RunOnly && !questData.Daily)
                                    {
                                        continue;
                                    }

                                    // The triggering player stays the first argument, so for this
                                    // other player only sub-objectives marked shared advance, and
                                    // the failure check does not fire.
                                    UpdateQuestProgressForPlayerRecordUpdate(playerHandle, player,
                                                                             questData, playerRecordVariable, questDB,
                                                                             worldEngine, worldState, worldStateChanges, assetLibrary,
                                                                             amount);
                                }

                                // Each affected player gets their own re-evaluation flag, because
                                // their interactable indicators may change too.
                                questDB.SetShouldEvalQuestChanges(player);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the quest state and its tracking, flags re-evaluation and emits a failure change
        /// carrying the record guid that caused it. Completion records, rewards and in-run
        /// bookkeeping are not touched, so the quest is simply no longer active.
        /// </summary>
        private static void FailQuest(EntityHandle playerHandle, string incitingPlayerRecordGuid, QuestData questData, QuestDB questDB, WorldStateChanges worldStateChanges)
        {
            questDB.RemoveQuest(playerHandle, questData.Guid);
            questDB.RemoveTrackedQuest(playerHandle, questData.Guid);
            questDB.SetShouldEvalQuestChanges(playerHandle);

            worldStateChanges.Add(new WorldStateChangeQuestFailed(playerHandle, questData.Guid, incitingPlayerRecordGuid));
        }

        /// <summary>
        /// Fails each active quest whose RunOnly flag is set, with no inciting record. Active guids
        /// are gathered into a separate list before any removal, so FailQuest's removals do not
        /// affect the loop. Guids missing from the asset library are left active.
        /// </summary>
        public static void FailAllRunOnlyQuests(EntityHandle playerHandle, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            QuestDB questDB = worldState.GetQuestDB();
            using (GenericPools.GetList(out List<string> activeQuests))
            {
                questDB.GetActiveQuests(playerHandle, activeQuests);

                foreach (string activeQuestGuid in activeQuests)
                {
                    if (assetLibrary.TryGetData(activeQuestGuid, out QuestData activeQuest))
                    {
                        if (activeQuest.RunOnly)
                        {
                            FailQuest(playerHandle, string.Empty, activeQuest, questDB, worldStateChanges);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies one record update to one quest for playerHandle; triggeringPlayerHandle is the
        /// player whose record changed. The order is: failure check; progress and
        /// completion-blocker updates for each sub-objective of the current objective; a second
        /// objective lookup that marks the quest dirty and replays retroactive progress if the
        /// objective moved; then auto turn-in. Inactive non-passive quests skip all but the final
        /// auto-complete check, because CurrentQuestObjective returns null for them.
        /// </summary>
        public static void UpdateQuestProgressForPlayerRecordUpdate(EntityHandle triggeringPlayerHandle,
                                                                    EntityHandle playerHandle,
                                                                    QuestData questData,
                                                                    PlayerRecordVariableData playerRecordVariable,
                                                                    QuestDB questDB, WorldEngine worldEngine, WorldState worldState,
                                                                    WorldStateChanges worldStateChanges, SharedDataLoader.AssetLibrary assetLibrary,
                                                                    int amount = 1,
                                                                    bool retroactive = false)
        {
            // Checked again here because this overload is also reached from
            // UpdateQuestProgressRetroactive and the shared-objective path without passing through
            // the outer guards.
            if (worldEngine.IsDoingCombatPreview)
            {
                return;
            }
            if (worldEngine.AreQuestUpdatesBlocked(playerHandle))
            {
                return;
            }

            // For an inactive non-passive quest this is null, and the whole progress block below
            // is skipped.
            var currentObjective = CurrentQuestObjective(playerHandle, questData, worldState);
            // Each branch below fetches a fresh state, because StartQuest, commands or turn-ins
            // inside the loop can create or remove it.
            QuestState questState = null;
            if (currentObjective != null)
            {
                // Failure applies only to the player whose record changed, only on a live update
                // rather than a retroactive replay, and only while the quest is actually active. A
                // passive quest that reports its first objective while inactive therefore cannot
                // fail here.
                if (!retroactive && playerHandle == triggeringPlayerHandle && questData.FailurePlayerRecords.Contains(playerRecordVariable) && questDB.IsQuestActive(playerHandle, questData.Guid))
                {
                    FailQuest(playerHandle, playerRecordVariable.Guid, questData, questDB, worldStateChanges);
                    return;
                }
                // Sub-objectives are processed in authored order. A break further down stops the
                // rest of this loop for this update.
                foreach (var subObjectiveData in currentObjective.SubObjectives)
                {
                    // Updates coming from another player only reach sub-objectives flagged as
                    // shared.
                    if (!subObjectiveData.SharedSubObjective && triggeringPlayerHandle != playerHandle)
                    {
                        continue;
                    }

                    // Both progress and blocker handling require the sub-objective's requirements
                    // (class, stage, items, abilities, status effects, difficulty and record
                    // conditions) to hold right now. If they do not, the update is dropped without
                    // storing anything.
                    if (playerRecordVariable.Guid != "ayq7tKCu" &&
                        AreAllRequirementsToAdvanceSubObjectiveMet(playerHandle, subObjectiveData, worldEngine, worldState, assetLibrary))
                    {
                        //If the SubObjective has a PlayerRecord, go check it
                        if (subObjectiveData.PlayerRecord == playerRecordVariable)
                        {
                            // A true completion blocker freezes progress: the update is dropped
                            // rather than saved for later.
                            if (IsSubObjectiveCompletionAllowed(playerHandle, questData.Guid, subObjectiveData, worldState))
                            {
                                questState = questDB.FindQuestState(playerHandle, questData.Guid);
                                // Passive quests may not have a state yet, so a missing state
                                // counts as 0 progress.
                                int previousQuestProgress = questState != null ? questState.FindAbsoluteProgressForSubObjective(subObjectiveData.Id) : 0;
                                int finalQuestObjectiveProgress = previousQuestProgress;

                                // Lifetime decides how amount is used: it is added for
                                // quest-objective-only records and ignored for all others.
                                // Example: stored 2 with amount 1 gives 3, which
                                // UpdateQuestProgressCommand later clamps to the requirement.
                                if (playerRecordVariable.Lifetime == PlayerRecordVariableLifetime.QuestObjectiveOnly)
                                {
                                    //If this is one of those weird quests that track progress in the quest itself, we need to increment the status, not calculate it once
                                    finalQuestObjectiveProgress += amount;
                                }
                                else
                                {
                                    //otherwise just check the value, which is how typical quests work.
                                    PlayerRecordFlexVariable newVariableValue = PlayerRecordQuerySystem.GetPlayerRecordVariableValue(playerHandle, playerRecordVariable, worldEngine, worldState, assetLibrary);
                                    // Record values replace stored progress: a true bool becomes 1
                                    // and false 0, while a byte or int becomes its value. Example:
                                    // an int record at 4 on a sub-objective stored at 3 gives
                                    // progress 4.
                                    switch (newVariableValue.ActualDataType)
                                    {
                                        case PlayerRecordVariableDataType.Bool:
                                            finalQuestObjectiveProgress = newVariableValue.GetBool() ? 1 : 0;
                                            break;
                                        case PlayerRecordVariableDataType.Byte:
                                            finalQuestObjectiveProgress = newVariableValue.GetByte();
                                            break;
                                        case PlayerRecordVariableDataType.Integer:
                                            finalQuestObjectiveProgress = newVariableValue.GetInt();
                                            break;
                                        default:
                                            // finalQuestObjectiveProgress keeps the previous value
                                            // on this path, so the change test below finds nothing
                                            // to send.
                                            Log.Error(LogGroups.Gameplay, $"Trying to update quest {questData.Guid} using a record variable with an unknown type. {playerRecordVariable.name}");
                                            break;
                                    }
                                }

                                //Did anything related to this sub-objective change? If so, send the update to the UI &
                                //perform any automatic "update another progress data on this quest" logic
                                if (previousQuestProgress != finalQuestObjectiveProgress)
                                {
                                    // Only reached when the value differs from what is stored.
                                    // Repeated reads of an unchanged record therefore send no
                                    // updates.
                                    using (var progressChangeSample = new ProfilingUtils.Sample("QuestHelper.UpdateQuestProgressForPlayerRecordUpdate - Progress Change Detected", ""))
                                    {
                                        // Captured once; the quest's passive flag is static data,
                                        // so it is unaffected by the starts below.
                                        bool questIsPassive = questData.Passive;

                                        // CheckForPreviousProgress/Auto Start Passive Quests
                                        if (questIsPassive && !questDB.IsQuestActive(playerHandle, questData.Guid))
                                        {
                                            // An inactive passive quest is auto-started if it can
                                            // be accepted. StartQuest runs retroactive progress
                                            // itself, which can re-enter this method for the same
                                            // quest.
                                            if (CanAcceptQuest(playerHandle, questData, worldEngine, worldState, assetLibrary))
                                            {
                                                StartQuest(playerHandle, questData.Guid, true, worldEngine, worldState, assetLibrary, worldStateChanges);
                                            }
                                            else
                                            {
                                                // break leaves the whole sub-objective loop, not
                                                // just this block. Later sub-objectives of this
                                                // quest, and this sub-objective's blockers, are not
                                                // processed in this call.
                                                break;
                                            }
                                        }

                                        if (questIsPassive && questData.AutoComplete && !questDB.IsQuestActive(playerHandle, questData.Guid))
                                        {
                                            // A passive AutoComplete quest may have been turned in
                                            // during StartQuest's own progress pass. In that case
                                            // the quest is inactive again and this update has
                                            // already been applied, so the loop stops.
                                            break;
                                        }
                                        // An inactive quest reaching here is logged, but the
                                        // command still runs; it then logs its own error because
                                        // there is no state.
                                        if (!questDB.IsQuestActive(playerHandle, questData.Guid))
                                        {
                                            Log.Error(LogGroups.Gameplay, $"Trying to update inactive quest {questData.Guid} in response to player record {playerRecordVariable.Guid}");
                                        }

                                        // Stores the absolute value (clamped inside the command),
                                        // emits the UI change, and may turn the quest in.
                                        UpdateQuestProgressCommand(playerHandle, questData.Guid, currentObjective, subObjectiveData, finalQuestObjectiveProgress, worldEngine, worldState, assetLibrary, worldStateChanges);
                                        Log.Info(LogGroups.Gameplay, $"Updating quest progress: EntityHandle:{playerHandle}-QuestGuid:{questData.Guid}-SubObjective:{subObjectiveData.Id}-Progress:{finalQuestObjectiveProgress}");
                                    }
                                }
                            }
                        }

                        // Evaluate completion blockers, using the same trigger flow as other QuestData updates, but for a simpler product
                        foreach (QuestSubObjectiveCompletionBlocker completionBlocker in subObjectiveData.BlockCompletionConditions)
                        {
                            //If the SubObjective has a blocker for a specific PlayerRecord, go check its progress if our update is in response to that variable
                            if (completionBlocker.BlockerCondition.PlayerRecordVariable == playerRecordVariable)
                            {
                                // Blockers accumulate plain increments and are meant for
                                // quest-objective-only records. A record of another lifetime only
                                // trips the assert, and the increment is still applied.
                                Log.Assert(LogGroups.Gameplay, playerRecordVariable.Lifetime == PlayerRecordVariableLifetime.QuestObjectiveOnly,
                                    $"Trying to update completion blocker {completionBlocker.Id} for quest {questData.Guid} in subobjective {subObjectiveData.Id} with a PlayerRecord of non-Quest type");

                                // CheckForPreviousProgress/Auto Start Passive Quests
                                if (questData.Passive && !questDB.IsQuestActive(playerHandle, questData.Guid) && CanAcceptQuest(playerHandle, questData, worldEngine, worldState, assetLibrary))
                                {
                                    // startedViaCompletionBlocker keeps StartQuest from
                                    // force-tracking or run-tracking a quest that started only
                                    // because a blocker moved.
                                    StartQuest(playerHandle, questData.Guid, true, worldEngine, worldState, assetLibrary, worldStateChanges, startedViaCompletionBlocker: true);
                                }

                                //If we use one of the ignore autostart cheats, we won't be active here. So bail out if that's the case.
                                if (!questDB.IsQuestActive(playerHandle, questData.Guid))
                                {
                                    // This break leaves only the blocker loop; the next
                                    // sub-objective is still processed.
                                    break;
                                }

                                questState = questDB.FindQuestState(playerHandle, questData.Guid);
                                // A missing state counts as zero blocker progress.
                                int previousQuestProgress = questState != null ? questState.FindAbsoluteProgressForCompletionBlocker(subObjectiveData.Id, completionBlocker.Id) : 0;
                                // Blocker progress always accumulates, with no clamp: stored 1
                                // plus amount 2 becomes 3.
                                int finalQuestObjectiveProgress = previousQuestProgress + amount;

                                // Stored as an absolute total and reported to clients with delta
                                // 0.
                                UpdateQuestCompletionBlockerProgressCommand(playerHandle, questData.Guid, currentObjective, subObjectiveData, completionBlocker, finalQuestObjectiveProgress, worldEngine, worldState, assetLibrary, worldStateChanges);
                                Log.Info(LogGroups.Gameplay, $"Updating quest progress: EntityHandle:{playerHandle}-QuestGuid:{questData.Guid}-SubObjective:{subObjectiveData.Id}-CompletionBlocker{completionBlocker.Id}-Progress:{finalQuestObjectiveProgress}");
                            }
                        }
                    }
                }

                //If we're in the middle of a quest's internal dialog, we may have finished the current quest objective but not yet turned it in
                //Check for changes to the current quest objective and see if they recursed all the way past our questData
                questState = questDB.FindQuestState(playerHandle, questData.Guid);
                // Progress just written may have completed the objective. Comparing the objectives
                // from before and after detects that the quest moved on; a null value here means
                // it is finished.
                QuestObjectiveData secondCurrentObjective = CurrentQuestObjective(playerHandle, questData, worldState);
                bool currentQuestObjectiveChanged = currentObjective != secondCurrentObjective;
                // Requires a state, so a quest turned in and removed during this call is not
                // marked dirty.
                if (questState != null && currentQuestObjectiveChanged)
                {
                    // Marks the quest dirty in QuestDB and emits the matching change for the
                    // client.
                    ChangeQuestDirty(playerHandle, questData.Guid, true, worldState, worldStateChanges);
                    // The retroactive replay lets the new objective absorb record values the
                    // player already has. It can re-enter this method for that objective and
                    // advance several objectives in one update.
                    UpdateQuestProgressRetroactive(playerHandle, questData, questDB, worldEngine, worldState, worldStateChanges, assetLibrary);
                }
            }

            // Runs whether or not the objective changed or the quest was active. CanTurnInQuest's
            // state check keeps an unaccepted quest from being turned in here.
            if (questData.AutoComplete && CanTurnInQuest(playerHandle, questData, worldState))
            {
                //Some quest methods may expect TurnIn to also be called on the client (e.i. Quest CheatSheets, which directly change the player record that then calls this function but don't have a trigger to kick the turnin WSC)
                //Restructuring how Client WSC's interact with timing & `pauseForMe` would help a bit here, but for now I'm adding some safeguards.
                TurnInQuest(playerHandle, questData.Guid, true, true, true, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Checks every per-sub-objective requirement, either for the acting player alone or, when
        /// the sub-objective demands it outside the hub, for every player unit on the friendly
        /// team. Each checked player must pass all checks, and the first failure returns false. If
        /// no friendly player units are found, the list is empty and the method returns true.
        /// </summary>
        static bool AreAllRequirementsToAdvanceSubObjectiveMet(EntityHandle playerHandle, QuestSubObjectiveData subObjective, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            using (GenericPools.GetList(out List<EntityHandle> checkedParty))
            {
                // In the hub world only the acting player is checked, even for party-wide
                // sub-objectives.
                if (subObjective.RequirementsMustBeMetByAllPartyMembers && !WorldGenerationHelper.IsCurrentWorldHub(worldStateRo.GetWorldGenerationDBRo()))
                {
                    //Build a list of player units in the run
                    foreach (EntityHandle playerUnitEnt in worldStateRo.GetUnitCombatDBRo().GetUnitsOnTeam(Team.Friendly))
                    {
                        if (UnitCombatDBHelper.GetUnitIsPlayer(worldStateRo.GetUnitCombatDBRo(), playerUnitEnt))
                        {
                            // Only friendly units the combat DB marks as players are added; pets
                            // or other friendly units are ignored.
                            checkedParty.Add(playerUnitEnt);
                        }
                    }
                }
                else
                {
                    //Default to just the unit that's going through the quest objective
                    checkedParty.Add(playerHandle);
                }

                //Check to see if every requirement in the quest is met.
                //First check the narrower SubObjective level requirements, which can check other members of the party
                foreach (EntityHandle playerEntHandle in checkedParty)
                {
                    //Check all applicable reqs, return false if any aren't met
                    if (!(AreClassRequirementsForSubObjectiveMet(playerEntHandle, subObjective, worldStateRo.GetCharacterClassDBRo(), assetLibrary) &&
                         IsStageRequirementForSubObjectiveMet(playerEntHandle, subObjective, worldStateRo.GetWorldGenerationDBRo(), worldStateRo.GetUnitCombatDBRo()) &&
                         IsItemRequirementForSubObjectiveMet(subObjective, playerEntHandle, worldStateRo.GetInventoryDBRo(), worldStateRo.GetEquipmentDBRo(), worldStateRo, assetLibrary) &&
                         IsAbilityRequirementForSubObjectiveMet(subObjective, playerEntHandle, worldStateRo.GetAbilityDBRo(), assetLibrary) &&
                         IsStatusEffectRequirementForSubObjective(subObjective, playerEntHandle, worldStateRo.GetStatusEffectDBRo()) &&
                         IsDifficultyTierRerquirementForSubObjectiveMet(subObjective, playerEntHandle, worldStateRo.GetUnitCombatDBRo(), worldStateRo.GetWorldGenerationDBRo()) &&
                         AreRequiredPlayerRecordConditionsForSubObjectiveMet(subObjective, playerEntHandle, worldEngineRo, worldStateRo, assetLibrary)
                         ))
                    {
                        // The && chain short-circuits per player, so a failing class check skips
                        // the stage, item, ability, status, difficulty and record queries for that
                        // player.
                        return false;
                    }
                }

                //More coarse requirement checks could also be implemented at the QuestData Level (e.i. Unlock Reqs)
                //At present, those must be handled by the Quest Registry, as the Quests/Sets/Sections aren't aware of the specific player making these queries.

                return true;
            }
        }

        /// <summary>
        /// Only applies when a specific class is required. The player's class data must load. It
        /// must match the required class type unless that type is NONE, and must be in
        /// SpecificCharacterClasses when that list is non-empty. Example: type NONE with an empty
        /// list passes any class that loads; a set type with a non-empty list must satisfy both.
        /// </summary>
        public static bool AreClassRequirementsForSubObjectiveMet(EntityHandle playerHandle, QuestSubObjectiveData subObjectiveData, CharacterClassDB.IReadonly characterClassDbRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            if (subObjectiveData.CharacterClassData.RequiresSpecificClass)
            {
                // The lookup's success flag is ignored. A missing id then fails the asset lookup
                // below, which returns false.
                characterClassDbRo.TryGetCharacterClassDataId(playerHandle, out string currentCharacterClassDataId, false);
                if(!assetLibrary.TryGetData(currentCharacterClassDataId, out CharacterClassData currentCharacterClassData))
                {
                    return false;
                }

                CharacterClassType requiredClassType = subObjectiveData.CharacterClassData.CharacterClassType;
                List<CharacterClassData> specificCharacterClasses = subObjectiveData.CharacterClassData.SpecificCharacterClasses;

                //check for our player to ask for any class, or their class is a match for whatever the quest requires them to use.
                if (requiredClassType != CharacterClassType.NONE &&
                       requiredClassType != currentCharacterClassData.ClassType)
                {
                    // Example: a required type differing from the player's class type fails here,
                    // before the specific class list is consulted.
                    return false;
                }

                //check for our player to ask for any class, or their specific class is a match for whatever the quest requires them to use.
                if (specificCharacterClasses.Count > 0 && !specificCharacterClasses.Contains(currentCharacterClassData))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Three independent gates. A required stage guid must equal the current stage. A positive
        /// RequiredTier must equal the current tier. MustBeInCombat needs the unit to be in the
        /// combat DB with a valid combat-zone handle. Sub-objectives with none of these set pass.
        /// </summary>
        public static bool IsStageRequirementForSubObjectiveMet(EntityHandle playerHandle, QuestSubObjectiveData subObjectiveData, WorldGenerationDB.IReadonly worldGenerationDbRo, UnitCombatDB.IReadonly unitCombatDbRo)
        {
            if (!string.IsNullOrEmpty(subObjectiveData.RequiredStage))
            {
                string currentStage = worldGenerationDbRo.GetStageGuid();
                // When a stage is required, an empty current stage fails.
                if (string.IsNullOrEmpty(currentStage) || !currentStage.Equals(subObjectiveData.RequiredStage))
                {
                    return false;
                }
            }

            var currentTier = worldGenerationDbRo.GetCurrentTier();
            // RequiredTier 0 or less accepts any tier. Example: RequiredTier 2 passes on tier 2
            // only and fails on tiers 1 and 3.
            if (subObjectiveData.RequiredTier > 0 && currentTier != subObjectiveData.RequiredTier)
            {
                return false;
            }

            // GetHasEntity is checked first, so units missing from the combat DB count as not in
            // combat without the zone lookup being made.
            bool isInCombat = unitCombatDbRo.GetHasEntity(playerHandle) && unitCombatDbRo.GetCombatZoneEntityHandle(playerHandle).IsValid;
            if (subObjectiveData.MustBeInCombat && !isInCombat)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each listed guid must be found as an equipped accessory or as stacks found by the
        /// inventory helper. An empty guid fails the whole requirement. A non-empty guid that the
        /// asset library cannot resolve is skipped and does not block. A null or empty list passes.
        /// </summary>
        public static bool IsItemRequirementForSubObjectiveMet(QuestSubObjectiveData subObjectiveData, EntityHandle ownerEntityHandle, InventoryDB.IReadonly inventoryDbRo, EquipmentDB.IReadonly equipmentDbRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            if (subObjectiveData.RequiredItems == null || subObjectiveData.RequiredItems.Count == 0)
            {
                return true;
            }

            foreach (string requiredItemGuid in subObjectiveData.RequiredItems)
            {
                if (string.IsNullOrEmpty(requiredItemGuid))
                {
                    return false;
                }

                // The asset lookup gates the check, so only guids with loadable item data are
                // tested against the inventory.
                if (assetLibrary.TryGetData(requiredItemGuid, out IItemable requiredItemData))
                {
                    // Either an equipped accessory with this guid or stacks found by the inventory
                    // helper is enough; both must be missing for the check to fail.
                    if (!InventoryDBHelper.HasAccessoryEquipped(ownerEntityHandle, requiredItemGuid, inventoryDbRo, equipmentDbRo)
                        && !InventoryDBHelper.HasItemStacksAtAnyLocation(ownerEntityHandle, requiredItemData, 1, worldStateRo, assetLibrary))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Each listed ability guid must resolve to data the ability helper finds in use for this
        /// unit. An empty guid fails the requirement, while a guid with no asset data is skipped. A
        /// null or empty list passes.
        /// </summary>
        public static bool IsAbilityRequirementForSubObjectiveMet(QuestSubObjectiveData subObjectiveData, EntityHandle ownerEntityHandle, AbilityDB.IReadonly abilityDbRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            if (subObjectiveData.RequiredAbilities == null || subObjectiveData.RequiredAbilities.Count == 0)
            {
                return true;
            }

            foreach (string requiredAbilityGuid in subObjectiveData.RequiredAbilities)
            {
                if (string.IsNullOrEmpty(requiredAbilityGuid))
                {
                    return false;
                }

                if (assetLibrary.TryGetData(requiredAbilityGuid, out AbilityData requiredAbilityData))
                {
                    if (!AbilityDBHelper.TryGetAbilityInUseHandleFromAbilityOrAscensions(ownerEntityHandle, requiredAbilityData, abilityDbRo, out var _))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Each listed status effect needs at least one stack on the unit. An empty guid fails. No
        /// asset lookup is made, so each guid goes straight to the status DB, and a guid it does
        /// not know has zero stacks and fails.
        /// </summary>
        public static bool IsStatusEffectRequirementForSubObjective(QuestSubObjectiveData subObjectiveData, EntityHandle ownerEntityHandle, StatusEffectDB.IReadonly statusEffectDbRo)
        {
            if (subObjectiveData.RequiredStatusEffects == null || subObjectiveData.RequiredStatusEffects.Count == 0)
            {
                return true;
            }

            foreach (string requiredStatusEffectGuid in subObjectiveData.RequiredStatusEffects)
            {
                if (string.IsNullOrEmpty(requiredStatusEffectGuid))
                {
                    return false;
                }

                if (statusEffectDbRo.GetNumStacks(ownerEntityHandle, requiredStatusEffectGuid) <= 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Ranked-only sub-objectives fail outside ranked runs. When a difficulty tier is set, the
        /// run's difficulty level must be at least that tier's StartingThreshold. Example:
        /// threshold 5 passes at levels 5 and 7 and fails at 4. With no tier set, only the ranked
        /// check applies.
        /// </summary>
        public static bool IsDifficultyTierRerquirementForSubObjectiveMet(QuestSubObjectiveData subObjectiveData, EntityHandle playerEntityHandle, UnitCombatDB.IReadonly unitCombatDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo)
        {
            if (subObjectiveData.RequiredRankModeOnly && !worldGenerationDbRo.GetIsRankedRun())
            {
                return false;
            }
            if (subObjectiveData.RequiredDifficultyTierData == null)
            {
                return true;
            }
            int neededDifficulty = subObjectiveData.RequiredDifficultyTierData.StartingThreshold;
            return worldGenerationDbRo.GetRunDifficultyLevel() >= neededDifficulty;
        }

        /// <summary>
        /// Every record condition must hold for this unit. A null or empty list passes.
        /// </summary>
        public static bool AreRequiredPlayerRecordConditionsForSubObjectiveMet(QuestSubObjectiveData subObjectiveData, EntityHandle ownerEntityHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            if (subObjectiveData.RequiredPlayerRecordConditions == null || subObjectiveData.RequiredPlayerRecordConditions.Count == 0)
            {
                return true;
            }

            foreach (PlayerRecordCondition requiredCondition in subObjectiveData.RequiredPlayerRecordConditions)
            {
                if (!PlayerRecordQuerySystem.MakeConditionQuery(ownerEntityHandle, requiredCondition, worldEngineRo, worldStateRo, assetLibrary))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Inverts the blocker query: completion is allowed only when no completion blocker for
        /// this sub-objective is currently true.
        /// </summary>
        public static bool IsSubObjectiveCompletionAllowed(EntityHandle playerHandle, string questDataGuid, QuestSubObjectiveData subObjectiveData, WorldState.IReadonly worldStateRo)
        {
            return !PlayerRecordQuerySystem.AreAnyQuestCompletionBlockersTrue(playerHandle, questDataGuid, subObjectiveData, worldStateRo);
        }
        #endregion

        #region QuestCollectionQueries
        /// <summary>
        /// Collects sections whose own unlock conditions and whose owning set's unlock conditions
        /// all pass, across every active quest set container. A locked set skips all its sections
        /// without checking them. Adds into the caller's set without clearing it.
        /// </summary>
        static void GetAllUnlockedQuestSetSections(EntityHandle playerHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary, HashSet<QuestSetSection> results)
        {
            foreach (QuestSetContainerData questSetContainerData in assetLibrary.GetOrLoadGlobalGameData().GetActiveQuestSetContainers())
            {
                foreach (QuestSetData questSetData in questSetContainerData.QuestSetDatas)
                {
                    if (!AreAllQuestRecordConditionsMet(playerHandle, questSetData.UnlockConditions, worldEngineRo, worldStateRo, assetLibrary))
                    {
                        continue;
                    }
                    foreach (QuestSetSection questSetSection in questSetData.Sections)
                    {
                        if (!AreAllQuestRecordConditionsMet(playerHandle, questSetSection.UnlockConditions, worldEngineRo, worldStateRo, assetLibrary))
                        {
                            continue;
                        }

                        results.Add(questSetSection);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves all the active quests that aren't run-specific
        /// </summary>
        static void GetActiveSeasonAndTaskQuests(EntityHandle playerHandle, PlayerRecordVariableData onlyThoseInfluencedByPlayerRecord, bool onlyThoseThatCanBeRetroactivelyUpdated, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary, List<QuestData> results)
        {
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            QuestRegistry questRegistry = assetLibrary.GetQuestRegistry();
            // Clears results first, so anything the caller had in the list is lost.
            // GetQuestDataForAllActiveQuests relies on this start and appends QuestDB's active
            // quests afterwards.
            results.Clear();

            //Get the full list of active quest sections now
            using (GenericPools.GetHashSet(out HashSet<QuestSetSection> activeQuestSetSections))
            {
                // Computed once, so every season and task quest below is tested against the same
                // unlocked-section snapshot instead of re-querying section conditions per quest.
                GetAllUnlockedQuestSetSections(playerHandle, worldEngineRo, worldStateRo, assetLibrary, activeQuestSetSections);

                //Add any progress-dependent quests along the way
                PlayerRecordCondition logbookUnlockCondition = globalGameData.GetLogbookUnlockCondition();
                // Season achievement quests are considered only when the logbook condition passes,
                // or when none is configured. Each is then filtered by record influence, by
                // retroactive eligibility, and by IsSeasonOrTaskQuestActive.
                if (logbookUnlockCondition == null || PlayerRecordQuerySystem.MakeConditionQuery(playerHandle, logbookUnlockCondition, worldEngineRo, worldStateRo, assetLibrary))
                {
                    foreach (QuestData seasonAchievementQuestData in questRegistry.GetSeasonAchievementQuests())
                    {
                        // A null record disables this filter. Otherwise quests the record cannot
                        // influence are dropped before any unlock query is made for them.
                        if (onlyThoseInfluencedByPlayerRecord != null && !questRegistry.CanPlayerRecordInfluenceQuest(onlyThoseInfluencedByPlayerRecord, seasonAchievementQuestData))
                        {
                            continue;
                        }

                        // Only applied on retroactive passes such as UpdateQuestProgress; live
                        // record updates pass false and keep these quests.
                        if (onlyThoseThatCanBeRetroactivelyUpdated && !questRegistry.CanQuestBeUpdatedRetroactively(seasonAchievementQuestData))
                        {
                            continue;
                        }

                        // A quest is listed only while its section is unlocked, it is unfinished
                        // or repeatable, and its own unlock conditions hold.
                        if (IsSeasonOrTaskQuestActive(playerHandle, seasonAchievementQuestData, activeQuestSetSections, worldEngineRo, worldStateRo, assetLibrary))
                        {
                            results.Add(seasonAchievementQuestData);
                        }
                    }
                }

                //Check if the task quest unlock is good
                PlayerRecordVariableData taskQuestUnlockData = globalGameData.GetTaskQuestUnlockRecord();
                // Task quests are gated by a single bool record instead of a condition, and also
                // pass when none is configured. The same three filters as for season quests
                // follow.
                if (taskQuestUnlockData == null || PlayerRecordQuerySystem.MakeSimpleBoolVariableQuery(playerHandle, taskQuestUnlockData, worldEngineRo, worldStateRo, assetLibrary))
                {
                    foreach (QuestData taskQuestData in questRegistry.GetTaskQuests())
                    {
                        if (onlyThoseInfluencedByPlayerRecord != null && !questRegistry.CanPlayerRecordInfluenceQuest(onlyThoseInfluencedByPlayerRecord, taskQuestData))
                        {
                            continue;
                        }

                        if (onlyThoseThatCanBeRetroactivelyUpdated && !questRegistry.CanQuestBeUpdatedRetroactively(taskQuestData))
                        {
                            continue;
                        }

                        if (IsSeasonOrTaskQuestActive(playerHandle, taskQuestData, activeQuestSetSections, worldEngineRo, worldStateRo, assetLibrary))
                        {
                            results.Add(taskQuestData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears results, then keeps the player's active quests whose QuestType is RunOnly. Guids
        /// the asset library does not know are dropped. Season and task quests are not included,
        /// since only QuestDB's active list is read.
        /// </summary>
        public static void GetActiveRunQuests(EntityHandle playerHandle, WorldState.IReadonly worldStateRo, List<QuestData> results, SharedDataLoader.AssetLibrary assetLibrary)
        {
            results.Clear();

            using (GenericPools.GetList(out List<string> activeQuests))
            {
                worldStateRo.GetQuestDBRo().GetActiveQuests(playerHandle, activeQuests);

                foreach (string activeQuestGuid in activeQuests)
                {
                    if (assetLibrary.TryGetData(activeQuestGuid, out QuestData activeQuestData))
                    {
                        if (activeQuestData.QuestType == QuestType.RunOnly)
                        {
                            results.Add(activeQuestData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same filter as GetActiveRunQuests, but returns the guid strings instead of the quest
        /// data.
        /// </summary>
        public static void GetActiveRunQuestGuids(EntityHandle playerHandle, WorldState.IReadonly worldStateRo, List<string> results, SharedDataLoader.AssetLibrary assetLibrary)
        {
            results.Clear();

            using (GenericPools.GetList(out List<string> activeQuests))
            {
                worldStateRo.GetQuestDBRo().GetActiveQuests(playerHandle, activeQuests);

                foreach (string activeQuestGuid in activeQuests)
                {
                    if (assetLibrary.TryGetData(activeQuestGuid, out QuestData activeQuestData))
                    {
                        if (activeQuestData.QuestType == QuestType.RunOnly)
                        {
                            results.Add(activeQuestGuid);
                        }
                    }
                }
            }
        }
        #endregion

        #region QuestUpkeep
        /// <summary>
        /// Season and task quests count as active without being stored in QuestDB. They do so while
        /// their section is in the caller's unlocked set, while they are unfinished or repeatable,
        /// and while their own unlock conditions pass with no prohibition met. A quest outside any
        /// registered section returns false.
        /// </summary>
        public static bool IsSeasonOrTaskQuestActive(EntityHandle entHandle, QuestData questData, HashSet<QuestSetSection> unlockedQuestSetSections, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldState, SharedDataLoader.AssetLibrary assetLibrary)
        {
            using (var sample = new ProfilingUtils.Sample("QuestHelper.IsSeasonOrTaskQuestActive", ""))
            {
                //Check to see who owns this quest, which states we should check over
                if (!assetLibrary.GetQuestRegistry().TryGetQuestSetSectionForQuest(questData, out QuestSetSection owningSection))
                {
                    return false;
                }

                // The caller's set is built once per batch by GetAllUnlockedQuestSetSections, so
                // many quests can be checked without re-querying section conditions.
                if (!unlockedQuestSetSections.Contains(owningSection))
                {
                    return false;
                }

                //If the quest is not repeatable and finished, it is considered over for now
                if (!questData.Repeatable && QuestFinished(entHandle, questData, worldEngineRo, worldState, assetLibrary))
                {
                    return false;
                }

                //Check and make sure this particular quest is actually unlocked (we could be after incremental quests after all)
                if (!IsQuestUnlocked(entHandle, questData, worldEngineRo, worldState, assetLibrary))
                {
                    return false;
                }

                return true;
            }
        }
        #endregion

        #region Unlock/Conditions
        /// <summary>
        /// Flattens every record condition of every unlock condition into one AND, so a single
        /// failing condition fails the list. An empty outer list, or conditions with no records,
        /// pass. Example: unlock conditions holding records [A, B] and [C] require A, B and C all
        /// to be true.
        /// </summary>
        public static bool AreAllQuestRecordConditionsMet(EntityHandle entHandle, IReadOnlyList<QuestUnlockCondition> conditionsToCheck, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldState, SharedDataLoader.AssetLibrary assetLibrary)
        {
            using (var sample = new ProfilingUtils.Sample("QuestHelper.AreAllQuestRecordConditionsMet", ""))
            {
                for (int i = 0; i < conditionsToCheck.Count; i++)
                {
                    QuestUnlockCondition questUnlockCondition = conditionsToCheck[i];
                    for (int j = 0; j < questUnlockCondition.RequiredPlayerRecordConditions.Count; j++)
                    {
                        PlayerRecordCondition playerRecordCondition = questUnlockCondition.RequiredPlayerRecordConditions[j];
                        if (!PlayerRecordQuerySystem.MakeConditionQuery(entHandle, playerRecordCondition, worldEngineRo, worldState, assetLibrary))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }
        /// <summary>
        /// The OR counterpart over the same flattened conditions: any single true record condition
        /// returns true. An empty list returns false, so IsQuestUnlocked's prohibition test does
        /// not block when no prohibitions are set.
        /// </summary>
        public static bool AreAnyQuestRecordConditionsMet(EntityHandle entHandle, IReadOnlyList<QuestUnlockCondition> conditionsToCheck, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldState, SharedDataLoader.AssetLibrary assetLibrary)
        {
            for (int i = 0; i < conditionsToCheck.Count; i++)
            {
                QuestUnlockCondition questUnlockCondition = conditionsToCheck[i];
                for (int j = 0; j < questUnlockCondition.RequiredPlayerRecordConditions.Count; j++)
                {
                    PlayerRecordCondition playerRecordCondition = questUnlockCondition.RequiredPlayerRecordConditions[j];
                    if (PlayerRecordQuerySystem.MakeConditionQuery(entHandle, playerRecordCondition, worldEngineRo, worldState, assetLibrary))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Guid overload; a guid with no quest data is treated as locked.
        /// </summary>
        public static bool IsQuestUnlocked(EntityHandle entHandle, string questGUID, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            return assetLibrary.TryGetData(questGUID, out QuestData questData) ? IsQuestUnlocked(entHandle, questData, worldEngineRo, worldStateRo, assetLibrary) : false;
        }
        /// <summary>
        /// Unlocked means every unlock condition holds and no prohibition condition holds. Example:
        /// all unlocks met but one prohibition record true gives false.
        /// </summary>
        public static bool IsQuestUnlocked(EntityHandle entHandle, QuestData questData, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldState, SharedDataLoader.AssetLibrary assetLibrary)
        {
            return AreAllQuestRecordConditionsMet(entHandle, questData.UnlockConditions, worldEngineRo, worldState, assetLibrary) &&
                !AreAnyQuestRecordConditionsMet(entHandle, questData.ProhibitionConditions, worldEngineRo, worldState, assetLibrary);
        }
        #endregion

        #region QuestDataQueries
        /// <summary>
        /// Appends, for each sub-objective of the current objective, that sub-objective's record
        /// once per missing unit of progress. Example: required 3 with progress 1 appends the
        /// record twice; progress above the requirement is floored to zero additions. results is
        /// not cleared, and an unknown quest id or a quest with no current objective adds nothing.
        /// </summary>
        public static void GetPlayerRecordUpdatesNecessaryToAdvanceQuest(EntityHandle entityHandle, string activeQuestId, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary, List<PlayerRecordVariableData> results)
        {
            QuestDB.IReadonly questDbRo = worldStateRo.GetQuestDBRo();
            int maxPlayerCount = worldStateRo.GetWorldGenerationDBRo().GetMaxPlayerCount();

            if (assetLibrary.TryGetData(activeQuestId, out QuestData activeQuestData))
            {
                QuestObjectiveData currentObjective = CurrentQuestObjective(entityHandle, activeQuestData, worldStateRo);
                if (currentObjective != null)
                {
                    foreach (var subObjective in currentObjective.SubObjectives)
                    {
                        int subObjectiveProgress = questDbRo.FindQuestSubObjectiveProgress(entityHandle, activeQuestId, subObjective.Id);
                        int subObjectiveProgressNeeded = subObjective.GetRequiredProgressForPlayerCount(maxPlayerCount) - subObjectiveProgress;
                        if (subObjectiveProgressNeeded < 0)
                        {
                            subObjectiveProgressNeeded = 0;
                        }

                        for (int i = 0; i < subObjectiveProgressNeeded; i++)
                        {
                            results.Add(subObjective.PlayerRecord);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search over every loaded quest. It matches an exact guid, or the NameKey or asset
        /// name compared after lowercasing both sides. The first match in library order wins, and
        /// null is returned when nothing matches.
        /// </summary>
        public static QuestData FindQuestWithGuidOrName(EntityHandle entityHandle, string questId, QuestDB.IReadonly questDbRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            var quests = assetLibrary.GetDataList<QuestData>();
            foreach (QuestData checkQuest in quests)
            {
                if (questId == checkQuest.Guid ||
                    questId.ToLower() == checkQuest.NameKey.ToLower() ||
                    questId.ToLower() == checkQuest.name.ToLower())
                {
                    return checkQuest;
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves a list of every active quest, including season/task quests. (It's often useful to just consider all quests as active this way, so we don't have to ask both parties).
        /// If you have a PlayerRecordVariableData and just want to know which quests are influenced by it (to narrow our backend evaluation), set onlyThoseInfluencedByPlayerRecord
        /// </summary>
        public static void GetQuestDataForAllActiveQuests(EntityHandle entityHandle, QuestDB.IReadonly questDbRo, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary, List<QuestData> results, PlayerRecordVariableData onlyThoseInfluencedByPlayerRecord, bool onlyThoseThatCanBeUpdatedRetroactively)
        {
            //Build season/task quest list from state variables instead of caching it in the DB because if a season/task quest is excluded from that db cache, the client will never see it
            GetActiveSeasonAndTaskQuests(entityHandle, onlyThoseInfluencedByPlayerRecord, onlyThoseThatCanBeUpdatedRetroactively, worldEngineRo, worldStateRo, assetLibrary, results);

            // Season and task quests are written first. QuestDB's active quests are appended
            // unless already present, so a quest in both sources appears once.
            using (GenericPools.GetList(out List<string> activeQuests))
            {
                // The influence and retroactive filters apply only to season and task quests.
                // Every QuestDB active quest whose data resolves is added.
                questDbRo.GetActiveQuests(entityHandle, activeQuests);

                foreach (string activeQuestGuid in activeQuests)
                {
                    if (assetLibrary.TryGetData(activeQuestGuid, out QuestData activeQuestData))
                    {
                        // Prevents a season or task quest that QuestDB also lists from appearing
                        // twice.
                        if (!results.Contains(activeQuestData))
                        {
                            results.Add(activeQuestData);
                        }
                    }
                }
            }
        }

        public static bool ShouldQuestUseSeasonalUI(QuestData questData, SharedDataLoader.AssetLibrary assetLibrary)
        {
            //We used to have more qualifying checks here, but it's now simplified to just a Seasonal flag
            //If we go back to multiple UI modes, we should probably restructure the flow here
            return questData.Seasonal;
        }
        #endregion

        #region Interface
        /// <summary>
        /// From the caller's active quests, gathers the interactable of each unfinished current
        /// sub-objective that needs an interaction and names one. Only those whose advance
        /// requirements pass right now are kept. The same interactable can be appended more than
        /// once when several sub-objectives point at it. EvaluateQuestStateChanges uses the result
        /// to light up interactables.
        /// </summary>
        public static void GetInteractableDataForActiveQuestsRequiringInteraction(EntityHandle entityHandle, List<QuestData> activeQuests, QuestDB.IReadonly questDbRo, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary, List<InteractableData> results)
        {
            using (GenericPools.GetList(out List<QuestDataSet> subObjectivesSet))
            {
                GetActiveQuestSubObjectivesMatchingCriteria(entityHandle, activeQuests, worldEngineRo, worldStateRo, assetLibrary, subObjectivesSet, (entityHandle, info) =>
                {
                    // Both flags must hold, so a sub-objective needing interaction but with no
                    // interactable set is left out.
                    return info.QuestSubObjectiveData.InteractionData.RequiresInteraction && info.QuestSubObjectiveData.InteractionData.Interactable != null;
                }
                );

                foreach (QuestDataSet subObjectiveSet in subObjectivesSet)
                {
                    // Requirements are checked after gathering, so only interactables the player
                    // can advance right now are reported.
                    if (AreAllRequirementsToAdvanceSubObjectiveMet(entityHandle, subObjectiveSet.QuestSubObjectiveData, worldEngineRo, worldStateRo, assetLibrary))
                    {
                        results.Add(subObjectiveSet.QuestSubObjectiveData.InteractionData.Interactable);
                    }
                }
            }
        }

        /// <summary>
        /// Finds an active quest whose unfinished current sub-objective needs an interaction and
        /// whose map-towards data points at this interactable through its book or chunk choice.
        /// Hidden indicators are excluded unless includeHiddenInteraction is set, and the
        /// sub-objective's requirements must pass. With several matches, the first gathered is
        /// returned after a warning; gathering order is season and task quests first, then QuestDB
        /// order.
        /// </summary>
        public static QuestData QuestAwaitingMapChoiceTowardsInteraction(EntityHandle playerHandle, EntityHandle interactableHandle, QuestDB.IReadonly questDbRo, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, ScriptableObjectDB.IReadonly scriptableObjectDbRo, SharedDataLoader.AssetLibrary assetLibrary, bool includeHiddenInteraction = false)
        {
            if (!scriptableObjectDbRo.TryGetGuid(interactableHandle, out string interactableDataGuid, false) ||
                !assetLibrary.TryGetData(interactableDataGuid, out InteractableData interactableData))
            {
                // Missing interactable data is logged and treated as no quest awaiting.
                Log.Error(LogGroups.Gameplay, $"Could not find interactable data for entity {interactableHandle} when evaluating quest updates");
                return null;
            }

            using (GenericPools.GetList(out List<QuestDataSet> subObjectivesSet))
            {
                GetActiveQuestSubObjectivesMatchingCriteria(playerHandle, worldEngineRo, worldStateRo, assetLibrary, subObjectivesSet, (entityHandle, info) =>
                {
                    if (info.QuestSubObjectiveData.InteractionData.RequiresInteraction
                        && info.QuestSubObjectiveData.MapTowardsObjectiveData != null
                        && ((info.QuestSubObjectiveData.MapTowardsObjectiveData.BookChoiceInteractable != null && info.QuestSubObjectiveData.MapTowardsObjectiveData.BookChoiceInteractable.Guid == interactableData.Guid)
                        || (info.QuestSubObjectiveData.MapTowardsObjectiveData.ChunkChoiceInteractable != null && info.QuestSubObjectiveData.MapTowardsObjectiveData.ChunkChoiceInteractable.Guid == interactableData.Guid)))
                    {
                        // Hidden-indicator sub-objectives match only when includeHiddenInteraction
                        // is true. Requirements are checked only for entries that already passed
                        // the target match.
                        if (!info.QuestSubObjectiveData.InteractionData.HideInteractionIndicator || includeHiddenInteraction)
                        {
                            return AreAllRequirementsToAdvanceSubObjectiveMet(playerHandle, info.QuestSubObjectiveData, worldEngineRo, worldStateRo, assetLibrary);
                        }
                    }
                    return false;
                }
                );

                // One match is returned directly. Several matches are resolved by list order in
                // the branch below.
                if (subObjectivesSet.Count == 1)
                {
                    QuestDataSet subObjectiveSet = subObjectivesSet[0];
                    return subObjectiveSet.QuestData;
                }
                else if (subObjectivesSet.Count > 1)
                {
                    Log.Warning(LogGroups.Gameplay, $"Multiple quests are waiting to interact with Map Choice Interactable {interactableData.Guid}. This is allowed, but we'll prioritize whichever was started first.");
                    QuestDataSet subObjectiveSet = subObjectivesSet[0];
                    return subObjectiveSet.QuestData;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the quest whose unfinished current sub-objective needs an interaction with
        /// exactly this interactable, using the same hidden-indicator and requirement filters as
        /// the map-choice variant. With several candidates, the first in gathered order wins after
        /// a warning. Null is returned when none match or the interactable data is missing.
        /// </summary>
        public static QuestData QuestAwaitingInteraction(EntityHandle playerHandle, EntityHandle interactableHandle, QuestDB.IReadonly questDbRo, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, ScriptableObjectDB.IReadonly scriptableObjectDbRo, SharedDataLoader.AssetLibrary assetLibrary, bool includeHiddenInteraction = false)
        {
            if (!scriptableObjectDbRo.TryGetGuid(interactableHandle, out string interactableDataGuid, false) ||
                !assetLibrary.TryGetData(interactableDataGuid, out InteractableData interactableData))
            {
                Log.Error(LogGroups.Gameplay, $"Could not find interactable data for entity {interactableHandle} when evaluating quest updates");
                return null;
            }

            using (GenericPools.GetList(out List<QuestDataSet> subObjectivesSet))
            {
                GetActiveQuestSubObjectivesMatchingCriteria(playerHandle, worldEngineRo, worldStateRo, assetLibrary, subObjectivesSet, (entityHandle, info) =>
                {
                    //Check if this interactable is the exact interactable for a quest's subobjective interaction
                    if (info.QuestSubObjectiveData.InteractionData.RequiresInteraction
                        && info.QuestSubObjectiveData.InteractionData.Interactable != null
                        && info.QuestSubObjectiveData.InteractionData.Interactable.Guid == interactableData.Guid
                        && (!info.QuestSubObjectiveData.InteractionData.HideInteractionIndicator || includeHiddenInteraction)
                        && AreAllRequirementsToAdvanceSubObjectiveMet(playerHandle, info.QuestSubObjectiveData, worldEngineRo, worldStateRo, assetLibrary))
                    {
                        return true;
                    }
                    return false;
                }
                );

                if (subObjectivesSet.Count == 1)
                {
                    QuestDataSet subObjectiveSet = subObjectivesSet[0];
                    return subObjectiveSet.QuestData;
                }
                else if (subObjectivesSet.Count > 1)
                {
                    Log.Warning(LogGroups.Gameplay, $"Multiple quests are waiting to interact with Interactable {interactableData.Guid}. This is allowed, but we'll prioritize whichever was started first.");
                    QuestDataSet subObjectiveSet = subObjectivesSet[0];
                    return subObjectiveSet.QuestData;
                }
            }

            return null;
        }

        /// <summary>
        /// Same match as QuestAwaitingInteraction but without the hidden-indicator filter. It
        /// returns the sub-objective instead of its quest, so the caller knows which step the
        /// interaction advances.
        /// </summary>
        public static QuestSubObjectiveData QuestSubObjectiveAwaitingInteraction(EntityHandle playerHandle, EntityHandle interactableHandle, QuestDB.IReadonly questDbRo, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, ScriptableObjectDB.IReadonly scriptableObjectDbRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            if (!scriptableObjectDbRo.TryGetGuid(interactableHandle, out string interactableDataGuid, false) ||
                !assetLibrary.TryGetData(interactableDataGuid, out InteractableData interactableData))
            {
                Log.Error(LogGroups.Gameplay, $"Could not find interactable data for entity {interactableHandle} when evaluating quest updates");
                return null;
            }

            using (GenericPools.GetList(out List<QuestDataSet> subObjectivesSet))
            {
                GetActiveQuestSubObjectivesMatchingCriteria(playerHandle, worldEngineRo, worldStateRo, assetLibrary, subObjectivesSet, (entityHandle, info) =>
                {
                    //Check if this interactable is the exact interactable for a quest's subobjective interaction, the subobjective already asserts its visible, so we don't need HideInteractionIndicator here
                    if (info.QuestSubObjectiveData.InteractionData.RequiresInteraction
                        && info.QuestSubObjectiveData.InteractionData.Interactable != null
                        && info.QuestSubObjectiveData.InteractionData.Interactable.Guid == interactableData.Guid
                        && AreAllRequirementsToAdvanceSubObjectiveMet(playerHandle, info.QuestSubObjectiveData, worldEngineRo, worldStateRo, assetLibrary))
                    {
                        return true;
                    }
                    return false;
                }
                );

                if (subObjectivesSet.Count == 1)
                {
                    QuestDataSet subObjectiveSet = subObjectivesSet[0];
                    return subObjectiveSet.QuestSubObjectiveData;
                }
                else if (subObjectivesSet.Count > 1)
                {
                    Log.Warning(LogGroups.Gameplay, $"Multiple quests are waiting to interact with Interactable {interactableData.Guid}. This is allowed, but we'll prioritize whichever was started first.");
                    QuestDataSet subObjectiveSet = subObjectivesSet[0];
                    return subObjectiveSet.QuestSubObjectiveData;
                }
            }

            return null;
        }

        /// <summary>
        /// Tries three sources in order and stops at the first hit: a quest ready to turn in
        /// through this map-choice interactable, a quest acceptable from it, then an active quest
        /// whose current step maps toward it. includeHiddenInteraction only affects the third
        /// check. The first two use their defaults, which include passive quests.
        /// </summary>
        public static QuestData QuestAwaitingMapChoice(EntityHandle playerHandle, EntityHandle interactableHandle, QuestDB.IReadonly questDbRo, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, ScriptableObjectDB.IReadonly scriptableObjectDbRo, SharedDataLoader.AssetLibrary assetLibrary, bool includeHiddenInteraction = false)
        {
            // Turn-in is checked first, so a quest that can be handed in through this map choice
            // wins over a new quest offered by it.
            var foundByTurnIn = QuestAwaitingMapChoiceTowardsTurnIn(playerHandle, interactableHandle, worldStateRo, assetLibrary);
            if (foundByTurnIn == null)
            {
                foundByTurnIn = QuestAwaitingMapChoiceToAccept(playerHandle, interactableHandle, questDbRo, scriptableObjectDbRo, worldEngineRo, worldStateRo, assetLibrary);
            }
            if (foundByTurnIn == null)
            {
                foundByTurnIn = QuestAwaitingMapChoiceTowardsInteraction(playerHandle, interactableHandle, questDbRo, worldEngineRo, worldStateRo, scriptableObjectDbRo, assetLibrary, includeHiddenInteraction);
            }
            return foundByTurnIn;
        }

        /// <summary>
        /// Finds an unfinished current sub-objective whose loot data resolves to exactly this item.
        /// The comparison is on IItemable references, so a different instance with equal data does
        /// not match. On several matches it warns and returns the first; on none it returns false
        /// with a default QuestDataSet.
        /// </summary>
        public static bool TryGetQuestSubObjectiveWithLootRequirement(EntityHandle entityHandle, IItemable itemData, QuestDB.IReadonly questDbRo, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary, out QuestDataSet subObjectiveInfo)
        {
            using (GenericPools.GetList(out List<QuestDataSet> subObjectivesSet))
            {
                GetActiveQuestSubObjectivesMatchingCriteria(entityHandle, worldEngineRo, worldStateRo, assetLibrary, subObjectivesSet, (entityHandle, info) =>
                {
                    // The null check on LootData comes first, so sub-objectives without loot data
                    // are skipped before TryGetLoot is called.
                    if (info.QuestSubObjectiveData.ItemData.LootData != null && info.QuestSubObjectiveData.ItemData.LootData.TryGetLoot(out IItemable requiredLootItemData, out Type lootType) && requiredLootItemData == itemData)
                    {
                        return true;
                    }
                    return false;
                }
                );

                if (subObjectivesSet.Count == 1)
                {
                    subObjectiveInfo = subObjectivesSet[0];
                    return true;
                }
                else if (subObjectivesSet.Count > 1)
                {
                    Log.Warning(LogGroups.Gameplay, $"There are multiple quests requiring item {itemData.Guid}. This shouldn't happen.");
                    subObjectiveInfo = subObjectivesSet[0];
                    return true;
                }
            }

            // A default QuestDataSet has null quest references, so callers must check the return
            // value before reading it.
            subObjectiveInfo = new QuestDataSet();
            return false;
        }

        /// <summary>
        /// Appends every unfinished current sub-objective that requires item collection, across all
        /// active quests including season and task ones. results is not cleared here.
        /// </summary>
        public static void GetActiveQuestSubObjectivesWithItemDrops(EntityHandle entityHandle, QuestDB.IReadonly questDbRo, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary, List<QuestDataSet> results)
        {
            GetActiveQuestSubObjectivesMatchingCriteria(entityHandle, worldEngineRo, worldStateRo, assetLibrary, results, (entityHandle, info) =>
                {
                    if (info.QuestSubObjectiveData.ItemData.RequiresItemCollection)
                    {
                        return true;
                    }
                    return false;
                }
            );
        }

        /// <summary>
        /// Core filter. For each quest given, it takes the current objective and builds a
        /// QuestDataSet for every sub-objective still below its player-count-scaled requirement,
        /// adding it when the matcher agrees. Quests with no current objective, whether inactive
        /// non-passive or finished, contribute nothing.
        /// </summary>
        private static void GetActiveQuestSubObjectivesMatchingCriteria(EntityHandle entityHandle, List<QuestData> activeQuests, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary, List<QuestDataSet> results, QuestSubObjectiveDelegate matcher)
        {
            QuestDB.IReadonly questDbRo = worldStateRo.GetQuestDBRo();
            int maxPlayerCount = worldStateRo.GetWorldGenerationDBRo().GetMaxPlayerCount();

            foreach (QuestData activeQuest in activeQuests)
            {
                QuestObjectiveData currentObjective = CurrentQuestObjective(entityHandle, activeQuest, worldStateRo);
                if (currentObjective != null)
                {
                    foreach (QuestSubObjectiveData subObjective in currentObjective.SubObjectives)
                    {
                        int currentSubObjectiveProgress = questDbRo.FindQuestSubObjectiveProgress(entityHandle, activeQuest.Guid, subObjective.Id);
                        int subObjectiveProgressNeeded = subObjective.GetRequiredProgressForPlayerCount(maxPlayerCount);
                        // Only unfinished sub-objectives reach the matcher, so matchers do not
                        // test completion themselves.
                        if (currentSubObjectiveProgress < subObjectiveProgressNeeded)
                        {
                            var newInfo = new QuestDataSet(activeQuest, currentObjective, subObjective, currentSubObjectiveProgress);
                            if (matcher(entityHandle, newInfo))
                            {
                                results.Add(newInfo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gathers all active quests, season and task ones included, into a pooled list and runs
        /// the core filter over them.
        /// </summary>
        private static void GetActiveQuestSubObjectivesMatchingCriteria(EntityHandle entityHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary, List<QuestDataSet> results, QuestSubObjectiveDelegate matcher)
        {
            QuestDB.IReadonly questDbRo = worldStateRo.GetQuestDBRo();

            using (GenericPools.GetList(out List<QuestData> activeQuests))
            {
                GetQuestDataForAllActiveQuests(entityHandle, questDbRo, worldEngineRo, worldStateRo, assetLibrary, activeQuests, null, false);
                GetActiveQuestSubObjectivesMatchingCriteria(entityHandle, activeQuests, worldEngineRo, worldStateRo, assetLibrary, results, matcher);
            }
        }
        #endregion

        #region DailyQuestUtility
        /// <summary>
        /// Shifts the current UTC time back by the configured refresh time of day, so the day rolls
        /// over at that time instead of at midnight. Example: with refresh at 06:00, 05:00 on day
        /// 100 gives day 99 and 07:00 gives day 100. The day and the caller's previous value then
        /// pass by ref to the replay helper, which may change them before the day is returned.
        /// Values wrap at year end back to 1.
        /// </summary>
        public static int CurrentOffsetDayOfYearForDailyQuestRefresh(GlobalGameData globalGameData, ref int replayCurrentDayPrevValue)
        {
            ClockTime globalRefreshTime = globalGameData.GetDailyQuestRefreshTimeUtc();
            TimeSpan refreshTimeOfDay = new TimeSpan(globalRefreshTime.Hours, globalRefreshTime.Minutes, globalRefreshTime.Seconds);
            var currentDateTime = DateTime.UtcNow - refreshTimeOfDay;
            int currentDayofYear = currentDateTime.DayOfYear;
            ReplaySystem.ReplayHelper.Replay.RecPlayCurrentOffsetDayOfYearForDailyQuest(ref currentDayofYear, ref replayCurrentDayPrevValue);
            return currentDayofYear;
        }

        /// <summary>
        /// For callers with no replay state; a throwaway previous value is passed in.
        /// </summary>
        public static int CurrentOffsetDayOfYearForDailyQuestRefresh(GlobalGameData globalGameData)
        {
            int unused = 0;
            return CurrentOffsetDayOfYearForDailyQuestRefresh(globalGameData, ref unused);
        }

        /// <summary>
        /// Returns the next refresh moment: subtract the refresh offset from now, truncate to the
        /// date, then add one day and the offset back. Example with refresh at 06:00: 05:00 on the
        /// 10th gives the 10th at 06:00, and 07:00 on the 10th gives the 11th at 06:00. The time
        /// source is the replay system clock.
        /// </summary>
        public static DateTime TimeForDailyQuestRefreshUtc(GlobalGameData globalGameData)
        {
            ClockTime globalRefreshTime = globalGameData.GetDailyQuestRefreshTimeUtc();
            TimeSpan refreshTimeOfDay = new TimeSpan(globalRefreshTime.Hours, globalRefreshTime.Minutes, globalRefreshTime.Seconds);
            var currentTimeUtc = ReplaySystem.SystemTime.DateTime.UtcNow;
            var todayMidnight = (currentTimeUtc - refreshTimeOfDay).Date;
            return todayMidnight.AddDays(1) + refreshTimeOfDay;
        }
        #endregion

        #region Quest Tracking
        /// <summary>
        /// Writes the dirty flag to QuestDB and emits a matching change so the client copy follows.
        /// </summary>
        public static void ChangeQuestDirty(EntityHandle playerHandle, string questDataGuid, bool dirty, WorldState worldState, WorldStateChanges worldStateChanges)
        {
            worldState.GetQuestDB().SetQuestIsDirty(playerHandle, questDataGuid, dirty);
            worldStateChanges.Add(new WorldStateChangeQuestDirtyChanged(playerHandle, questDataGuid, dirty));
        }

        /// <summary>
        /// Tracking is refused, with no change emitted, for unknown, finished or untrackable
        /// quests. Otherwise a track request succeeds when the configured maximum is -1, the
        /// quest's QuestType is RunOnly, or fewer than the maximum of its type are tracked. An
        /// untrack request removes the quest. In both cases a change is emitted carrying whether
        /// the quest ended up tracked, so a refused track reaches the client as not tracked.
        /// </summary>
        public static void ChangeQuestTracking(EntityHandle playerHandle, string questDataGuid, bool track, WorldEngine.IReadonly worldEngineRo, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (!assetLibrary.TryGetData(questDataGuid, out QuestData questData))
            {
                return;
            }

            if (track)
            {
                // These checks apply only when tracking. Untracking skips them, so finished or
                // untrackable quests can still be removed from the tracker.
                if (QuestFinished(playerHandle, questData, worldEngineRo, worldState, assetLibrary))
                {
                    return;
                }
                if (questData.Untrackable)
                {
                    return;
                }
            }

            QuestDB questDb = worldState.GetQuestDB();
            bool addedToTracking = false;
            using (GenericPools.GetList(out List<string> trackedQuests))
            {
                questDb.GetAllTrackedQuests(playerHandle, trackedQuests);
                if (track)
                {
                    int maxTrackedQuests = assetLibrary.GetOrLoadGlobalGameData().GetMaxTrackedQuests();
                    // Example: with a maximum of 3 and three task quests tracked, a fourth task is
                    // refused but a run-only quest is still accepted. -1 lifts the limit entirely.
                    if (maxTrackedQuests == -1 || questData.QuestType == QuestType.RunOnly || questDb.GetNumTrackedQuests(playerHandle, questData.QuestType) < maxTrackedQuests)
                    {
                        questDb.AddTrackedQuest(playerHandle, questDataGuid, questData.QuestType);
                        addedToTracking = true;
                    }
                }
                else
                {
                    questDb.RemoveTrackedQuest(playerHandle, questDataGuid);
                }
            }

            //Add Change so client can mirror invalid tracking stopping
            worldStateChanges.Add(new WorldStateChangeQuestTrackingChanged(playerHandle, questDataGuid, addedToTracking));
        }

        /// <summary>
        /// Returns true as soon as one tracked guid resolves to a quest whose QuestType is not
        /// RunOnly. Unknown guids are ignored.
        /// </summary>
        private static bool AreAnyNonRunQuestsTracked(EntityHandle playerHandle, QuestDB.IReadonly questDbRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            using (GenericPools.GetList(out List<string> trackedQuests))
            {
                questDbRo.GetAllTrackedQuests(playerHandle, trackedQuests);

                //Check whether any Season/Task quest is tracked
                foreach (string trackedQuestGuid in trackedQuests)
                {
                    if (assetLibrary.TryGetData(trackedQuestGuid, out QuestData trackedQuestData))
                    {
                        if (trackedQuestData.QuestType != QuestType.RunOnly)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        #endregion

        #region QuestStates
        /// <summary>
        /// Validates a start request arriving as a command. The guid must resolve, the quest must
        /// not be active, and CanAcceptQuestFromInteractable must pass for this interactable. It
        /// only reads state; StartQuest does the work.
        /// </summary>
        public static bool IsStartQuestValidCommand(EntityHandle playerHandle, EntityHandle interactableHandle, string questDataGuid, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            QuestDB.IReadonly questDbRo = worldStateRo.GetQuestDBRo();

            if (!assetLibrary.TryGetData(questDataGuid, out QuestData questData, false))
            {
                // A guid with no quest data is logged as bad command data and rejected.
                Log.MaliciousBytesError(Logging.LogType.Error, $"WorldCommandStartQuest: quest not found [DDI] {questDataGuid}");
                return false;
            }

            // Duplicate start requests are rejected here, before the full acceptance gates run.
            if (questDbRo.IsQuestActive(playerHandle, questDataGuid))
            {
                return false;
            }

            if (!CanAcceptQuestFromInteractable(playerHandle, interactableHandle, questData, worldEngineRo, worldStateRo, assetLibrary))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Activates the quest and runs its side effects in a fixed order. These are: the start
        /// change, acceptance records (players only), at most one tracking rule, run bookkeeping,
        /// acceptance status effects, retroactive progress for this quest and then for all quests,
        /// the re-eval flag, a record-updated change, optional auto-advance at the endpoint, and
        /// the save counter. Already-active or unknown quests do nothing.
        /// </summary>
        public static void StartQuest(EntityHandle entityHandle, string questDataGuid, bool allowAutoAdvanceToNextQuestAction, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool startedViaCompletionBlocker = false)
        {
            Log.Info(LogGroups.Gameplay, $"StartQuest: EntityHandle:{entityHandle}-QuestDataGuid:{questDataGuid}");
            QuestDB questDB = worldState.GetQuestDB();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            if (questDB.IsQuestActive(entityHandle, questDataGuid))
            {
                //If the quest is already active, then swallow this request
                return;
            }

            if (assetLibrary.TryGetData(questDataGuid, out QuestData questData))
            {
                // The state must exist before the progress passes below, which need it to store
                // sub-objective values.
                questDB.StartQuest(entityHandle, questDataGuid);

                // Emitted right after QuestDB changes, ahead of the record, tracking and progress
                // changes that follow in the same batch.
                worldStateChanges.Add(new WorldStateChangeQuestStarted(entityHandle, questDataGuid));

                if (UnitCombatDBHelper.GetUnitIsPlayer(worldState.GetUnitCombatDBRo(), entityHandle))
                {
                    // Acceptance records are written before the progress passes, so objectives and
                    // other quests that depend on them see the new values.
                    foreach (PlayerRecordVariableData startingPlayerRecord in questData.AcceptancePlayerRecords)
                    {
                        PlayerRecordHelper.UpdatePlayerRecord(entityHandle, startingPlayerRecord.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }

                // Only the first matching branch tracks. ForceTrack applies only while no non-run
                // quest is tracked. Run-only quests are tracked unless started by a blocker.
                // Quests from an interactable giver are tracked whenever trackable.
                // ChangeQuestTracking may still refuse at the tracking limit.
                if (questData.ForceTrack && !startedViaCompletionBlocker && !questData.Untrackable && !AreAnyNonRunQuestsTracked(entityHandle, questDB, assetLibrary))
                {
                    //Track the quest if ForceTrack is on an we're not already tracking any other non-Run quests
                    ChangeQuestTracking(entityHandle, questDataGuid, true, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
                else if (questData.RunOnly && !startedViaCompletionBlocker && !questData.Untrackable)
                {
                    //Track run quests, but don't dump other non-Run quests to make room
                    ChangeQuestTracking(entityHandle, questDataGuid, true, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
                else if (questData.InteractableGiver != null && !questData.Untrackable)
                {
                    //Track the quest if it comes from an interactable (as they might now be accessible from the map)
                    ChangeQuestTracking(entityHandle, questDataGuid, true, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                // Marks the quest as started this run, so CanAcceptQuest blocks a second start of
                // repeatable or run-only quests in the same run. Daily quests are exempt.
                if ((questData.Repeatable || questData.RunOnly) && !questData.Daily)
                {
                    questDB.AddQuestStartedInCurrentRun(entityHandle, questDataGuid);
                }

                //Apply Status Effects that should be applied on quest acceptance
                foreach (StatusEffectData statusEffect in questData.StatusEffectsToApplyOnAcceptance)
                {
                    // Acceptance status effects are applied with the player as both source and
                    // target.
                    StatusEffectHelper.AddStatusEffect(entityHandle, entityHandle, 1, statusEffect.Guid, null, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                // CheckForPreviousProgress/Auto Quest Update
                UpdateQuestProgressRetroactive(entityHandle, questData, worldState.GetQuestDB(), worldEngine, worldState, worldStateChanges, assetLibrary);

                // After the new quest's own retroactive pass, a full pass lets other active quests
                // react to the acceptance records written above.
                UpdateQuestProgress(entityHandle, questDB, worldEngine, worldState, worldStateChanges, assetLibrary);

                // Set after all progress passes, so the next evaluation sees the final state.
                questDB.SetShouldEvalQuestChanges(entityHandle);

                // Tells clients that record-driven displays may have changed, since acceptance
                // records and progress were written.
                worldStateChanges.Add(new WorldStateChangePlayerRecordUpdated(entityHandle));

                // Auto Accept Next Quest
                if (allowAutoAdvanceToNextQuestAction)
                {
                    // Looks at this quest's endpoint interactable and queues the next acceptable
                    // quest's dialogue there. Passive and auto-complete quests return without
                    // doing anything.
                    TryAdvanceToNextQuestAction(entityHandle, questData, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                // Mark Quest for persistence on disconnect if solo and for recovery if multiplayer
                questDB.SetQuestActiveStateChangeCounter(entityHandle, questDB.GetQuestActiveStateChangeCounter(entityHandle) + 1);
                // The counter bump above and this save flag mark the character's quest data as
                // changed, keyed by the player id from the combat DB.
                string sourcePlayer = unitCombatDbRo.GetPlayerId(entityHandle);
                worldStateChanges.Add(new WorldStateChangeSetPlayerSaveDebugFlag(sourcePlayer, SaveComponent.Quests_Character));
            }
        }

        /// <summary>
        /// A turn-in command needs a known quest, an active state, the endpoint interactable
        /// present in this world, and all objectives complete. It only reads state; TurnInQuest
        /// does the work.
        /// </summary>
        public static bool IsTurnInQuestValidCommand(EntityHandle playerHandle, string questDataGuid, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            QuestDB.IReadonly questDbRo = worldStateRo.GetQuestDBRo();
            InteractableDB.IReadonly interactableDbRo = worldStateRo.GetInteractableDBRo();

            if (!assetLibrary.TryGetData(questDataGuid, out QuestData questData, false))
            {
                Log.MaliciousBytesError(Logging.LogType.Error, $"WorldCommandTurnInQuest: quest not found [DDI] {questDataGuid}");
                return false;
            }

            if (!questDbRo.IsQuestActive(playerHandle, questDataGuid))
            {
                return false;
            }

            // The endpoint is looked up by its asset guid in the current world, not compared
            // against the interactable the request came through.
            if (interactableDbRo.FindInteractableWithSOGuid(questData.InteractableEndpoint.Guid).IsInvalid)
            {
                return false;
            }

            if (!CanTurnInQuest(playerHandle, questData, worldStateRo))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Completes an active quest for a player. Its state is removed first; then come completion
        /// records, run bookkeeping and analytics, optional rewards, optional unlock notifications,
        /// cosmetics, season claims and item cleanup. After that it untracks the quest, re-runs
        /// progress, emits the turn-in change, starts any item draft, optionally auto-advances,
        /// picks a replacement to track and marks saves. Non-players, unknown quests and inactive
        /// quests stop early without changes.
        /// </summary>
        public static void TurnInQuest(EntityHandle entityHandle, string questDataGuid, bool allowAutoAdvanceToNextQuestAction, bool allowUnlockNotifications, bool giveRewards, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Log.Info(LogGroups.Gameplay, $"TurnInQuest: EntityHandle:{entityHandle}-QuestDataGuid:{questDataGuid}");
            QuestDB questDB = worldState.GetQuestDB();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
            CharacterClassDB.IReadonly characterClassDbRo = worldState.GetCharacterClassDBRo();
            WorldBoardDB.IReadonly worldBoardDbRo = worldState.GetWorldBoardDBRo();
            GlobalGameData gameData = assetLibrary.GetOrLoadGlobalGameData();
            LootGenData lootGenData = gameData.GetLootGenData();
            if (!UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDbRo, entityHandle))
            {
                Log.Error(LogGroups.Gameplay, $"A non-player is trying to turn in a quest. Entity-{entityHandle} Quest-{questDataGuid}");
                return;
            }

            if (!assetLibrary.TryGetData<QuestData>(questDataGuid, out QuestData questData))
            {
                Log.Error(LogGroups.Gameplay, $"Trying to turn in quest {questDataGuid} failed: could not find quest in the asset library.");
                return;
            }

            // An inactive quest returns before any change, so a repeated turn-in grants nothing a
            // second time.
            if (!questDB.IsQuestActive(entityHandle, questDataGuid))
            {
                return;
            }

            // The record updates that follow run with the quest already gone from QuestDB.
            // Non-passive quests have no current objective there, so those records do not feed
            // progress back into this quest.
            questDB.RemoveQuest(entityHandle, questDataGuid);

            //Make sure PlayerRecord updates are sent out
            foreach (PlayerRecordVariableData updatedPlayerRecord in questData.CompletionPlayerRecords)
            {
                // Completion records are what QuestFinished reads for non-repeatable quests, so
                // after this loop the quest counts as finished.
                PlayerRecordHelper.UpdatePlayerRecord(entityHandle, updatedPlayerRecord.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            foreach (PlayerRecordVariableData updatedPlayerRecord in questData.SecondaryCompletionPlayerRecords)
            {
                PlayerRecordHelper.UpdatePlayerRecord(entityHandle, updatedPlayerRecord.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            // Task quests also update one fixed extra record, in addition to their own completion
            // records.
            if (questData.QuestType == QuestType.Task)
            {
                PlayerRecordHelper.UpdatePlayerRecord(entityHandle, "w0o85tsK", worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            if (questData.RunOnly)
            {
                // Feeds QuestFinished for run-only repeatables, which count as finished once they
                // are in this list.
                questDB.AddRunQuestCompletedInCurrentRun(entityHandle, questDataGuid);

                Analytics.Track(
                    new AnalyticsTracking.AnalyticsEvent.RunQuestCompleteEvent()
                    {
                        isRanked = worldGenerationDbRo.GetIsRankedRun(),
                        difficultyTier = DifficultyHelper.GetTierLevel(assetLibrary.GetOrLoadGlobalGameData(), worldGenerationDbRo.GetRunDifficultyLevel()),
                        runType = WorldGenerationHelper.GetRunType(worldGenerationDbRo).ToString(),
                        selectedOption = questDataGuid,
                        amount = worldGenerationDbRo.GetChunkLayerAbsolute(worldGenerationDbRo.GetLastUnlockedChunk())
                    },
                    worldEngine.AnalyticsIdentity,
                    AnalyticsTracking.AnalyticsEvent.ProducerType.Server
                        );
            }

            // These defaults are what the turn-in change reports when rewards are off or there is
            // no XP.
            int actualXpRewardAmount = 0;
            int xpLostAtLevelCap = 0;
            // giveRewards false skips items, XP, currencies, friendship and loot drops. Cosmetics
            // and season claims below still run, and notifications follow
            // allowUnlockNotifications.
            if (giveRewards)
            {
                foreach (QuestCompletionItemReward completionItemReward in questData.CompletionItemRewards)
                {
                    LootData loot = completionItemReward.LootData;
                    int quantity = completionItemReward.Quantity;
                    // An item reward is skipped entirely when its loot does not resolve, is not
                    // lootable, or fails the player's class or record filter. Otherwise quantity
                    // copies are created and picked up one by one.
                    if (loot.TryGetLoot(out IItemable lootedItemData, out Type lootedType))
                    {
                        if (lootedItemData is ILootable lootable)
                        {
                            if (LootFilterHelper.DoesLootFailClassFilterCheckOnClass(entityHandle, lootedItemData, characterClassDbRo, assetLibrary) || LootFilterHelper.DoesLootFailPlayerRecordFilter(entityHandle, lootedItemData, worldEngine, worldState, assetLibrary))
                            {
                                //Player skips this loot item
                            }
                            else
                            {
                                for (int i = 0; i < quantity; ++i)
                                {
                                    // Each copy is created as its own loot entity at the zero
                                    // position and picked up at once at the quest's level.
                                    // Example: quantity 3 creates and picks up three entities.
                                    EntityHandle lootEntityHandle = EntityDBHelpers.AddLoot(worldState, gameData, lootGenData, entityHandle, FixedPointy.FixVec2.Zero, FixedPointy.FixVec2.Zero, lootable);
                                    InventoryDBHelper.PickUpLoot(entityHandle, lootEntityHandle, questData.Level, out var _, worldEngine, worldState, assetLibrary, worldStateChanges);
                                }
                            }
                        }
                    }
                }

                int totalXpReward = questData.CompletionXPReward;
                {
                    // Starts at the full amount; only the run-only path below can lower what is
                    // reported.
                    actualXpRewardAmount = totalXpReward;
                    xpLostAtLevelCap = 0;
                    if (totalXpReward > 0)
                    {
                        bool isRanked = worldGenerationDbRo.GetIsRankedRun();
                        if (questData.RunOnly)
                        {
                            // Run-only XP goes through the leveling helper, which reports back the
                            // amount actually granted and the amount lost at the level cap.
                            LevelingHelper.GrantXPWithBoostedDeduction(entityHandle, totalXpReward, 
                                LevelingHelper.GrantXpReason.RunQuestComplete, 
                                GameplayChangeContext.QuestComplete, out actualXpRewardAmount, out xpLostAtLevelCap,
                            worldEngine, worldState, assetLibrary, worldStateChanges);
                        } else
                        {
                            // Non-run XP is added straight to one fixed stat and reported in full,
                            // with no level-cap deduction, followed by an analytics event.
                            StatHelper.ModifyStatDelta(entityHandle, "RPXu6D7I", totalXpReward, GameplayChangeContext.QuestComplete, worldEngine, worldState, assetLibrary, worldStateChanges);

                            //Gather details for an Analytics event
                            characterClassDbRo.TryGetCharacterClassDataId(entityHandle, out string characterClassGuid, true);
                            Analytics.Track(
                            new AnalyticsTracking.AnalyticsEvent.XpGainEvent()
                            {
                                isRanked = isRanked,
                                difficultyTier = DifficultyHelper.GetTierLevel(assetLibrary.GetOrLoadGlobalGameData(), worldGenerationDbRo.GetRunDifficultyLevel()),
                                runType = WorldGenerationHelper.GetRunType(worldGenerationDbRo).ToString(),
                                characterClassGuid = characterClassGuid,
                                amount = totalXpReward,
                                selectedOption = $"Quest{questData.QuestType}",
                                encounterGuid = questData.XpGoldRewardData != null ? questData.XpGoldRewardData.Guid : null,
                            },
                            worldEngine.AnalyticsIdentity,
                            AnalyticsTracking.AnalyticsEvent.ProducerType.Server
                                );
                        }
                    }
                }

                // Each currency is granted only when its amount is positive; zero or negative
                // amounts grant nothing.
                if (questData.CompletionGoldReward > 0)
                {
                    InventoryDBHelper.ModifyInventoryCurrency(entityHandle, CurrencyType.Gold, questData.CompletionGoldReward, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
                if(questData.CompletionRunGoldReward > 0)
                {
                    InventoryDBHelper.ModifyInventoryCurrency(entityHandle, CurrencyType.Run, questData.CompletionRunGoldReward, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
                if (questData.CompletionTrinketGoldReward > 0)
                {
                    InventoryDBHelper.ModifyInventoryCurrency(entityHandle, CurrencyType.Trinket, questData.CompletionTrinketGoldReward, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                if (questData.FriendshipRewardData != null)
                {
                    // Friendship points go to the NPC named in the reward data.
                    FriendshipHelper.AddFriendshipPoints(entityHandle, questData.FriendshipRewardData.NpcData.Guid, questData.FriendshipRewardData.FriendshipPoints, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                if (questData.CompletionLootTableDropReward != null)
                {
                    // Loot table rewards drop at the player's current board position.
                    GenerateLootHelper.GeneratePlayerSpecificLoot(worldBoardDbRo.GetEntityPosition(entityHandle), questData.CompletionLootTableDropReward.Guid, entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
            
            // The cheat path passes false here, so forced completions do not flood unlock
            // notifications.
            if (allowUnlockNotifications)
            {
                //Send Ability Unlock Notifications
                foreach (AbilityData abilityData in questData.UnlockedAbilityRewards)
                {
                    worldStateChanges.Add(new WorldStateChangeAbilityUnlocked(entityHandle, abilityData));
                }

                //Send Item Unlock Notifications
                foreach (EquipmentData equipmentData in questData.UnlockedItemRewards)
                {
                    worldStateChanges.Add(new WorldStateChangeItemUnlocked(entityHandle, equipmentData));
                }
            }


            //Set unclaimed cosmetics rewards to be handled by ui when next needed effectively updating the
            //"NEW" tag that would pop on the icon in the player cosmetics ui.
            foreach (CosmeticData cosmeticData in questData.CosmeticRewards)
            {
                // Cosmetic rewards are queued as pending regardless of giveRewards, since this
                // loop is outside that branch.
                questDB.AddPendingQuestReward(entityHandle, questDataGuid, cosmeticData.Guid, 0);
            }

            //Unlock any season rewards that are now unlocked
            SeasonHelper.ClaimUnclaimedSeasonRewards(entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);

            //Clear necessary quest required items
            TurnInQuest_RemoveQuestSpecificItemsIfNecessary(entityHandle, questDataGuid, worldEngine, worldState, worldStateChanges, assetLibrary);

            // Read before untracking, because ChangeQuestTracking below clears the tracked state
            // this flag needs for choosing a replacement.
            bool wasQuestTracked = questDB.GetIsQuestTracked(entityHandle, questDataGuid);

            //Best to untrack the quest, as quest set updates can tell the client they can track a new quest immediately upon receiving the update, and the client doesn't necessarily know the ID of who was removed here on the spot
            ChangeQuestTracking(entityHandle, questDataGuid, false, worldEngine, worldState, assetLibrary, worldStateChanges);

            // CheckForPreviousProgress/Auto Quest Update
            UpdateQuestProgress(entityHandle, questDB, worldEngine, worldState, worldStateChanges, assetLibrary);

            // The progress pass and the eval flag come after removal and untracking, so quests
            // unlocked by the completion records get their progress and indicators.
            questDB.SetShouldEvalQuestChanges(entityHandle);

            // Tells clients record-driven displays may have changed after completion records and
            // rewards.
            worldStateChanges.Add(new WorldStateChangePlayerRecordUpdated(entityHandle));

            //Trigger UI Update Messages..
            worldStateChanges.Add(new WorldStateChangeQuestTurnedIn(entityHandle, questData, actualXpRewardAmount, xpLostAtLevelCap));

            //Check if quest has item draft reward associated with it
            if (questData.TryGetItemDraftReward(out ItemDraftData itemDraftData))
            {
                // A draft context entity is created for this quest and the draft begins at once;
                // the change lets the client show it.
                EntityHandle itemDraftHandle = EntityDBHelpers.AddDraftContextForQuest(questData, worldState);
                ItemDraftHelper.BeginItemDraft(entityHandle, itemDraftHandle, itemDraftData, worldEngine, worldState, assetLibrary, worldStateChanges, true);

                worldStateChanges.Add(new WorldStateChangeItemDraftQuestRewardAvailable(entityHandle, itemDraftHandle, questData, itemDraftData));
            }

            //If this quest is started from an interactable, automatically advance the corresponding NPC if they have another thing waiting
            if (allowAutoAdvanceToNextQuestAction)
            {
                // Uses the quest's endpoint interactable, so a chain continues at the NPC where
                // this quest ended.
                TryAdvanceToNextQuestAction(entityHandle, questData, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            //If the quest we just turned in was tracked, we should try to track another quest to replace it
            if (wasQuestTracked && assetLibrary.GetQuestRegistry().TryGetQuestSetForQuest(questData, out QuestSetData questSet))
            {
                // Choosing a replacement: passive quests search the whole set when it extends
                // passive auto-tracking, otherwise only their section. Non-passive, non-run quests
                // search the set for a main quest. Run-only quests get no replacement.
                if (questData.Passive)
                {
                    if (questSet.ExtendingPassiveAutoTrackingToEntireSet)
                    {
                        TryTrackNextPassiveInSameQuestSet(entityHandle, questData, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                    else
                    {
                        TryTrackNextPassiveInSameQuestSetSection(entityHandle, questData, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
                else if (!questData.RunOnly)
                {
                    TryTrackNextMainQuestInSameQuestSetSection(entityHandle, questData, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }

            // Mark Quest for persistence on disconnect if solo and for recovery if multiplayer
            questDB.SetQuestActiveStateChangeCounter(entityHandle, questDB.GetQuestActiveStateChangeCounter(entityHandle) + 1);
            string sourcePlayer = unitCombatDbRo.GetPlayerId(entityHandle);
            worldStateChanges.Add(new WorldStateChangeSetPlayerSaveDebugFlag(sourcePlayer, SaveComponent.Quests_Character));

            // A record save flag is added only when some completion record other than the two
            // fixed excluded guids exists.
            if (IsPlayerRecordChangeExpectedForTurningInQuest(questData))
            {
                worldStateChanges.Add(new WorldStateChangeSetPlayerSaveDebugFlag(sourcePlayer, SaveComponent.PlayerRecord_Character));
            }
        }

        /// <summary>
        /// True when at least one completion record is outside the two fixed guids. An empty list,
        /// or one holding only those two, gives false.
        /// </summary>
        private static bool IsPlayerRecordChangeExpectedForTurningInQuest(QuestData questData)
        {
            if (questData.CompletionPlayerRecords.Count == 0)
            {
                return false;
            }
            foreach (PlayerRecordVariableData completionPlayerRecord in questData.CompletionPlayerRecords)
            {
                if (completionPlayerRecord.Guid != "ayq7tKCu" && completionPlayerRecord.Guid != "QroEDpAf")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns silently for non-passive quests. Otherwise it tracks the first candidate from
        /// the same section through ChangeQuestTracking, which can still refuse at the tracking
        /// limit.
        /// </summary>
        private static void TryTrackNextPassiveInSameQuestSetSection(EntityHandle entityHandle, QuestData questData, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (!questData.Passive)
            {
                //This function is only for passives, will return silently
                return;
            }

            if (TryFindNextTrackablePassiveInSameQuestSetSection(entityHandle, questData, worldEngine, worldState, assetLibrary, out QuestData newSelection))
            {
                ChangeQuestTracking(entityHandle, newSelection.Guid, true, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Set-wide counterpart of the section search, used when the set extends passive
        /// auto-tracking to all its sections.
        /// </summary>
        private static void TryTrackNextPassiveInSameQuestSet(EntityHandle entityHandle, QuestData questData, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (!questData.Passive)
            {
                //This function is only for passives, will return silently
                return;
            }

            if (TryFindNextTrackablePassiveInSameQuestSet(entityHandle, questData, worldEngine, worldState, assetLibrary, out QuestData newSelection))
            {
                ChangeQuestTracking(entityHandle, newSelection.Guid, true, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Returns silently for passive or run-only quests. Otherwise the first non-passive
        /// candidate in the set is tracked, subject to the tracking limit.
        /// </summary>
        private static void TryTrackNextMainQuestInSameQuestSetSection(EntityHandle entityHandle, QuestData questData, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (questData.Passive || questData.RunOnly)
            {
                //This function is only for mains, will return silently
                return;
            }

            if (TryFindNextTrackableMainQuestInSameQuestSet(entityHandle, questData, worldEngine, worldState, assetLibrary, out QuestData newSelection))
            {
                ChangeQuestTracking(entityHandle, newSelection.Guid, true, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Walks every section of the quest's set in authored order and returns the first
        /// non-passive quest that can be tracked and is not already tracked. Returns false with a
        /// null result when none is found or the quest has no set.
        /// </summary>
        private static bool TryFindNextTrackableMainQuestInSameQuestSet(EntityHandle entityHandle, QuestData questData, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary, out QuestData result)
        {
            result = null;

            if (!assetLibrary.GetQuestRegistry().TryGetQuestSetForQuest(questData, out QuestSetData questSetData))
            {
                return false;
            }

            foreach (QuestSetSection questSetSection in questSetData.Sections)
            {
                foreach (QuestData checkingQuestData in questSetSection.Quests)
                {
                    if (!checkingQuestData.Passive && IsQuestCandidateForAutoTracking(entityHandle, checkingQuestData, worldEngineRo, worldStateRo, assetLibrary))
                    {
                        result = checkingQuestData;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same walk as the main-quest search, but keeps only passive quests.
        /// </summary>
        public static bool TryFindNextTrackablePassiveInSameQuestSet(EntityHandle entityHandle, QuestData questData, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary, out QuestData result)
        {
            result = null;

            if (!assetLibrary.GetQuestRegistry().TryGetQuestSetForQuest(questData, out QuestSetData questSetData))
            {
                return false;
            }

            foreach (QuestSetSection questSetSection in questSetData.Sections)
            {
                foreach (QuestData checkingQuestData in questSetSection.Quests)
                {
                    if (checkingQuestData.Passive && IsQuestCandidateForAutoTracking(entityHandle, checkingQuestData, worldEngineRo, worldStateRo, assetLibrary))
                    {
                        result = checkingQuestData;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Limited to the quest's own section; returns the first passive candidate in authored
        /// order.
        /// </summary>
        public static bool TryFindNextTrackablePassiveInSameQuestSetSection(EntityHandle entityHandle, QuestData questData, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary, out QuestData result)
        {
            result = null;

            if (!assetLibrary.GetQuestRegistry().TryGetQuestSetSectionForQuest(questData, out QuestSetSection questSetSection))
            {
                return false;
            }

            foreach (QuestData checkingQuestData in questSetSection.Quests)
            {
                if (checkingQuestData.Passive && IsQuestCandidateForAutoTracking(entityHandle, checkingQuestData, worldEngineRo, worldStateRo, assetLibrary))
                {
                    result = checkingQuestData;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Requires the owning set and section to exist and be unlocked. The quest itself must be
        /// trackable, unfinished, unlocked and visible per ShouldQuestShowInUI. The tracking limit
        /// is left to ChangeQuestTracking.
        /// </summary>
        public static bool CanQuestBeTracked(EntityHandle entityHandle, QuestData questData, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            if (!assetLibrary.GetQuestRegistry().TryGetQuestSetForQuest(questData, out QuestSetData owningSet))
            {
                return false;
            }

            if (!assetLibrary.GetQuestRegistry().TryGetQuestSetSectionForQuest(questData, out QuestSetSection owningSection))
            {
                return false;
            }

            //Check conditions necessary for this quest
            if (!AreAllQuestRecordConditionsMet(entityHandle, owningSet.UnlockConditions, worldEngineRo, worldStateRo, assetLibrary))
            {
                return false;
            }
            if (!AreAllQuestRecordConditionsMet(entityHandle, owningSection.UnlockConditions, worldEngineRo, worldStateRo, assetLibrary))
            {
                return false;
            }

            //check its own requirements
            return !questData.Untrackable
                && !QuestFinished(entityHandle, questData, worldEngineRo, worldStateRo, assetLibrary)
                && IsQuestUnlocked(entityHandle, questData, worldEngineRo, worldStateRo, assetLibrary)
                && ShouldQuestShowInUI(entityHandle, questData, worldEngineRo, worldStateRo, assetLibrary);
        }

        /// <summary>
        /// Adds a not-already-tracked check, so the search moves to the next quest instead of
        /// picking one already in the tracker.
        /// </summary>
        private static bool IsQuestCandidateForAutoTracking(EntityHandle entityHandle, QuestData questData, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            return CanQuestBeTracked(entityHandle, questData, worldEngineRo, worldStateRo, assetLibrary) && !worldStateRo.GetQuestDBRo().GetIsQuestTracked(entityHandle, questData.Guid);
        }

        /// <summary>
        /// After a start or turn-in of a non-passive, non-auto-complete quest, this looks up the
        /// quest's endpoint interactable in this world. If that interactable has a non-passive
        /// quest ready to accept which does not ignore auto-accept, a change is emitted asking to
        /// start that quest's dialogue.
        /// </summary>
        private static void TryAdvanceToNextQuestAction(EntityHandle entityHandle, QuestData previousQuest, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            InteractableDB.IReadonly interactableDb = worldState.GetInteractableDBRo();
            QuestDB.IReadonly questDB = worldState.GetQuestDBRo();
            ScriptableObjectDB.IReadonly scriptableObjectDB = worldState.GetScriptableObjectDBRo();

            if (previousQuest.Passive || previousQuest.AutoComplete)
            {
                return;
            }

            //Find the NPC where this quest ends
            EntityHandle endpointNpc = interactableDb.FindInteractableWithSOGuid(previousQuest.InteractableEndpoint.Guid);

            // Nothing happens when the endpoint interactable is absent from the current world.
            if (endpointNpc.IsInvalid) return;
            // includePassive is false, so passive quests do not trigger a follow-up dialogue.
            QuestData questReadyToAccept = QuestReadyToAccept(entityHandle, endpointNpc, questDB, scriptableObjectDB, worldEngine, worldState, assetLibrary, false);
            if (questReadyToAccept != null)
            {
                // Quests that ignore auto-accept still count as ready, but no dialogue is queued
                // for them.
                if (!questReadyToAccept.IgnoreAutoAccept)
                {
                    worldStateChanges.Add(new WorldStateChangeTriggerStartDialogueForQuest(endpointNpc, entityHandle, questReadyToAccept, true, worldEngine.CreateWscId(typeof(WorldStateChangeTriggerStartDialogueForQuest))));
                }
            }
        }
        #endregion

        /// <summary>
        /// For every sub-objective of every objective, not only the current one, that required
        /// collecting an item with resolvable loot, this removes that item from the inventory on
        /// turn-in.
        /// </summary>
        private static void TurnInQuest_RemoveQuestSpecificItemsIfNecessary(EntityHandle entityHandle, string questDataGuid, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges, SharedDataLoader.AssetLibrary assetLibrary)
        {
            if (!assetLibrary.TryGetData(questDataGuid, out QuestData questData, true))
            {
                Log.Error(LogGroups.Gameplay, "Could not find quest " + questDataGuid);
                return;
            }
            foreach (QuestObjectiveData objective in questData.Objectives)
            {
                foreach (QuestSubObjectiveData subObjectiveData in objective.SubObjectives)
                {
                    // Only sub-objectives flagged as requiring item collection, with loot data
                    // that resolves, lead to a removal.
                    if (subObjectiveData.ItemData.RequiresItemCollection && subObjectiveData.ItemData.LootData != null && subObjectiveData.ItemData.LootData.TryGetLoot(out IItemable lootedItemData, out Type lootedType))
                    {
                        //remove
                        InventoryDBHelper.RemoveInventoryItem(entityHandle, lootedItemData.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
            }
        }
        #region CheatCommandHelpers
        /// <summary>
        /// Sets a sub-objective's stored progress to an absolute value rather than adding to it.
        /// The value is clamped to 0..required for the current max player count. Example: required
        /// 5 and amount 7 store 5, and from a previous 3 the delta is 2. Passive quests are
        /// auto-started first, item cleanup runs, a quest-updated change goes out only for positive
        /// deltas, and auto-complete quests are turned in when possible.
        /// </summary>
        public static void UpdateQuestProgressCommand(EntityHandle entityHandle, string questDataGuid, QuestObjectiveData objective, QuestSubObjectiveData subObjectiveData, int amount, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            using (var sample = new ProfilingUtils.Sample("QuestHelper.UpdateQuestProgressCommand", ""))
            {
                if (!assetLibrary.TryGetData(questDataGuid, out QuestData questData, true))
                {
                    Log.Error(LogGroups.Gameplay, "Trying to update quest progress for an invalid quest. Quest-" + questDataGuid + " SubObjective-" + subObjectiveData.Id);
                    return;
                }

                // CheckForPreviousProgress/Auto Start Passive Quests
                if (questData.Passive && !worldState.GetQuestDB().IsQuestActive(entityHandle, questData.Guid) && CanAcceptQuest(entityHandle, questData, worldEngine, worldState, assetLibrary))
                {
                    // An inactive passive quest is started first so there is a state to write to.
                    // StartQuest's own progress passes may already change the stored value.
                    StartQuest(entityHandle, questData.Guid, true, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                // Fetched after the possible start, so a freshly started passive quest is found.
                QuestState questState = worldState.GetQuestDB().FindQuestState(entityHandle, questDataGuid);
                if (questState != null)
                {
                    int maxPlayerCount = worldState.GetWorldGenerationDBRo().GetMaxPlayerCount();
                    int subObjectiveMaxAmount = subObjectiveData.GetRequiredProgressForPlayerCount(maxPlayerCount);

                    // Math.Clamp throws if the required amount is negative.
                    amount = Math.Clamp(amount, 0, subObjectiveMaxAmount);

                    int previousSubObjectiveProgress = questState.FindAbsoluteProgressForSubObjective(subObjectiveData.Id);

                    // Written before the item cleanup, which reads stored progress to decide
                    // whether the sub-objective is complete.
                    questState.SetSubObjectiveProgress(subObjectiveData.Id, amount);

                    // A zero or negative delta still stores the new value but emits no
                    // quest-updated change.
                    int delta = amount - previousSubObjectiveProgress;

                    // Removes the sub-objective's configured item once stored progress reaches its
                    // requirement.
                    UpdateQuestProgressCommand_RemoveQuestSpecificItemsIfNecessary(entityHandle, questDataGuid, subObjectiveData.Id, worldEngine, worldState, worldStateChanges, assetLibrary);

                    if (delta > 0)
                    {
                        // For composite objectives the change reports summed progress against the
                        // objective-level requirement instead of this sub-objective's numbers.
                        // Example: sub-objectives at 2 and 4 with a requirement of 10 report 6 of
                        // 10.
                        if (questState != null && objective.IsCompositeObjective)
                        {
                            subObjectiveMaxAmount = objective.GetCompositeObjectiveRequiredProgressForPlayerCount(maxPlayerCount);
                            amount = GetTotalProgressForCompositeObjective(entityHandle, questState, objective);
                        }

                        //only send when there's a change to report
                        worldStateChanges.Add(new WorldStateChangeQuestUpdated(entityHandle, questData, objective, subObjectiveData, delta, amount, subObjectiveMaxAmount, objective.IsCompositeObjective));
                    }
                }
                else
                {
                    // A missing state after the passive auto-start means the quest is inactive and
                    // not passive, or could not be accepted.
                    Log.Error(LogGroups.Gameplay, "Trying to update quest progress for an inactive quest. Quest-" + questDataGuid + " SubObjective-" + subObjectiveData.Id);
                }

                //If the quest is marked to AutoComplete, always try to complete it when progress is updated (this will handle free turn-ins as a result of interaction complete, or just quests that you grind away)
                if (questData.AutoComplete && CanTurnInQuest(entityHandle, questData, worldState))
                {
                    // Turn-in may remove the state written above. The record-updated change below
                    // is still sent.
                    TurnInQuest(entityHandle, questData.Guid, true, true, true, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                //If there are other updates influenced by this code path, like PlayerRecord updates, let end clients know that may be happening
                worldStateChanges.Add(new WorldStateChangePlayerRecordUpdated(entityHandle));
            }
        }

        /// <summary>
        /// Stores a blocker's progress as the given absolute value without clamping. It then emits
        /// a record-updated change and a quest-updated change with delta 0 and the final flag true.
        /// The reported maximum is the sub-objective's requirement. Inactive or unknown quests log
        /// an error and change nothing.
        /// </summary>
        public static void UpdateQuestCompletionBlockerProgressCommand(EntityHandle entityHandle, string questDataGuid, QuestObjectiveData objective, QuestSubObjectiveData subObjectiveData, QuestSubObjectiveCompletionBlocker completionBlockerData, int amount, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            QuestState questState = worldState.GetQuestDB().FindQuestState(entityHandle, questDataGuid);

            if (questState != null && assetLibrary.TryGetData(questDataGuid, out QuestData questData))
            {
                questState.SetSubObjectiveBlockerProgress(subObjectiveData.Id, completionBlockerData.Id, amount);

                //If there are other updates influenced by this code path, like PlayerRecord updates, let end clients know that may be happening
                worldStateChanges.Add(new WorldStateChangePlayerRecordUpdated(entityHandle));

                int maxPlayerCount = worldState.GetWorldGenerationDBRo().GetMaxPlayerCount();
                int subObjectiveMaxAmount = subObjectiveData.GetRequiredProgressForPlayerCount(maxPlayerCount);

                worldStateChanges.Add(new WorldStateChangeQuestUpdated(entityHandle, questData, objective, subObjectiveData, 0, amount, subObjectiveMaxAmount, objective.IsCompositeObjective, true));
            }
            else
            {
                Log.Error(LogGroups.Gameplay, "Trying to update quest progress for an inactive quest. Quest-" + questDataGuid + " SubObjective-" + subObjectiveData.Id);
            }
        }

        /// <summary>
        /// Clears the sub-objective's configured item only once its stored progress reaches the
        /// requirement. A missing quest or sub-objective logs an error; a missing item,
        /// unresolvable loot or missing state returns quietly.
        /// </summary>
        private static void UpdateQuestProgressCommand_RemoveQuestSpecificItemsIfNecessary(EntityHandle entityHandle, string questDataGuid, string subObjectiveId, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges, SharedDataLoader.AssetLibrary assetLibrary)
        {
            if (!assetLibrary.TryGetData(questDataGuid, out QuestData questData, true))
            {
                Log.Error(LogGroups.Gameplay, "Could not find quest " + questDataGuid);
                return;
            }
            if (!questData.TryGetSubObjectiveDataWithId(subObjectiveId, out QuestSubObjectiveData subObjectiveData))
            {
                Log.Error(LogGroups.Gameplay, "Could not find quest subobjective. Quest: " + questDataGuid + ", SubObjective:" + subObjectiveId);
                return;
            }
            if (subObjectiveData.ItemToClearUponCompletion == null)
            {
                return;
            }

            if (!subObjectiveData.ItemToClearUponCompletion.TryGetLoot(out IItemable lootedItemData, out Type lootedType))
            {
                return;
            }

            QuestState questState = worldState.GetQuestDB().FindQuestState(entityHandle, questDataGuid);
            if (questState != null)
            {
                int maxPlayerCount = worldState.GetWorldGenerationDBRo().GetMaxPlayerCount();
                int amount = questState.FindAbsoluteProgressForSubObjective(subObjectiveId);
                int subObjectiveMaxAmount = subObjectiveData.GetRequiredProgressForPlayerCount(maxPlayerCount);

                //Only clear the item once the sub-objective is complete
                if (amount >= subObjectiveMaxAmount)
                {
                    InventoryDBHelper.RemoveInventoryItem(entityHandle, lootedItemData.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Applies the lifetime reset to each player entity found in the run.
        /// </summary>
        public static void ClearIncompleteQuestProgressWithLifetimeAllPlayers(QuestSubObjectiveProgressLifetime lifetime, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            using (GenericPools.GetList(out List<EntityHandle> players))
            {
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(worldState.GetUnitCombatDB(), players);

                foreach (EntityHandle player in players)
                {
                    ClearIncompleteQuestProgressWithLifetime(player, lifetime, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// For the current objective of each active quest, this resets sub-objectives whose
        /// progress lifetime equals the given one and resets blocker progress whose blocker
        /// lifetime matches. The Always lifetime is refused with an error. Only current objectives
        /// are touched, so progress stored on other objectives stays.
        /// </summary>
        public static void ClearIncompleteQuestProgressWithLifetime(EntityHandle entityHandle, QuestSubObjectiveProgressLifetime lifetime, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (lifetime == QuestSubObjectiveProgressLifetime.Always)
            {
                Log.Error(LogGroups.Gameplay, $"Trying to reset sub-objective progress for most quests. This is never the right thing to do.");
                return;
            }

            QuestDB questDb = worldState.GetQuestDB();
            using (GenericPools.GetList(out List<string> activeGuids))
            {
                questDb.GetActiveQuests(entityHandle, activeGuids);
                int maxPlayerCount = worldState.GetWorldGenerationDBRo().GetMaxPlayerCount();
                foreach (string checkingQuestGuid in activeGuids)
                {
                    if (assetLibrary.TryGetData(checkingQuestGuid, out QuestData checkingQuestData))
                    {
                        // Only the current objective is examined; earlier finished objectives and
                        // later ones keep their progress.
                        QuestObjectiveData currentObjective = CurrentQuestObjective(entityHandle, checkingQuestData, worldState);
                        if (currentObjective != null)
                        {
                            foreach (var subObjective in currentObjective.SubObjectives)
                            {
                                if (subObjective.ProgressLifetime == lifetime)
                                {
                                    int currentSubObjectiveProgress = questDb.FindQuestSubObjectiveProgress(entityHandle, checkingQuestData.Guid, subObjective.Id);
                                    int subObjectiveProgressNeeded = subObjective.GetRequiredProgressForPlayerCount(maxPlayerCount);
                                    // Checked before any reset, so blocker progress on the same
                                    // sub-objective can trigger the progress reset below.
                                    bool wasClearedFromBlocker = questDb.DoesQuestSubObjectiveCompletionBlockerHaveProgress(entityHandle, checkingQuestData.Guid, subObjective.Id);
                                    if (currentObjective.IsCompositeObjective)
                                    {
                                        // For composite objectives the threshold becomes the
                                        // objective total, so a sub-objective at its own maximum
                                        // still counts as incomplete while the objective is
                                        // unfinished. Example: a sub-objective at 3 with a
                                        // composite total of 10 needed is reset.
                                        subObjectiveProgressNeeded = currentObjective.GetCompositeObjectiveRequiredProgressForPlayerCount(maxPlayerCount);
                                    }

                                    // && binds tighter than ||, so this reads as partial progress
                                    // or any blocker progress. A sub-objective at 0, or already
                                    // complete, is kept unless a blocker has progress.
                                    if (currentSubObjectiveProgress > 0 && currentSubObjectiveProgress < subObjectiveProgressNeeded || wasClearedFromBlocker)
                                    {
                                        Log.Info(LogGroups.Gameplay, $"Resetting a sub-objective on quest {checkingQuestData.name} for player {entityHandle} because its progress lifetime of {lifetime} has passed.");
                                        questDb.ResetQuestSubObjectiveProgress(entityHandle, checkingQuestData.Guid, subObjective.Id);
                                        // Reported as a delta of minus the cleared amount, with
                                        // new progress 0.
                                        worldStateChanges.Add(new WorldStateChangeQuestUpdated(entityHandle, checkingQuestData, currentObjective, subObjective, -currentSubObjectiveProgress, 0, subObjective.GetRequiredProgressForPlayerCount(maxPlayerCount), currentObjective.IsCompositeObjective, true));
                                    }
                                }

                                // Blocker progress is reset without first checking whether any
                                // exists, and a change is emitted each time.
                                if (subObjective.CompletionBlockerProgressLifetime == lifetime)
                                {
                                    questDb.ResetQuestSubObjectiveBlockerProgress(entityHandle, checkingQuestData.Guid, subObjective.Id);
                                    worldStateChanges.Add(new WorldStateChangeQuestUpdated(entityHandle, checkingQuestData, currentObjective, subObjective, 0, 0, subObjective.GetRequiredProgressForPlayerCount(maxPlayerCount), currentObjective.IsCompositeObjective, true));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each player, treats every lifetime except Always as transient. Partial progress on
        /// plain current objectives is reset, as is any positive progress on composite objectives.
        /// Blocker progress is cleared for every current sub-objective. No quest-updated changes
        /// are emitted here.
        /// </summary>
        public static void ClearIncompleteQuestProgressAllTransientLifetimes(EntityHandle entityHandle, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            QuestDB questDb = worldState.GetQuestDB();
            using (GenericPools.GetList(out List<string> activeGuids))
            {
                questDb.GetActiveQuests(entityHandle, activeGuids);
                int maxPlayerCount = worldState.GetWorldGenerationDBRo().GetMaxPlayerCount();
                foreach (string checkingQuestGuid in activeGuids)
                {
                    if (assetLibrary.TryGetData(checkingQuestGuid, out QuestData checkingQuestData))
                    {
                        QuestObjectiveData currentObjective = CurrentQuestObjective(entityHandle, checkingQuestData, worldState);
                        if (currentObjective != null)
                        {
                            foreach (var subObjective in currentObjective.SubObjectives)
                            {
                                if (subObjective.ProgressLifetime != QuestSubObjectiveProgressLifetime.Always)
                                {
                                    int currentSubObjectiveProgress = questDb.FindQuestSubObjectiveProgress(entityHandle, checkingQuestData.Guid, subObjective.Id);
                                    int subObjectiveProgressNeeded = subObjective.GetRequiredProgressForPlayerCount(maxPlayerCount);
                                    // Example: with 4 required, progress 4 on a plain objective is
                                    // kept, while on a composite objective any positive progress
                                    // is reset.
                                    if (currentSubObjectiveProgress > 0 && (currentSubObjectiveProgress < subObjectiveProgressNeeded || currentObjective.IsCompositeObjective))
                                    {
                                        Log.Info(LogGroups.Gameplay, $"Resetting a sub-objective on quest {checkingQuestData.name} for player {entityHandle} because its progress lifetime of {subObjective.ProgressLifetime} has passed.");
                                        questDb.ResetQuestSubObjectiveProgress(entityHandle, checkingQuestData.Guid, subObjective.Id);
                                    }
                                }
                                //Always clear the completion blockers' lifetime
                                questDb.ResetQuestSubObjectiveBlockerProgress(entityHandle, checkingQuestData.Guid, subObjective.Id);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Quest Indicators (Client)

        /// <summary>
        /// Returns true if the player can turn a quest in here, accept a quest from here, or has an
        /// active quest waiting on this interactable. activeQuests and the waiting list come from
        /// the caller, so they reflect whenever the caller built them. Map-choice quests are not
        /// checked.
        /// </summary>
        public static bool AnyQuestActionAvailable(EntityHandle playerHandle, EntityHandle interactableHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, InteractableDB.IReadonly interactableDbRo, QuestDB.IReadonly questDbRo, List<QuestData> activeQuests, List<InteractableData> interactablesWaitingForQuestInteraction, SharedDataLoader.AssetLibrary assetLibrary)
        {
            string dataGuid = interactableDbRo.GetInteractableDataGuid(interactableHandle);


            if (!assetLibrary.TryGetData(dataGuid, out InteractableData interactableData))
            {
                return false;
            }

            foreach (var questData in activeQuests)
            {
                // Uses the caller's active list rather than QuestDB, so season and task quests
                // passed in are considered too.
                if (CanTurnInQuest(playerHandle, questData, worldStateRo) && questData.InteractableEndpoint.Guid == dataGuid)
                {
                    return true;
                }
            }

            using (GenericPools.GetList(out List<QuestData> activeQuestsGivenByInteractable))
            {
                CollectQuestsGivenFromInteractable(interactableData, assetLibrary, activeQuestsGivenByInteractable);
                foreach (var questData in activeQuestsGivenByInteractable)
                {
                    // Includes the rolled-quest rule, so only this player's rolled run quest
                    // counts among run-only offers.
                    if (CanAcceptQuestFromInteractable(playerHandle, interactableHandle, questData, worldEngineRo, worldStateRo, assetLibrary))
                    {
                        return true;
                    }
                }

                // Matched by interactable data guid, so any entity sharing that data counts.
                if (interactablesWaitingForQuestInteraction.Find(i => i.Guid == dataGuid) != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Forgets the run's started-quest list, so repeatable and run-only quests can be accepted
        /// again.
        /// </summary>
        public static void ClearRepeatableQuestsStartedInCurrentRun(EntityHandle playerHandle, QuestDB questDb, WorldStateChanges worldStateChanges)
        {
            questDb.ClearQuestsStartedInCurrentRun(playerHandle);
        }

        /// <summary>
        /// Looks through other run players for one who already rolled a run-only quest at this
        /// interactable that is also in this player's available list. The first such quest is used,
        /// so those players get the same run quest.
        /// </summary>
        private static bool TryMatchRunOnlyQuestWithOtherPlayers(EntityHandle playerHandle, EntityHandle interactableHandle, List<QuestData> availableQuests, QuestDB.IReadonly questDbRo, UnitCombatDB.IReadonly unitCombatDbRo, SharedDataLoader.AssetLibrary assetLibrary, out QuestData result)
        {
            using (GenericPools.GetList(out List<EntityHandle> otherPlayers))
            {
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDbRo, otherPlayers);

                foreach (EntityHandle otherPlayer in otherPlayers)
                {
                    if (otherPlayer != playerHandle)
                    {
                        // Another player's roll is reused only when this player could accept that
                        // quest here too.
                        if (questDbRo.TryGetRolledRunOnlyQuestForInteractable(otherPlayer, interactableHandle, out string rolledGuid) && assetLibrary.TryGetData(rolledGuid, out QuestData otherPlayerQuest) && availableQuests.Contains(otherPlayerQuest))
                        {
                            result = otherPlayerQuest;
                            return true;
                        }
                    }
                }
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Rolls one run-only quest for this player and interactable. Interactables that do not
        /// roll, or that already hold a roll for this player, return early. Candidates are run-only
        /// quests this player can accept here. A matching roll from another player is preferred;
        /// otherwise one is picked with the player's personal RNG. The choice is stored in QuestDB
        /// and enforced later by CanAcceptQuestFromInteractable.
        /// </summary>
        public static void RollRandomRunOnlyQuestIfNecessary(EntityHandle playerHandle, EntityHandle interactableHandle, WorldEngine.IReadonly worldEngineRo, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            InteractableDB.IReadonly interactableDbRo = worldState.GetInteractableDBRo();
            QuestDB questDb = worldState.GetQuestDB();
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
            string dataGuid = interactableDbRo.GetInteractableDataGuid(interactableHandle);


            if (!assetLibrary.TryGetData(dataGuid, out InteractableData interactableData))
            {
                Log.Error(LogGroups.Gameplay, $"Could not find interactable data. PlayerHandle:{playerHandle}-InteractableHandle:{interactableHandle}-DataGuid:{dataGuid}");
                return;
            }
            if (!interactableData.RollRandomRunOnlyQuest)
            {
                return;
            }

            //Already rolled for this interactable
            if (questDb.TryGetRolledRunOnlyQuestForInteractable(playerHandle, interactableHandle, out string _))
            {
                return;
            }

            using (GenericPools.GetList(out List<QuestData> quests))
            {
                CollectQuestsGivenFromInteractable(interactableData, assetLibrary, quests);
                using (GenericPools.GetList(out List<QuestData> availableQuests))
                {
                    foreach (QuestData quest in quests)
                    {
                        if (quest.RunOnly)
                        {
                            // At this point there is no roll for this player, so the rolled-guid
                            // rule in the acceptance check does not filter candidates.
                            if (CanAcceptQuestFromInteractable(playerHandle, interactableHandle, quest, worldEngineRo, worldState, assetLibrary))
                            {
                                availableQuests.Add(quest);
                            }
                        }
                    }

                    // With no candidates nothing is stored, so a later call can roll again.
                    if (availableQuests.Count == 0) return;

                    // The personal seed call runs before the match check, so it happens even when
                    // another player's roll is reused.
                    RNG personalRng = new RNG(unitCombatDb.IncrementPersonalRngSeed(playerHandle));
                    QuestData selection = null;

                    //Check if someone else knows what quest they ought to receive from this interactable
                    if (!TryMatchRunOnlyQuestWithOtherPlayers(playerHandle, interactableHandle, availableQuests, questDb, unitCombatDb, assetLibrary, out selection))
                    {
                        //If we don't find a match, choose one from our list, which will be unique to this player
                        selection = availableQuests.RandomElement(personalRng, out _);
                    }

                    // Either branch sets selection. RandomElement only runs on a non-empty list,
                    // which the early return above guarantees.
                    questDb.AddRolledRunOnlyQuestForInteractable(playerHandle, interactableHandle, selection.Guid);
                }
            }
        }
        #endregion

        #region Quest Set Queries
        /// <summary>
        /// A locked set is not complete. With checkStoryProgression and a non-empty story condition
        /// list, only those conditions decide. Otherwise each section must be unlocked, and every
        /// quest visible in the UI must be finished, or, for run-only sets, merely not active.
        /// Quests hidden from the UI are ignored.
        /// </summary>
        public static bool IsQuestSetComplete(EntityHandle playerHandle, QuestSetData questSetData, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary, bool checkStoryProgression = false)
        {
            QuestDB.IReadonly questDbRo = worldStateRo.GetQuestDBRo();

            //Do a check to see if the quest set is unlocked or not, which can impact if we should even show the quest or not.
            if (!AreAllQuestRecordConditionsMet(playerHandle, questSetData.UnlockConditions, worldEngineRo, worldStateRo, assetLibrary))
            {
                return false; //quests can't be done if the set is locked
            }

            //Story progression
            if (checkStoryProgression)
            {
                // A null or empty story list falls through to the section-by-section check below.
                if (questSetData.StoryProgressionCompleteConditions != null && questSetData.StoryProgressionCompleteConditions.Count > 0)
                {
                    return AreAllQuestRecordConditionsMet(playerHandle, questSetData.StoryProgressionCompleteConditions, worldEngineRo, worldStateRo, assetLibrary);
                }
            }

            //Default implementation - for passives and tasks, having no remaining sections counts, but for runs, you just need the section to mark its quests as having already been completed once.
            bool isRunOnly = questSetData.Category == QuestSetCategory.RunOnly;
            // Sections are checked in order, and the first locked section or unfinished visible
            // quest returns false.
            foreach (QuestSetSection questSetSection in questSetData.Sections)
            {
                //if the section is still locked, it hasn't been "completed" in any way, return false
                if (!AreAllQuestRecordConditionsMet(playerHandle, questSetSection.UnlockConditions, worldEngineRo, worldStateRo, assetLibrary))
                {
                    return false;
                }

                //check all the quests in the section, if any aren't completed, we're done
                foreach (QuestData checkQuest in questSetSection.Quests)
                {
                    // Hidden quests do not hold a set back, so a section whose quests are all
                    // hidden counts as done once it is unlocked.
                    if (ShouldQuestShowInUI(playerHandle, checkQuest, worldEngineRo, worldStateRo, assetLibrary))
                    {
                        // Run-only sets only need quests to be not active, so a run quest that was
                        // never started also passes.
                        if (!isRunOnly && !QuestFinished(playerHandle, checkQuest, worldEngineRo, worldStateRo, assetLibrary))
                        {
                            return false;
                        }
                        else if (isRunOnly && questDbRo.IsQuestActive(playerHandle, checkQuest.Guid))
                        {
                            //Run Only quests are marked as "complete" if quests in that section was hit at least once (have left the active state)
                            return false;
                        }
                    }
                }
            }

            //all sections and all quests are done, our work here is actually complete!
            return true;
        }
        #endregion
        #region Quest State Changes
        /// <summary>
        /// Consumes the should-eval flag set by mutators, then updates each interactable's state
        /// for this player in priority order: ready for turn-in, then quest available to accept,
        /// then waiting on a quest interaction. Each pass marks the interactables it handled so
        /// later passes skip them. Every interactable left unmarked gets the unavailable
        /// transition. A missing player entry or a cleared flag means no work.
        /// </summary>
        public static void EvaluateQuestStateChanges(EntityHandle playerEntHandle, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            using (var sample = new ProfilingUtils.Sample("QuestHelper.EvaluateQuestStateChanges", ""))
            {
                QuestDB questDB = worldState.GetQuestDB();
                InteractableDB.IReadonly interactableDbRo = worldState.GetInteractableDBRo();
                ScriptableObjectDB.IReadonly scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
                PlayerRecordDBV2 playerRecordDb = worldState.GetPlayerRecordDB();

                using (GenericPools.GetList(out List<QuestData> activeQuests))
                using (GenericPools.GetHashSet(out HashSet<EntityHandle> modifiedNpcs))
                {
                    
                    // Entities without a QuestDB entry have nothing to evaluate.
                    if (!questDB.GetHasEntity(playerEntHandle))
                    {
                        return;
                    }

                    if (!questDB.ShouldEvalQuestChanges(playerEntHandle))
                    {
                        return;
                    }

                    // Cleared before evaluating, so any flag set while this pass runs survives for
                    // the next evaluation.
                    questDB.ClearShouldEvalQuestChanges(playerEntHandle);

                    //Check for NPCs that are ready to do something
                    GetQuestDataForAllActiveQuests(playerEntHandle, questDB, worldEngine, worldState, assetLibrary, activeQuests, null, false);

                    //If quests is ready for turn in we update npc status here.
                    foreach (EntityHandle interactableEntityHandle in interactableDbRo.GetInteractables())
                    {
                        // Turn-in readiness takes priority; an interactable marked here is skipped
                        // by the later passes.
                        if (QuestReadyToTurnIn(playerEntHandle, interactableEntityHandle, worldState, assetLibrary) != null)
                        {
                            // Each transition first drops this player's rolled dialogue event for
                            // that interactable.
                            playerRecordDb.RemoveRolledDialogueEvent(playerEntHandle, interactableEntityHandle);
                            InteractableHelper.DoTransition(interactableEntityHandle, playerEntHandle, InteractionStateTransitionTrigger.QuestCanBeTurnedIn, worldEngine, worldState, assetLibrary, worldStateChanges);
                            modifiedNpcs.Add(interactableEntityHandle);
                        }
                    }
                    foreach (EntityHandle interactableEntityHandle in interactableDbRo.GetInteractables())
                    {
                        if (modifiedNpcs.Contains(interactableEntityHandle))
                        {
                            continue;
                        }

                        // Called with its defaults, so passive quests count as available here.
                        if (QuestReadyToAccept(playerEntHandle, interactableEntityHandle, questDB, scriptableObjectDbRo, worldEngine, worldState, assetLibrary) != null)
                        {
                            playerRecordDb.RemoveRolledDialogueEvent(playerEntHandle, interactableEntityHandle);
                            InteractableHelper.DoTransition(interactableEntityHandle, playerEntHandle, InteractionStateTransitionTrigger.QuestAvailable, worldEngine, worldState, assetLibrary, worldStateChanges);
                            modifiedNpcs.Add(interactableEntityHandle);
                        }
                    }

                    using (GenericPools.GetList(out List<InteractableData> interactablesWaitingForQuestInteraction))
                    {
                        //Collect the interactables that active quests are waiting on
                        GetInteractableDataForActiveQuestsRequiringInteraction(playerEntHandle, activeQuests, questDB, worldEngine, worldState, assetLibrary, interactablesWaitingForQuestInteraction);
                        
                        // The waiting list comes from the active quests gathered above, including
                        // season and task quests.
                        foreach (EntityHandle interactableEntityHandle in interactableDbRo.GetInteractables())
                        {
                            if (!modifiedNpcs.Contains(interactableEntityHandle))
                            {
                                string dataGuid = interactableDbRo.GetInteractableDataGuid(interactableEntityHandle);
                                if (interactablesWaitingForQuestInteraction.Find(i => i.Guid == dataGuid) != null)
                                {
                                    playerRecordDb.RemoveRolledDialogueEvent(playerEntHandle, interactableEntityHandle);
                                    InteractableHelper.DoTransition(interactableEntityHandle, playerEntHandle, InteractionStateTransitionTrigger.QuestAvailable, worldEngine, worldState, assetLibrary, worldStateChanges);
                                    modifiedNpcs.Add(interactableEntityHandle);
                                }
                            }
                        }

                        //Check for any NPCs that were modified before, but might need to have their interaction indicator removed
                        foreach (EntityHandle interactableEntityHandle in interactableDbRo.GetInteractables())
                        {
                            if (!modifiedNpcs.Contains(interactableEntityHandle))
                            {
                                // Unmarked interactables receive the unavailable trigger on every
                                // evaluation, which also clears indicators left over from an
                                // earlier pass.
                                InteractableHelper.DoTransition(interactableEntityHandle, playerEntHandle, InteractionStateTransitionTrigger.QuestActionUnavailable, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region ShowInUI
        /// <summary>
        /// Visibility filters, in order. Unhide conditions must all pass. HideIfLocked hides a
        /// quest whose unlock conditions fail. HideIfCompleted hides a finished quest. Repeatables
        /// show only while active. Dailies show while active or finished. ShowHiddenIfNoProgress
        /// additionally needs the quest finished or some sub-objective progress above 0. Anything
        /// surviving these filters is shown.
        /// </summary>
        public static bool ShouldQuestShowInUI(EntityHandle playerEntityHandle, QuestData questData, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            using (var sample = new ProfilingUtils.Sample("QuestHelper.ShouldQuestShowInUI", ""))
            {
                QuestDB.IReadonly questDbRo = worldStateRo.GetQuestDBRo();

                //First check for any unhiding conditions we're all missing before moving on to checking for going from visible to hidden
                if (!AreAllQuestRecordConditionsMet(playerEntityHandle, questData.UnhideConditions, worldEngineRo, worldStateRo, assetLibrary))
                {
                    return false; // unhiding conditions must be met first no matter what
                }

                /*
                 * Further filter quests on locked/completion status
                 */
                bool isLocked = AreAllQuestRecordConditionsMet(playerEntityHandle, questData.UnlockConditions, worldEngineRo, worldStateRo, assetLibrary);
                // isLocked holds whether all unlock conditions pass, so the quest hides here when
                // HideIfLocked is set and they do not.
                if (questData.HideIfLocked && !isLocked)
                {
                    return false;
                }

                // Computed once and reused by the completed, daily and no-progress checks.
                bool questFinished = QuestFinished(playerEntityHandle, questData, worldEngineRo, worldStateRo, assetLibrary);
                if (questData.HideIfCompleted && questFinished)
                {
                    return false;
                }

                //Handle Repeatable (e.g. seasonal/task) quests
                if (questData.Repeatable && !questDbRo.IsQuestActive(playerEntityHandle, questData.Guid))
                {
                    return false; //Don't show quests that aren't active for Repeatable quests (they can't be accepted, no offline progress, etc)
                }

                if (questData.Daily && !questDbRo.IsQuestActive(playerEntityHandle, questData.Guid) && !questFinished)
                {
                    return false; //Don't show dailies quests that aren't active for that day, but there's still some content to do in later refreshes (compared to tasks where once they're turned in for the week, they're done)
                }

                //Finally, check if we have succeeded at everything else and were in the middle of things
                if (questData.ShowHiddenIfNoProgress)
                {
                    if (questFinished)
                    {
                        return true;
                    }

                    // Without a state there is no stored progress, so an unfinished quest stays
                    // hidden.
                    QuestState questState = questDbRo.FindQuestState(playerEntityHandle, questData.Guid);
                    if (questState == null)
                    {
                        return false;
                    }

                    //If any progress has happened towards this data's individual subobjectives, we're ready to show
                    foreach (var subObjectiveProgress in questState.GetAllSubObjectiveProgress())
                    {
                        // Progress on any sub-objective stored in the state counts, not only the
                        // current objective's.
                        if (subObjectiveProgress.GetAbsoluteProgress() > 0)
                        {
                            return true;
                        }
                    }

                    //Otherwise the quest has no bits of progress done, it should - therefore - remain hidden (e.g. secret quests).
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// This functon checks all possible conditions in the quest set/section this quest belongs to.
        /// It does not check the quest's own conditions or require quest specific conditions, so it shouldn't be used for prompting individual quest log entries
        /// </summary>
        public static bool ShouldOwningQuestSetAndSectionFullyShowInUI(EntityHandle playerEntityHandle, QuestData questData, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            //Check to see who owns this quest, which states we should check over
            if (!assetLibrary.GetQuestRegistry().TryGetQuestSetForQuest(questData, out QuestSetData questSet) ||
                !assetLibrary.GetQuestRegistry().TryGetQuestSetSectionForQuest(questData, out QuestSetSection questSetSection))
            {
                // A quest outside any registered set or section is treated as not shown.
                return false;
            }

            //Check their conditions individually, spare the normal flow of unlock/hide checks by operating on the set's data instead of the quest's
            //Order doesn't matter, this is a flat yes/no check for everything
            return AreAllQuestRecordConditionsMet(playerEntityHandle, questSet.UnlockConditions, worldEngineRo, worldStateRo, assetLibrary) &&
                AreAllQuestRecordConditionsMet(playerEntityHandle, questSet.UnhideConditions, worldEngineRo, worldStateRo, assetLibrary) &&
                AreAllQuestRecordConditionsMet(playerEntityHandle, questSetSection.UnlockConditions, worldEngineRo, worldStateRo, assetLibrary) &&
                AreAllQuestRecordConditionsMet(playerEntityHandle, questSetSection.UnhideConditions, worldEngineRo, worldStateRo, assetLibrary);
        }

        /// <summary>
        /// Regular quests use the verbose view. Passive and run-only quests use it only when some
        /// non-composite objective has more than one sub-objective; composite objectives do not
        /// qualify.
        /// </summary>
        public static bool ShouldQuestUseVerboseViewInUI(QuestData questData)
        {
            //Run & Passive only quests cannot use the verbose view
            if (!questData.Passive && !questData.RunOnly)
            {
                return true;
            }

            //check to make sure this quest isn't using the verbose flow because of how many nodes it has
            foreach (QuestObjectiveData questObjective in questData.Objectives)
            {
                if (!questObjective.IsCompositeObjective && questObjective.SubObjectives.Count > 1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears results and returns empty when the logbook condition fails. It then walks every
        /// active container, set and section, skipping any whose unlock or unhide conditions fail.
        /// Quests that ShouldQuestShowInUI accepts are added unless their QuestType is RunOnly.
        /// Using a HashSet drops a quest listed in several sections.
        /// </summary>
        public static void GetAllQuestsWhichShowInQuestLog(EntityHandle playerHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary, HashSet<QuestData> results)
        {
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            results.Clear();

            PlayerRecordCondition logbookUnlockCondition = globalGameData.GetLogbookUnlockCondition();
            // With no logbook condition configured, the log is available.
            if (logbookUnlockCondition != null)
            {
                if (!PlayerRecordQuerySystem.MakeConditionQuery(playerHandle, logbookUnlockCondition, worldEngineRo, worldStateRo, assetLibrary))
                {
                    return;
                }
            }

            foreach (QuestSetContainerData questRegistryContainer in globalGameData.GetActiveQuestSetContainers())
            {
                foreach (QuestSetData questSetData in questRegistryContainer.QuestSetDatas)
                {
                    //Skip over any quests in QuestSet/QuestSetSections that are hidden or locked
                    if (!AreAllQuestRecordConditionsMet(playerHandle, questSetData.UnlockConditions, worldEngineRo, worldStateRo, assetLibrary) ||
                        !AreAllQuestRecordConditionsMet(playerHandle, questSetData.UnhideConditions, worldEngineRo, worldStateRo, assetLibrary))
                    {
                        continue;
                    }
                    foreach (QuestSetSection questSetSection in questSetData.Sections)
                    {
                        if (!AreAllQuestRecordConditionsMet(playerHandle, questSetSection.UnlockConditions, worldEngineRo, worldStateRo, assetLibrary) ||
                        !AreAllQuestRecordConditionsMet(playerHandle, questSetSection.UnhideConditions, worldEngineRo, worldStateRo, assetLibrary))
                        {
                            continue;
                        }

                        foreach (QuestData questData in questSetSection.Quests)
                        {
                            if (ShouldQuestShowInUI(playerHandle, questData, worldEngineRo, worldStateRo, assetLibrary))
                            {
                                // Run-only quests are filtered by QuestType after the visibility
                                // check.
                                if (questData.QuestType != QuestType.RunOnly)
                                {
                                    results.Add(questData);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A quest counts as a milestone when its owning set has ContainsMilestones set. Quests
        /// with no registered set are not milestones.
        /// </summary>
        public static bool IsMilestoneQuest(QuestData questData, SharedDataLoader.AssetLibrary assetLibrary)
        {
            using (GenericPools.GetList(out List<QuestData> questDatas))
            {
                //Look through all of the main quest sets and sections until we find a match, this is because the game assumes any quest can be extensible later.
                if (assetLibrary.GetQuestRegistry().TryGetQuestSetForQuest(questData, out QuestSetData questSetData) && questSetData.ContainsMilestones)
                {
                    return true;
                }

                return false;
            }
        }
        #endregion
        #region Cheat Commands
        /// <summary>
        /// Applies a cheat bundle depth-first. Nested bundles come first. Then listed sets are
        /// unlocked, and whole sets and single quests are resolved by starting and finishing them.
        /// Listed records are then updated, others zeroed, and finally every quest is untracked.
        /// DisableQuestRewards only affects the forced turn-ins.
        /// </summary>
        public static void ApplyQuestCheatProgressData(EntityHandle playerHandle, QuestCheatProgressData questCheatProgressData, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            using (GenericPools.GetList(out List<QuestData> quests))
            {
                // Nested bundles are applied before this bundle's own entries, so records they set
                // can unlock what follows.
                foreach (QuestCheatProgressData otherQuestCheatProgressData in questCheatProgressData.OtherQuestCheatProgressDatasToApply)
                {
                    ApplyQuestCheatProgressData(playerHandle, otherQuestCheatProgressData, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                foreach (QuestSetData questSetToOpen in questCheatProgressData.QuestSetsToUnlock)
                {
                    CheatForceSatisfyUnlockConditions(playerHandle, questSetToOpen.UnlockConditions, worldEngine, worldState, assetLibrary, worldStateChanges);
                    CheatForceSatisfyUnlockConditions(playerHandle, questSetToOpen.UnhideConditions, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                foreach (QuestSetData questSetToComplete in questCheatProgressData.QuestSetsToResolve)
                {
                    CheatForceSatisfyUnlockConditions(playerHandle, questSetToComplete.UnlockConditions, worldEngine, worldState, assetLibrary, worldStateChanges);
                    CheatForceSatisfyUnlockConditions(playerHandle, questSetToComplete.UnhideConditions, worldEngine, worldState, assetLibrary, worldStateChanges);
                    foreach (QuestSetSection questSetSectionToComplete in questSetToComplete.Sections)
                    {
                        CheatForceSatisfyUnlockConditions(playerHandle, questSetSectionToComplete.UnlockConditions, worldEngine, worldState, assetLibrary, worldStateChanges);
                        CheatForceSatisfyUnlockConditions(playerHandle, questSetSectionToComplete.UnhideConditions, worldEngine, worldState, assetLibrary, worldStateChanges);
                        foreach (QuestData questToCheat in questSetSectionToComplete.Quests)
                        {
                            CheatForceQuestStartAndFinish(playerHandle, questToCheat, !questCheatProgressData.DisableQuestRewards, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                    }
                }

                foreach (QuestData questToCheat in questCheatProgressData.QuestsToResolve)
                {
                    CheatForceQuestStartAndFinish(playerHandle, questToCheat, !questCheatProgressData.DisableQuestRewards, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                foreach (PlayerRecordVariableData playerRecordVariableToUpdate in questCheatProgressData.PlayerRecordsToUpdate)
                {
                    PlayerRecordHelper.UpdatePlayerRecord(playerHandle, playerRecordVariableToUpdate.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                foreach (PlayerRecordVariableData playerRecordVariableToUnset in questCheatProgressData.PlayerRecordsToUnset)
                {
                    // Unset records are written as 0 directly through SetPlayerRecord rather than
                    // the update path.
                    PlayerRecordHelper.SetPlayerRecord(playerHandle, playerRecordVariableToUnset.Guid, 0, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                // Untracking everything last clears the tracking that the starts and turn-ins
                // above added.
                UntrackAllQuests(playerHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Iterates a separate list of tracked guids, since each ChangeQuestTracking call removes
        /// one entry from QuestDB.
        /// </summary>
        private static void UntrackAllQuests(EntityHandle playerHandle, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            QuestDB questDb = worldState.GetQuestDB();
            using (GenericPools.GetList(out List<string> trackedQuestGuids))
            {
                questDb.GetAllTrackedQuests(playerHandle, trackedQuestGuids);
                foreach (string trackedQuestGuid in trackedQuestGuids)
                {
                    ChangeQuestTracking(playerHandle, trackedQuestGuid, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Satisfies the quest's unlock and unhide records and starts it without auto-advance. It
        /// then sets its objective and dialogue records and turns it in without auto-advance or
        /// unlock notifications. giveQuestRewards controls the reward branch only.
        /// </summary>
        public static void CheatForceQuestStartAndFinish(EntityHandle playerHandle, QuestData questData, bool giveQuestRewards, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            CheatForceSatisfyUnlockConditions(playerHandle, questData.UnlockConditions, worldEngine, worldState, assetLibrary, worldStateChanges);
            CheatForceSatisfyUnlockConditions(playerHandle, questData.UnhideConditions, worldEngine, worldState, assetLibrary, worldStateChanges);
            // StartQuest ignores a quest that is already active, and TurnInQuest still completes
            // it.
            StartQuest(playerHandle, questData.Guid, false, worldEngine, worldState, assetLibrary, worldStateChanges);
            CheatUpdatePlayerRecordsForInternalQuestUpdates(playerHandle, questData, worldEngine, worldState, assetLibrary, worldStateChanges);
            TurnInQuest(playerHandle, questData.Guid, false, false, giveQuestRewards, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Sets only perpetual-lifetime objective records, plus the records and seen record of each
        /// sub-objective's interaction dialogue event. Objectives driven by records of other
        /// lifetimes are not advanced here.
        /// </summary>
        public static void CheatUpdatePlayerRecordsForInternalQuestUpdates(EntityHandle playerHandle, QuestData questData, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            foreach (QuestObjectiveData objective in questData.Objectives)
            {
                foreach (QuestSubObjectiveData subObjectiveData in objective.SubObjectives)
                {
                    if (subObjectiveData.PlayerRecord.Lifetime == PlayerRecordVariableLifetime.Perpetual)
                    {
                        PlayerRecordHelper.UpdatePlayerRecord(playerHandle, subObjectiveData.PlayerRecord.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }

                    if (subObjectiveData.InteractionData.DialogEventToPlayOnInteraction != null)
                    {
                        foreach (PlayerRecordVariableData dialogueRecord in subObjectiveData.InteractionData.DialogEventToPlayOnInteraction.PlayerRecordUpdates)
                        {
                            PlayerRecordHelper.UpdatePlayerRecord(playerHandle, dialogueRecord.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }

                        // The dialogue's seen record is set after its own record updates.
                        PlayerRecordHelper.UpdatePlayerRecord(playerHandle, subObjectiveData.InteractionData.DialogEventToPlayOnInteraction.EventSeenPlayerRecord.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
            }
        }

        /// <summary>
        /// Sets each condition's record through UpdatePlayerRecord. Whether that satisfies the
        /// condition depends on what the condition compares against.
        /// </summary>
        public static void CheatForceSatisfyUnlockConditions(EntityHandle playerHandle, IEnumerable<QuestUnlockCondition> unlockConditions, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            foreach (QuestUnlockCondition condition in unlockConditions)
            {
                foreach (PlayerRecordCondition playerRecordCondition in condition.RequiredPlayerRecordConditions)
                {
                    PlayerRecordHelper.UpdatePlayerRecord(playerHandle, playerRecordCondition.PlayerRecordVariable.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Read-only preview of the update path. It returns true when some sub-objective of the
        /// current objective is driven by this record, its requirements pass, no completion blocker
        /// is true, and its progress is still below the player-count requirement. The excluded
        /// fixed guid is rejected first.
        /// </summary>
        public static bool CanPlayerRecordAdvanceQuest(EntityHandle playerHandle, QuestData questData, PlayerRecordVariableData playerRecordVariableData, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            QuestDB.IReadonly questDbRo = worldStateRo.GetQuestDBRo();
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();

            if (playerRecordVariableData.Guid == "ayq7tKCu")
            {
                //This record never counts towards quest progress
                return false;
            }

            QuestObjectiveData currentQuestObjective = CurrentQuestObjective(playerHandle, questData, worldStateRo);

            // No current objective, whether the quest is inactive or fully complete, means nothing
            // can advance.
            if (currentQuestObjective == null)
            {
                return false;
            }

            int maxPlayerCount = worldGenerationDbRo.GetMaxPlayerCount();

            foreach (QuestSubObjectiveData subObjectiveData in currentQuestObjective.SubObjectives)
            {
                if (subObjectiveData.PlayerRecord == playerRecordVariableData
                    && AreAllRequirementsToAdvanceSubObjectiveMet(playerHandle, subObjectiveData, worldEngineRo, worldStateRo, assetLibrary)
                    && IsSubObjectiveCompletionAllowed(playerHandle, questData.Guid, subObjectiveData, worldStateRo)
                    && questDbRo.FindQuestSubObjectiveProgress(playerHandle, questData.Guid, subObjectiveData.Id) < subObjectiveData.GetRequiredProgressForPlayerCount(maxPlayerCount))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the ability's record updates tagged as ability-ascended are tested against the
        /// quest.
        /// </summary>
        public static bool CanAbilityDraftAdvanceQuest(EntityHandle playerHandle, QuestData questData, AbilityData abilityData, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            foreach (FilteredPlayerRecordUpdate filteredPlayerRecordUpdate in abilityData.PlayerRecordUpdates.PlayerRecordUpdates)
            {
                if (filteredPlayerRecordUpdate.Reason == FilteredPlayerRecordUpdateReason.AbilityAscended)
                {
                    if (CanPlayerRecordAdvanceQuest(playerHandle, questData, filteredPlayerRecordUpdate.PlayerRecord, worldEngineRo, worldStateRo, assetLibrary))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True if any active quest, season and task ones included, could be advanced by the
        /// ability's ascension records.
        /// </summary>
        public static bool CanAbilityDraftAdvanceAnyQuest(EntityHandle playerHandle, AbilityData abilityData, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            using (GenericPools.GetList(out List<QuestData> questDatas))
            {
                GetQuestDataForAllActiveQuests(playerHandle, worldStateRo.GetQuestDBRo(), worldEngineRo, worldStateRo, assetLibrary, questDatas, null, false);

                foreach (QuestData questData in questDatas)
                {
                    if (CanAbilityDraftAdvanceQuest(playerHandle, questData, abilityData, worldEngineRo, worldStateRo, assetLibrary))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Tests the records the augment's status effect applies on stacks.
        /// </summary>
        public static bool CanAugmentDraftAdvanceQuest(EntityHandle playerHandle, QuestData questData, AbilityUpgradeData abilityUpgradeData, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            foreach (PlayerRecordVariableData abilityUpgradeDataRecord in abilityUpgradeData.StatusEffect.SourceAppliesStacksPlayerRecordUpdates)
            {
                if (CanPlayerRecordAdvanceQuest(playerHandle, questData, abilityUpgradeDataRecord, worldEngineRo, worldStateRo, assetLibrary))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True if any active quest, season and task ones included, could be advanced by the
        /// augment's records.
        /// </summary>
        public static bool CanAugmentDraftAdvanceAnyQuest(EntityHandle playerHandle, AbilityUpgradeData abilityUpgradeData, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            using (GenericPools.GetList(out List<QuestData> questDatas))
            {
                GetQuestDataForAllActiveQuests(playerHandle, worldStateRo.GetQuestDBRo(), worldEngineRo, worldStateRo, assetLibrary, questDatas, null, false);

                foreach (QuestData questData in questDatas)
                {
                    if (CanAugmentDraftAdvanceQuest(playerHandle, questData, abilityUpgradeData, worldEngineRo, worldStateRo, assetLibrary))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// A quest with no class and no trinket requirements is allowed. Otherwise the party's
        /// classes and trinkets come from the daily challenge in daily runs, or from the party info
        /// otherwise. Any one class or trinket listed in the requirements allows the quest.
        /// Example: requirements {A} with party classes {B, A} pass on A.
        /// </summary>
        public static bool IsRunQuestAllowedForPartySetup(QuestData questData, WorldGenerationDB.IReadonly worldGenerationDbRo)
        {
            if (questData.RunQuestCharacterClassRequirement.Count == 0 && questData.RunQuestTrinketRequirement.Count == 0)
            {
                return true;
            }

            using (GenericPools.GetList(out List<string> characterClassIds))
            using (GenericPools.GetList(out List<string> trinketClassIds))
            {
                if (worldGenerationDbRo.GetIsDailyChallenge())
                {
                    if (worldGenerationDbRo.TryGetCurrentDailyChallenge(out ActiveDailyChallenge.IReadonly currentDailyChallengeRo))
                    {
                        characterClassIds.AddRange(currentDailyChallengeRo.GetCharacterClassGuids());
                        trinketClassIds.AddRange(currentDailyChallengeRo.GetTrinketGuids());
                    }
                }
                else
                {
                    WorldGenPartyInformation.IReadonly currentPartyInfo = worldGenerationDbRo.GetPartyInformation();
                    characterClassIds.AddRange(currentPartyInfo.CharacterClasses);
                    trinketClassIds.AddRange(currentPartyInfo.EquippedTrinkets);
                }

                // No known classes allows the quest, including a daily run whose challenge cannot
                // be read.
                if (characterClassIds.Count == 0)
                {
                    return true;
                }

                foreach (string characterClassId in characterClassIds)
                {
                    if (IEnumerableUtility.Contains(questData.RunQuestCharacterClassRequirement, i => i.Guid == characterClassId))
                    {
                        return true;
                    }
                }

                foreach (string trinketId in trinketClassIds)
                {
                    if (IEnumerableUtility.Contains(questData.RunQuestTrinketRequirement, i => i.Guid == trinketId))
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        #endregion

        /// <summary>
        /// Starts the configured initial quest without auto-advance when the current world is the
        /// intro stage and that quest is not finished. StartQuest ignores it if it is already
        /// active.
        /// </summary>
        public static void StartInitialQuestIfNecessary(EntityHandle entityHandle, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            QuestData tutorialQuest = assetLibrary.GetOrLoadGlobalGameData().GetInitialQuest();

            if (WorldGenerationHelper.IsCurrentWorldIntroStage(worldState.GetWorldGenerationDBRo(), assetLibrary.GetOrLoadGlobalGameData()) && !QuestFinished(entityHandle, tutorialQuest, worldEngine, worldState, assetLibrary))
            {
                StartQuest(entityHandle, tutorialQuest.Guid, false, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }
    }
}
