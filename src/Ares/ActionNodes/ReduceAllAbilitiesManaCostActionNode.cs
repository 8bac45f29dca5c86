/*
 * Lowers the mana cost of each ability a target unit has in use by a fixed amount, optionally only
 * for abilities that carry at least one configured action tag. Resolve turns the tag ids into
 * ActionTagData and walks the unit's abilities in use. For each ability whose AbilityData the
 * asset library can find, it updates the player records through PlayerRecordHelper and then
 * subtracts the amount from that ability's stored mana cost adjustment in the ability DB. Preview
 * mode or a missing world state returns the exit node without changes.
 */
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public class ReduceAllAbilitiesManaCostActionNode : ActionNodeBase
    {
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        PortControl enter = new PortControl();

        [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        PortControl exit = new PortControl();

        /// <summary>
        /// Subtracted from each matching ability's mana cost adjustment.
        /// </summary>
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        PortInteger amount = new PortInteger();

        /// <summary>
        /// Optional action tag ids; an empty list means every ability with found data is affected.
        /// </summary>
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        private PortActionTags actionTags = new PortActionTags();

        /// <summary>
        /// Unit whose abilities in use are walked and adjusted.
        /// </summary>
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        PortEntityHandle targetUnitEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Reduces the mana cost of all abilities.";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams,
            WorldStateChanges worldStateChanges)
        {
            // Preview resolution makes no changes.
            if (methodParams.isPreview) return GetExitNode();

            if (methodParams.worldState is null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var targetUnitHandle = GetPortEntityHandle(targetUnitEntityHandle.FieldName, methodParams);
            using (GenericPools.GetList(out List<string> actionTagIds))
            {
                GetPortActionTags(actionTags.FieldName, methodParams, actionTagIds);
                
                using (GenericPools.GetList(out List<ActionTagData>actionTagList))
                {
                    // Only tag ids the asset library resolves end up in actionTagList.
                    foreach (string tag in actionTagIds)
                    {
                        if (methodParams.assetLibrary.TryGetData(tag, out ActionTagData actionTagData))
                        {
                            actionTagList.Add((actionTagData));
                        }
                    }
                    
                    GetPortBool("sourceAbility", methodParams);
                    var costReductionAmt = GetPortInteger(amount.FieldName, methodParams);
                    var abilityDB = methodParams.worldState.GetAbilityDB();
                    foreach (var abilityInUse in abilityDB.GetAllAbilitiesInUse(targetUnitHandle))
                    {
                        var dataId = abilityDB.GetAbilityInUseDataId(targetUnitHandle, abilityInUse);
                        // Abilities whose data id has no AbilityData in the asset library are
                        // skipped entirely, so their adjustment is never changed.
                        if (methodParams.assetLibrary.TryGetData(dataId, out AbilityData abilityData))
                        {
                            // Filtering is on whenever any tag id was supplied, and an ability
                            // then passes only if it carries at least one tag from actionTagList.
                            if(actionTagIds.Count > 0 && !abilityData.GetActionTags().ContainsAny(actionTagList))
                                continue;
                            
                            PlayerRecordHelper.UpdateAbilityCostReductionPlayerRecords(targetUnitHandle, abilityInUse, costReductionAmt, methodParams.worldEngine,
                                methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                            // The adjustment accumulates rather than being replaced: starting at 0
                            // with an amount of 2 it becomes -2, and a second resolve makes it -4.
                            int currentCost = abilityDB.GetManaCostAdjustment(targetUnitHandle, abilityInUse);
                            currentCost -= costReductionAmt;
                            abilityDB.SetManaCostAdjustment(targetUnitHandle, abilityInUse, currentCost);
                        }
                    }

                    // Returned after the loop whether or not any ability matched.
                    return GetExitNode();
                }
            }
        }
    }
}
