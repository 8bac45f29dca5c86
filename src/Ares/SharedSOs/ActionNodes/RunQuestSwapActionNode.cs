/*
 * Replaces the owner's run quests with a quest drawn at random from a quest set, as an
 * action-graph node. Resolve gathers the Guids of the owner's active run quests. It then collects
 * every quest in the set's sections that is unlocked for the owner and not already active, and
 * picks one with the world state's RNG. Only after a candidate is found does it fail all run-only
 * quests and start the chosen one, so an empty candidate list leaves the current quests untouched.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Ares;
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class RunQuestSwapActionNode : ActionNodeBase
    {
        [Input(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortControl enter = new PortControl();

        [Output(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortControl exit = new PortControl();

        [Input(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortEntityHandle entityHandle = new PortEntityHandle();

        [Input(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortQuestSetData paramQuestSetData = new PortQuestSetData();


        public override string GetDescription()
        {
            return "Stops current Run Quest and assigns a new, random one from assigned QuestSetData";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
                return GetExitNode();
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle ownerEntityHandle = GetPortEntityHandle("entityHandle", methodParams);
            QuestSetData questSetData = GetPortQuestSetData("paramQuestSetData", methodParams);

            // A missing set, null sections or zero sections abort with an error log before any
            // quest state changes.
            if (questSetData == null || questSetData.Sections == null || questSetData.Sections.Count < 1)
            {
                Log.Error(LogGroups.Gameplay, "RunQuestSwapActionNode can't find QuestSetData or referenced QuestSetData has no quests. Aborting.");
                return GetExitNode();
            }

            using (GenericPools.GetList<string>(out List<string> activeRunQuests))
            {
                // Active Guids are captured before anything is failed, so the quests currently
                // running are excluded from the draw.
                QuestHelper.GetActiveRunQuestGuids(ownerEntityHandle, methodParams.worldStateRo, activeRunQuests, methodParams.assetLibrary);
                using (GenericPools.GetList<string>(out List<string> candidateQuests))
                {
                    // A quest listed in several sections is added once per listing, which makes it
                    // more likely to be drawn.
                    foreach (QuestSetSection section in questSetData.Sections)
                    {
                        foreach (QuestData quest in section.Quests)
                        {
                            if (QuestHelper.IsQuestUnlocked(ownerEntityHandle, quest.Guid, methodParams.worldEngine, methodParams.worldStateRo, methodParams.assetLibrary)
                                && !activeRunQuests.Contains(quest.Guid))
                            {
                                candidateQuests.Add(quest.Guid);
                            }
                        }
                    }

                    if (candidateQuests.Count == 0)
                    {
                        Log.Error(LogGroups.Gameplay, "RunQuestSwapActionNode couldn't find any valid quests. Aborting.");
                        return GetExitNode();
                    }

                    // The pick uses the world RNG rather than a per-unit seed, and the picked
                    // index is discarded.
                    string chosenQuestGuid = candidateQuests.RandomElement(methodParams.worldState.GetRNG(), out _);

                    // Run-only quests are failed first and the chosen quest is started afterward,
                    // both recorded in the same WorldStateChanges.
                    QuestHelper.FailAllRunOnlyQuests(ownerEntityHandle, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                    QuestHelper.StartQuest(ownerEntityHandle, chosenQuestGuid, true, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);

                    return GetExitNode();
                }
            }
        }
    }
}
