/*
 * Replaces an entity's active run quest with a random one from a quest set. Resolve reads the
 * entity and the quest set from its input ports and gathers the active run quest guids. It then
 * collects every quest in the set's sections that is unlocked for the entity and not already an
 * active run quest. One candidate is drawn with the world state's RNG, all run-only quests are
 * failed, and the drawn quest is started. Preview runs, a null world state, an empty quest set or
 * no eligible candidate leave the world unchanged and continue to the exit node.
 */
using LansaLix.Ares;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class RunQuestSwapActionNode : ActionNodeBase
    {
        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortControl enter = new();

        [Output(connectionType = ConnectionType.Override), SerializeField]
        private PortControl exit = new();

        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortEntityHandle entityHandle = new();

        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortQuestSetData paramQuestSetData = new PortQuestSetData();

        public override string GetDescription() =>
            "Stops current Run Quest and assigns a new, random one from assigned QuestSetData";

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview evaluation must not change world state, so it goes straight to the exit.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }
            
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var entity = GetPortEntityHandle(nameof(entityHandle), methodParams);
            var questSetData = GetPortQuestSetData(nameof(paramQuestSetData), methodParams);

            // A missing set, missing sections or zero sections aborts with a logged error before
            // any quest is failed, so the current run quest stays in place.
            if (questSetData == null || questSetData.Sections == null || questSetData.Sections.Count < 1)
            {
                Log.Error(LogGroups.Gameplay, "RunQuestSwapActionNode can't find QuestSetData or referenced QuestSetData has no quests. Aborting.", null, null, null, true);
                return GetExitNode();
            }
            
            // Both lists come from a pool, and each using scope hands its list back, including on
            // the early returns.
            using var result = GenericPools.GetList<string>(out var listOfRunQuests);
            QuestHelper.GetActiveRunQuestGuids(entity, methodParams.worldStateRo, listOfRunQuests, methodParams.assetLibrary);
            
            using (var temp = GenericPools.GetList<string>(out var unlockedQuests))
            {
                foreach (var sectionData in questSetData.Sections)
                {
                    foreach (var quest in sectionData.Quests)
                    {
                        // A quest qualifies only if it is unlocked for this entity and not already
                        // among its active run quests, so a swap never re-picks a quest that is
                        // currently running.
                        if (QuestHelper.IsQuestUnlocked(entity, quest.Guid, methodParams.worldEngine, methodParams.worldStateRo, methodParams.assetLibrary) &&
                            !listOfRunQuests.Contains(quest.Guid))
                        {
                            unlockedQuests.Add(quest.Guid);
                        }
                    }
                }

                // This check runs before any failing, so an empty candidate list leaves the
                // existing run quests untouched.
                if (unlockedQuests.Count == 0)
                {
                    Log.Error(LogGroups.Gameplay, "RunQuestSwapActionNode couldn't find any valid quests. Aborting.", null, null, null, true);
                    return GetExitNode();
                }

                // The pick draws on the world state's RNG rather than UnityEngine's random source;
                // the out index is discarded.
                var randomQuestSet = unlockedQuests.RandomElement(methodParams.worldState.GetRNG(), out _);
                
                // The candidate list was built before this call, so it excludes the quests being
                // failed here; the new quest is started only after the old ones are failed.
                QuestHelper.FailAllRunOnlyQuests(entity, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                QuestHelper.StartQuest(entity, randomQuestSet, true, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            }
            
            return GetExitNode();
        }
    }
}
