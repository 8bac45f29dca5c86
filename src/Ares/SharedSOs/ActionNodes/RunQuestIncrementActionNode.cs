/*
 * Pushes the owner's active run quests forward by a percentage of each current sub-objective's
 * required progress, as an action-graph node. For every active run quest with a current objective,
 * it takes each sub-objective's required progress for the world's maximum player count. It scales
 * that by the percent input, truncates it to an integer, and calls
 * PlayerRecordHelper.UpdatePlayerRecord that many times for the sub-objective's player record.
 * Lookups use the read-only world state, while updates are written into the shared
 * WorldStateChanges.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Ares;
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class RunQuestIncrementActionNode : ActionNodeBase
    {
        [Input(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortControl enter = new PortControl();

        [Output(connectionType = Node.ConnectionType.Override), SerializeField]
        private PortControl exit = new PortControl();

        [Input(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortInteger percent1 = new PortInteger();

        [Input(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortEntityHandle entityHandle = new PortEntityHandle();


        public override string GetDescription()
        {
            return "Spawns loot near owner";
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
            int increment = GetPortInteger("percent1", methodParams);

            // Required progress is looked up for the maximum player count from the world
            // generation data.
            int playerCount = methodParams.worldStateRo.GetWorldGenerationDBRo().GetMaxPlayerCount();

            using (GenericPools.GetList<QuestData>(out List<QuestData> activeRunQuests))
            {
                QuestHelper.GetActiveRunQuests(ownerEntityHandle, methodParams.worldStateRo, activeRunQuests, methodParams.assetLibrary);

                foreach (QuestData questData in activeRunQuests)
                {
                    QuestObjectiveData currentObjective = QuestHelper.CurrentQuestObjective(ownerEntityHandle, questData, methodParams.worldStateRo);
                    // Quests without a current objective are skipped.
                    if (currentObjective != null)
                    {
                        foreach (QuestSubObjectiveData sub in currentObjective.SubObjectives)
                        {
                            // Example: required progress 10 at 25 percent gives 10 * 0.25 = 2.5,
                            // truncated to 2. Zero or a negative percent gives no updates, and
                            // percents above 100 produce more calls than the requirement.
                            int progress = (int)(sub.GetRequiredProgressForPlayerCount(playerCount) * ((float)increment/100.0f));
                            // The progress is applied as that many separate UpdatePlayerRecord
                            // calls on the sub-objective's player record.
                            for (int i = 0; i < progress; i++)
                            {
                                PlayerRecordHelper.UpdatePlayerRecord(
                                    ownerEntityHandle,
                                    sub.PlayerRecord.Guid,
                                    methodParams.worldEngine,
                                    methodParams.worldState,
                                    methodParams.assetLibrary,
                                    worldStateChanges,
                                    true);
                            }
                        }
                    }
                }
            }

            return GetExitNode();
        }
    }
}
