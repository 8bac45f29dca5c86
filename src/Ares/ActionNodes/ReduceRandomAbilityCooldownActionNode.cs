/*
 * Reduces the cooldown of a single ability, chosen from the abilities a unit has in use that still
 * have a positive cooldown. Candidates go through an optional origin-ability exclusion and an
 * optional action-tag filter. When actuallyRandom is true, each remaining ability is a candidate;
 * otherwise only those tied for the highest remaining cooldown are kept. One candidate is picked
 * with an RNG seeded through the owner's personal seed in the unit combat DB, and the reduction is
 * then recorded and applied through PlayerRecordHelper and AbilityDBHelper. If no element is
 * picked, nothing is reduced and the exit node is still returned.
 */
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class ReduceRandomAbilityCooldownActionNode : ActionNodeBase
    {
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        PortControl enter = new PortControl();
        
        [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField] 
        private PortControl exit = new PortControl();

        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        private PortEntityHandle ownerUnitHandle = new PortEntityHandle();

        /// <summary>
        /// When true, each in-use ability whose data id equals the id returned by
        /// GetAbilityBeingExecuted is skipped.
        /// </summary>
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        private PortBool excludeOriginAbility = new PortBool();

        /// <summary>
        /// Cooldown turns to remove from the chosen ability; negative values are logged as an error
        /// and abort.
        /// </summary>
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        private PortInteger reduceCooldownByAmount = new PortInteger();

        /// <summary>
        /// True picks among all abilities on cooldown; false picks only among those with the
        /// highest remaining cooldown.
        /// </summary>
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        private PortBool actuallyRandom = new PortBool();

        /// <summary>
        /// Optional action tag ids used to narrow the candidates.
        /// </summary>
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        private PortActionTags actionTags = new PortActionTags();

        public override string GetDescription()
        {
            return "Reduces a random ability's cooldown for the given owner";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams,
            WorldStateChanges worldStateChanges)
        {
            // Preview resolution makes no changes and does not touch the personal RNG seed.
            if (methodParams.isPreview) return GetExitNode();

            if (methodParams.worldState is null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var worldState = methodParams.worldState;
            var abilityDB = worldState.GetAbilityDB();
            var unitCombatDB = worldState.GetUnitCombatDB();
            EntityHandle ownerUnitHandle = GetPortEntityHandle(this.ownerUnitHandle.FieldName, methodParams);
            bool excludeOriginAbility = GetPortBool(this.excludeOriginAbility.FieldName, methodParams);
            int reduceCooldownByAmount = GetPortInteger(this.reduceCooldownByAmount.FieldName, methodParams);
            bool actuallyRandom = GetPortBool(this.actuallyRandom.FieldName, methodParams);

            // Checked before the RNG is created, so a rejected amount never calls
            // IncrementPersonalRngSeed.
            if (reduceCooldownByAmount < 0)
            {
                Log.Error(LogGroups.Gameplay, $"Invalid value for reduceCooldownTurnCountByAmount defined in " +
                                              $"action-ownerUnitHandle:{ownerUnitHandle}-" +
                                              $"sourceActionDataId:{methodParams.actionData.DebugName}-" +
                                              $"reduceCooldownTurnCountByAmount:{reduceCooldownByAmount}");
                return GetExitNode();
            }
            
            // IncrementPersonalRngSeed is called on every resolve that gets past the checks above,
            // even when no candidate is found later.
            RNG rng = new RNG(unitCombatDB.IncrementPersonalRngSeed(ownerUnitHandle));
            // Starts at 0, and only cooldowns above 0 reach the comparisons, so the first
            // candidate always raises it and becomes the sole entry.
            int highestTurnCountFound = 0;
            // Both pooled lists live only inside these using blocks, which is why the return sits
            // inside them.
            using (GenericPools.GetList(out List<Handle<AbilityInUse>> abilitiesToReduce))
            using (GenericPools.GetList(out List<string>actionTagIds))
            {
                GetPortActionTags(actionTags.FieldName, methodParams, actionTagIds);
                using (GenericPools.GetList(out List<ActionTagData>actionTagList))
                {
                    // The list is filled only with tag ids the asset library resolves; if none
                    // resolve, actionTagList is empty and no filter is applied.
                    if (actionTagIds is not null && actionTagIds.Count > 0)
                    {
                        foreach (string tag in actionTagIds)
                        {
                            if (methodParams.assetLibrary.TryGetData(tag, out ActionTagData actionTagData))
                            {
                                actionTagList.Add((actionTagData));
                            }
                        }
                    }
                    
                    // Compared below against each ability's data id, not against its in-use
                    // handle.
                    var abilityBeingExecuted = abilityDB.GetAbilityBeingExecuted(ownerUnitHandle);
                    foreach (var abilityInUseHandle in abilityDB.GetAllAbilitiesInUse(ownerUnitHandle))
                    {
                        // Abilities with a null or empty data id are dropped before any other
                        // check.
                        var datId= abilityDB.GetAbilityInUseDataId(ownerUnitHandle, abilityInUseHandle);
                        // If we're excluding the origin ability and this is it, skip
                        if(string.IsNullOrEmpty(datId)) continue;
                        // Because the match is on data id, every in-use instance sharing the
                        // executing ability's data id is excluded, not just one handle.
                        if (excludeOriginAbility && datId == abilityBeingExecuted) continue;
                    
                        // if the action tags are not empty (meaning we want to filter by them)
                        if (actionTagList.Count > 0)
                        {
                            // get the ability data for the ability in use
                            if (methodParams.assetLibrary.TryGetData(datId, out AbilityData abilityData))
                            {
                                // if the action tags we filtered by doesn't contain any of the tags the ability we're about to affect has
                                // skip this iteration
                                if (!abilityData.GetActionTags().ContainsAny(actionTagList))
                                {
                                    continue;
                                }
                            }
                        }
                        var cooldown = abilityDB.GetAbilityCooldownTurnCount(ownerUnitHandle, abilityInUseHandle);
                        // A cooldown of zero or less means there is nothing to reduce, so the
                        // ability is never a candidate.
                        if (cooldown <= 0)
                        {
                            continue;
                        }

                        if (actuallyRandom)
                        {
                            abilitiesToReduce.Add(abilityInUseHandle);
                        }
                        else
                        {
                            // Example with cooldowns 3, 5, 5, 2: after 3 the list is [A] and the
                            // highest is 3; the first 5 clears it to [B]; the second 5 gives [B,
                            // C]; 2 is ignored. The RNG then picks B or C.
                            if (cooldown == highestTurnCountFound)
                            {
                                abilitiesToReduce.Add(abilityInUseHandle);
                            }
                            else if (cooldown > highestTurnCountFound)
                            {
                                highestTurnCountFound = cooldown;
                                abilitiesToReduce.Clear();
                                abilitiesToReduce.Add(abilityInUseHandle);
                            }
                        }
                    }
                    // Records and cooldown are updated only when an element is returned; the
                    // second out value is discarded.
                    if (abilitiesToReduce.TryGetRandomElement(rng, out Handle<AbilityInUse> chosenAbility, out _))
                    {
                        PlayerRecordHelper.UpdateAbilityCooldownReductionPlayerRecords(ownerUnitHandle, chosenAbility,
                          reduceCooldownByAmount, methodParams.worldEngine, worldState, methodParams.assetLibrary,
                          worldStateChanges);
                        AbilityDBHelper.ReduceCooldownForAbility(ownerUnitHandle, chosenAbility,
                          reduceCooldownByAmount, methodParams.worldEngine, worldState, methodParams.assetLibrary,
                          worldStateChanges);

                        // Logged only when an ability was actually chosen and reduced.
                        Log.Info(LogGroups.Gameplay,
                            "Reduced random ability cooldown that met action tag filter list for unit when resolving ReduceAbilityCooldownActionNode-" +
                            $"ownerUnitHandle:{ownerUnitHandle}-" +
                            $"sourceActionDataId:{methodParams.actionData.DebugName}-" +
                            $"reduceCooldownTurnCountByAmount:{reduceCooldownByAmount}");
                    }
                    
                    return GetExitNode();
                }
            }
        }
    }
}
