/*
 * Reduces the active cooldown of every ability a given unit has in use, optionally skipping its
 * selected ability and optionally keeping only abilities whose data carries one of the given
 * action tags. Resolve checks preview mode, the world state and the amount first. It then turns
 * tag strings into tag data, walks the unit's abilities and, for each one that passes the filters,
 * updates player records and then reduces the cooldown through AbilityDBHelper. It logs which form
 * of the reduction ran.
 */
using System;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    /// <summary>
    /// Action graph node with one control output; every path through Resolve returns the exit node.
    /// </summary>
    [Node.NodeTint("#00A0A0")]
    public sealed class ReduceAllAbilitiesCooldownActionNode : ActionNodeBase
    {
        public override string GetDescription()
        {
            return "Reduces the current active cooldown on all abilities for the given owner";
        }

        [SerializeField]
        [Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortControl enter = new PortControl();

        [SerializeField]
        [Node.Output(backingValue = Node.ShowBackingValue.Never, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortControl exit = new PortControl();

        [SerializeField]
        [Node.Input(backingValue = Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortEntityHandle ownerUnitHandle = new PortEntityHandle();

        /// <summary>
        /// When true, the ability the unit currently has selected is left unchanged.
        /// </summary>
        [SerializeField]
        [Node.Input(backingValue = Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortBool excludeOriginAbility = new PortBool();

        [SerializeField]
        [Node.Input(backingValue = Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortInteger reduceCooldownByAmount = new PortInteger();

        /// <summary>
        /// Tag filter; with no tags set, every ability the unit has in use is reduced.
        /// </summary>
        [SerializeField]
        [Node.Input(backingValue = Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortActionTags actionTags = new PortActionTags();

        /// <summary>
        /// Resolve validates its input, filters the unit's abilities and reduces the cooldown of
        /// each ability that remains.
        /// </summary>
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Previews make no world changes and just continue to the exit.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var worldState = methodParams.worldState;
            var abilityDb = worldState.GetAbilityDB();
            // Unlike the mana cost nodes, the unit comes from a port rather than from the caster.
            var unitHandle = GetPortEntityHandle(nameof(ownerUnitHandle), methodParams);
            bool excludeOriginAbility = GetPortBool(nameof(excludeOriginAbility), methodParams);
            int reduceCooldownByAmount = GetPortInteger(nameof(reduceCooldownByAmount), methodParams);

            // Negative amounts are rejected with an error and nothing changes. Zero passes and
            // still runs the loop.
            if (reduceCooldownByAmount < 0)
            {
                Log.Error(LogGroups.Gameplay, $"Invalid value for reduceCooldownTurnCountByAmount " +
                    $"defined in action-ownerUnitHandle:{unitHandle}-sourceActionDataId:{methodParams.actionData.DebugName}" +
                    $"-reduceCooldownTurnCountByAmount:{reduceCooldownByAmount}");
                return GetExitNode();
            }
            // Both pooled lists are scoped to these using blocks, which is why the exit is
            // returned from inside them.
            using (GenericPools.GetList<string>(out var actionTagsStrings))
            {
                GetPortActionTags(nameof(actionTags), methodParams, actionTagsStrings);
                using (GenericPools.GetList<ActionTagData>(out var actionTagDatas))
                {
                    
                    // Tag strings that do not resolve to ActionTagData are dropped. If none
                    // resolve, the resolved list is empty and the tag filter below is skipped.
                    foreach (var actionTagString in actionTagsStrings)
                    {
                        if (methodParams.assetLibrary.TryGetData<ActionTagData>(actionTagString, out var actionTagData))
                        {
                            actionTagDatas.Add(actionTagData);
                        }
                    }    

                    // The exclusion compares ability handles, not data ids.
                    var selectedAbilityHandle = abilityDb.GetSelectedAbilityInUse(unitHandle);
                    foreach(var abilityInUseHandle in abilityDb.GetAllAbilitiesInUse(unitHandle))
                    {
                        if (excludeOriginAbility && abilityInUseHandle == selectedAbilityHandle)
                        {
                            continue;
                        }

                        // An ability is skipped only when its data resolves and has none of the
                        // tags. If its data id is null or not found in the library, its cooldown
                        // is still reduced.
                        if (actionTagDatas.Count > 0)
                        {
                            var abilityId = abilityDb.GetAbilityInUseDataId(unitHandle, abilityInUseHandle);
                            if (abilityId != null && methodParams.assetLibrary.TryGetData<AbilityData>(abilityId, out var abilityData))
                            {
                                if (!abilityData.GetActionTags().ContainsAny(actionTagDatas))
                                {
                                    continue;
                                }
                            }

                        }

                        // Player records are updated before the cooldown is changed, for each
                        // ability that passes the filters.
                        PlayerRecordHelper.UpdateAbilityCooldownReductionPlayerRecords(
                            unitHandle, abilityInUseHandle, reduceCooldownByAmount, methodParams.worldEngine,
                            worldState, methodParams.assetLibrary, worldStateChanges);

                        AbilityDBHelper.ReduceCooldownForAbility(unitHandle, abilityInUseHandle, reduceCooldownByAmount, methodParams.worldEngine, worldState, methodParams.assetLibrary, worldStateChanges);
                    }
                    // The log wording depends on the raw tag strings, not on how many of them
                    // resolved.
                    if (actionTagsStrings == null || actionTagsStrings.Count == 0)
                    {
                        Log.Info(LogGroups.Gameplay, $"Reduced all ability cooldowns for unit when resolving ReduceAbilityCooldownActionNode-ownerUnitHandle:{unitHandle}" +
                            $"-sourceActionDataId:{methodParams.actionData.DebugName}-reduceCooldownTurnCountByAmount:{reduceCooldownByAmount}");
                    }
                    else
                    {
                        Log.Info(LogGroups.Gameplay, $"Reduced ability cooldowns that met action tag filter list for unit when resolving ReduceAbilityCooldownActionNode-ownerUnitHandle:{unitHandle}" +
                            $"-sourceActionDataId:{methodParams.actionData.DebugName}-reduceCooldownTurnCountByAmount:{reduceCooldownByAmount}");
                    }
                        
                    return GetExitNode();
                }
            }
        }
    }
}
