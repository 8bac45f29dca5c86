/*
 * Graph node that advances an owner's active run quests by a percentage of each current
 * sub-objective's required progress. For each active run quest it finds the current objective and
 * scales each sub-objective's requirement, taken for the world's max player count, by percent1. It
 * then calls PlayerRecordHelper.UpdatePlayerRecord once per unit of resulting progress. Lookups go
 * through worldStateRo, while the updates are applied through worldState and recorded in
 * worldStateChanges.
 */
using System;
using LansaLix.Ares.SharedSOs;
using LansaLix.Collections;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes {
	[NodeTint("#00A0A0")]
	public sealed class RunQuestIncrementActionNode : ActionNodeBase {
		
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] private PortControl enter = new PortControl();
		[SerializeField, Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] private PortControl exit = new PortControl();
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] private PortInteger percent1 = new PortInteger();
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] private PortEntityHandle entityHandle = new PortEntityHandle();

		public override string GetDescription() {
			return "Spawns loot near owner";
		}

		public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges) {
			if (methodParams.isPreview) {
				return GetExitNode();
			}

			if (methodParams.worldState == null) {
				Log.Warning(LogGroups.ActionStack,
				            "Resolve called with a null world state, in non-preview mode");
				return GetExitNode();
			}

			var ownerHandle = GetPortEntityHandle("entityHandle", methodParams);
			// The integer is read as a percentage and divided by 100 below.
			var percent = GetPortInteger("percent1", methodParams);

			var questDBRo = methodParams.worldStateRo.GetQuestDBRo();
			var playerCount = methodParams.worldStateRo.GetWorldGenerationDBRo().GetMaxPlayerCount();

			using var questIdsPoolObj = GenericPools.GetList(out var questIds);
			// The pooled list is filled with the owner's active run quests and released when the
			// method exits.
			QuestHelper.GetActiveRunQuests(ownerHandle, methodParams.worldStateRo, questIds, methodParams.assetLibrary);
			
			foreach (var questData in questIds) {
				QuestObjectiveData currentObjective = QuestHelper.CurrentQuestObjective(ownerHandle, questData, methodParams.worldStateRo);
				// Quests that have no current objective are skipped.
				if(currentObjective != null){
					foreach (var subObjective in currentObjective.SubObjectives) {
						// The cast truncates the scaled value. For example, a requirement of 7 at
						// 50 percent gives 3.5, which becomes 3 updates. A percent of 0 or less
						// gives no updates.
						var progressAmount = (int)((subObjective.GetRequiredProgressForPlayerCount(playerCount)*(percent/100f)));
						// Progress is applied as repeated single record updates, one call per
						// unit, because the helper takes no amount argument.
						for (int i = 0; i < progressAmount; i++) {
							PlayerRecordHelper.UpdatePlayerRecord(ownerHandle, subObjective.PlayerRecord.Guid, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
						}
					}
				}
			}

			return GetExitNode();
		}
	}
}
