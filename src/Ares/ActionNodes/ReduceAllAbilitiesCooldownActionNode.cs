/*
 * Reduces the active cooldown of each ability a unit has in use. The origin ability can be
 * skipped, and an optional action-tag filter can limit the reduction to abilities that carry at
 * least one listed tag. Resolve reads the owner, exclude flag, amount and tag ids from input ports
 * and turns the tag ids into ActionTagData through the asset library. For each ability that
 * qualifies, it updates the player records through PlayerRecordHelper and then applies the
 * reduction through AbilityDBHelper, passing both the same WorldStateChanges. Preview mode, a
 * missing world state and a negative amount all return the exit node without touching any ability.
 */
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class ReduceAllAbilitiesCooldownActionNode : ActionNodeBase
    {
        /// <summary>
        /// Control-flow input port through which the graph enters this node; Resolve reads no value
        /// from it.
        /// </summary>
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        PortControl enter = new PortControl();
        
        [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField] 
        private PortControl exit = new PortControl();

        /// <summary>
        /// Unit whose abilities are reduced, read in Resolve through GetPortEntityHandle with this
        /// port's FieldName.
        /// </summary>
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        private PortEntityHandle ownerUnitHandle = new PortEntityHandle();

        /// <summary>
        /// When true, the handle returned by GetSelectedAbilityInUse for the owner is skipped,
        /// compared by handle rather than by ability data id.
        /// </summary>
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        private PortBool excludeOriginAbility = new PortBool();

        /// <summary>
        /// Number of cooldown turns to take off each affected ability; zero is accepted and still
        /// runs the loop, while a negative value is logged as an error and aborts.
        /// </summary>
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        private PortInteger reduceCooldownByAmount = new PortInteger();

        /// <summary>
        /// Optional list of action tag ids; an empty list means no tag filtering.
        /// </summary>
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        private PortActionTags actionTags = new PortActionTags();

        public override string GetDescription()
        {
            return "Reduces the current active cooldown on all abilities for the given owner";
        }

        /// <summary>
        /// Returns the exit node on every path, including when no ability was affected.
        /// </summary>
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams,
            WorldStateChanges worldStateChanges)
        {
            // Preview resolution makes no changes and goes straight to the exit node.
            if (methodParams.isPreview) return GetExitNode();

            // Outside preview, a world state is needed for the ability DB, so a null one is only
            // logged and the node is passed through.
            if (methodParams.worldState is null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var worldState = methodParams.worldState;
            var abilityDB = worldState.GetAbilityDB();
            
            EntityHandle ownerUnitHandle = GetPortEntityHandle(this.ownerUnitHandle.FieldName, methodParams);
            bool excludeOriginAbility = GetPortBool(this.excludeOriginAbility.FieldName, methodParams);
            int reduceCooldownByAmount = GetPortInteger(this.reduceCooldownByAmount.FieldName, methodParams);

            // Rejected before any list is taken from the pool, so an error here leaves cooldowns
            // and player records untouched.
            if (reduceCooldownByAmount < 0)
            {
                Log.Error(LogGroups.Gameplay, $"Invalid value for reduceCooldownTurnCountByAmount defined in " +
                                              $"action-ownerUnitHandle:{ownerUnitHandle}-" +
                                              $"sourceActionDataId:{methodParams.actionData.DebugName}-" +
                                              $"reduceCooldownTurnCountByAmount:{reduceCooldownByAmount}");
                return GetExitNode();
            }

            // The pooled list is only valid inside this using block, which is why the return sits
            // inside it.
            using (GenericPools.GetList(out List<string> actionTagIds))
            {
                GetPortActionTags(actionTags.FieldName, methodParams, actionTagIds);
            
                using (GenericPools.GetList(out List<ActionTagData>actionTagList))
                {
                    // Tag ids the asset library cannot resolve are dropped; if none resolve,
                    // actionTagList stays empty and the loop below applies no filter at all.
                    foreach (string tag in actionTagIds)
                    {
                        if (methodParams.assetLibrary.TryGetData(tag, out ActionTagData actionTagData))
                        {
                            actionTagList.Add((actionTagData));
                        }
                    }
                    
                    // Fetched once before the loop, because the exclude check compares each in-use
                    // handle against it.
                    Handle<AbilityInUse> selectedAbility = abilityDB.GetSelectedAbilityInUse(ownerUnitHandle);
                    foreach (var abilityInUseHandle in abilityDB.GetAllAbilitiesInUse(ownerUnitHandle))
                    {
                        // If we're excluding the origin ability and this is it, skip
                        if (excludeOriginAbility && abilityInUseHandle == selectedAbility) continue;

                        // if the action tags are not empty (meaning we want to filter by them)
                        if (actionTagList.Count > 0)
                        {
                            // get the ability data for the ability in use
                            var abilityDataId = abilityDB.GetAbilityInUseDataId(ownerUnitHandle, abilityInUseHandle);
                            // If the data id is null or no AbilityData is found for it, the tag
                            // filter cannot be checked and the ability is still reduced.
                            if (abilityDataId != null)
                            {
                                if (methodParams.assetLibrary.TryGetData(abilityDataId, out AbilityData abilityData))
                                {
                                    // if the action tags we filtered by doesn't contain any of the tags the ability we're about to affect has
                                    // skip this iteration
                                    if (!abilityData.GetActionTags().ContainsAny(actionTagList))
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                    
           
                        // Player records are updated before the cooldown itself is reduced; both
                        // calls use the same owner, ability handle and amount.
                        PlayerRecordHelper.UpdateAbilityCooldownReductionPlayerRecords(ownerUnitHandle, abilityInUseHandle,
                            reduceCooldownByAmount, methodParams.worldEngine, worldState, methodParams.assetLibrary,
                            worldStateChanges);
                        AbilityDBHelper.ReduceCooldownForAbility(ownerUnitHandle, abilityInUseHandle,
                            reduceCooldownByAmount, methodParams.worldEngine, worldState, methodParams.assetLibrary,
                            worldStateChanges);
                    }

                    // Null or count of 0 means filter not enabled
                    if (actionTagIds == null || actionTagIds.Count == 0)
                    {
                        // The choice of log message depends on the raw tag id list, not on how
                        // many tags actually resolved.
                        Log.Info(LogGroups.Gameplay,
                            "Reduced all ability cooldowns for unit when resolving ReduceAbilityCooldownActionNode-" +
                            $"ownerUnitHandle:{ownerUnitHandle}-" +
                            $"sourceActionDataId:{methodParams.actionData.DebugName}-" +
                            $"reduceCooldownTurnCountByAmount:{reduceCooldownByAmount}");
                    }
                    // We had a filter list, so the ability needs to have at least one of these tags
                    else
                    {
                        Log.Info(LogGroups.Gameplay,
                            "Reduced ability cooldowns that met action tag filter list for unit when resolving ReduceAbilityCooldownActionNode-" +
                            $"ownerUnitHandle:{ownerUnitHandle}-" +
                            $"sourceActionDataId:{methodParams.actionData.DebugName}-" +
                            $"reduceCooldownTurnCountByAmount:{reduceCooldownByAmount}");
                    }
                    
                    // Reached after the loop whether zero, some or every ability was reduced.
                    return GetExitNode();
                }
            }
        }
    }
}
