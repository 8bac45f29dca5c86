/*
 * Reduces the cooldown of one ability a unit has in use. Only abilities currently cooling down are
 * candidates, after optional filters for the executing ability and for action tags. With
 * actuallyRandom set, any candidate can be chosen; otherwise only the candidates that share the
 * highest remaining cooldown are kept. In both cases one is chosen with an RNG seeded from the
 * unit's personal seed. The chosen ability gets player records updated first and then the cooldown
 * reduction through AbilityDBHelper.
 */
using System;
using LansaLix.Ares;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    /// <summary>
    /// Action graph node with one control output; Resolve always returns the exit node.
    /// </summary>
    [Node.NodeTint("#00A0A0")]
    public sealed class ReduceRandomAbilityCooldownActionNode : ActionNodeBase
    {
        public override string GetDescription()
        {
            return "Reduces a random ability's cooldown for the given owner";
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

        [SerializeField]
        [Node.Input(backingValue = Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortBool excludeOriginAbility = new PortBool();

        [SerializeField]
        [Node.Input(backingValue = Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortInteger reduceCooldownByAmount = new PortInteger();

        /// <summary>
        /// When false the node favours the ability with the longest remaining cooldown, and a
        /// random pick only breaks ties.
        /// </summary>
        [SerializeField]
        [Node.Input(backingValue = Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortBool actuallyRandom = new PortBool();

        /// <summary>
        /// Optional tag filter; with no tags that resolve, tags are not checked.
        /// </summary>
        [SerializeField]
        [Node.Input(backingValue = Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortActionTags actionTags = new PortActionTags();

        /// <summary>
        /// Resolve validates its input, collects the candidates, picks at most one of them and
        /// reduces its cooldown.
        /// </summary>
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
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
            var unitCombatDb = worldState.GetUnitCombatDB();
            var unitHandle = GetPortEntityHandle(nameof(ownerUnitHandle), methodParams);
            bool excludeOriginAbility = GetPortBool(nameof(excludeOriginAbility), methodParams);
            int reduceCooldownByAmount = GetPortInteger(nameof(reduceCooldownByAmount), methodParams);
            bool actuallyRandom = GetPortBool(nameof(actuallyRandom), methodParams);

            // Negative amounts are rejected with an error before the seed is touched, so a
            // rejected resolve leaves the unit's RNG unchanged.
            if (reduceCooldownByAmount < 0)
            {
                Log.Error(LogGroups.Gameplay, $"Invalid value for reduceCooldownTurnCountByAmount " +
                    $"defined in action-ownerUnitHandle:{unitHandle}-sourceActionDataId:{methodParams.actionData.DebugName}" +
                    $"-reduceCooldownTurnCountByAmount:{reduceCooldownByAmount}");
                return GetExitNode();
            }
            // The seed is advanced on every resolve that passes validation, even when no ability
            // ends up chosen.
            var unitCombatRngSeed = unitCombatDb.IncrementPersonalRngSeed(unitHandle);
            RNG rng = new RNG(unitCombatRngSeed);
            // Starts at zero and only positive cooldowns are compared against it, so the first
            // ability on cooldown always replaces it.
            int highestCooldown = 0;

            // Three pooled lists are nested here; all of them are only valid inside these using
            // blocks.
            using (GenericPools.GetList<Handle<AbilityInUse>>(out var selectedAbilityInUseHandles))
            {
                using (GenericPools.GetList<string>(out var actionTagsStrings))
                {
                    GetPortActionTags(nameof(actionTags), methodParams, actionTagsStrings);
                    using (GenericPools.GetList<ActionTagData>(out var actionTagDatas))
                    {
                        if (actionTagsStrings != null && actionTagsStrings.Count > 0)
                        {
                            foreach (var actionTagString in actionTagsStrings)
                            {
                                if (methodParams.assetLibrary.TryGetData<ActionTagData>(actionTagString, out var actionTagData))
                                {
                                    actionTagDatas.Add(actionTagData);
                                }
                            }
                        }
                        // The executing ability is known by its data id, so the exclusion below
                        // compares data ids and not handles.
                        var abilityBeingExecuted = abilityDb.GetAbilityBeingExecuted(unitHandle);
                        foreach (var abilityInUseHandle in abilityDb.GetAllAbilitiesInUse(unitHandle))
                        {
                            var abilityId = abilityDb.GetAbilityInUseDataId(unitHandle, abilityInUseHandle);
                            // Abilities without a data id are never candidates.
                            if (String.IsNullOrEmpty(abilityId))
                                continue;
                            
                            if(excludeOriginAbility && abilityId == abilityBeingExecuted)
                            {
                                continue;
                            }

                            // An ability is skipped only if its data resolves and has none of the
                            // tags. If its data is not found, it stays a candidate.
                            if (actionTagDatas.Count > 0)
                            {
                                if (methodParams.assetLibrary.TryGetData<AbilityData>(abilityId, out var abilityData)
                                    && !abilityData.GetActionTags().ContainsAny(actionTagDatas))
                                {
                                    continue;
                                }
                            }

                            // Abilities with no remaining cooldown are never candidates, since
                            // there is nothing to reduce.
                            var abilityCooldownData = abilityDb.GetAbilityCooldownTurnCount(unitHandle, abilityInUseHandle);
                            if (abilityCooldownData > 0)
                            {
                                // Example with actuallyRandom false and cooldowns A=2, B=3, C=3,
                                // D=1 in walk order: A sets highest to 2 with list [A]; B is
                                // higher, so the list becomes [B]; C ties, so the list becomes [B,
                                // C]; D is lower and is ignored. The pick is then made between B
                                // and C.
                                if (actuallyRandom)
                                {
                                    selectedAbilityInUseHandles.Add(abilityInUseHandle);
                                }
                                else if (abilityCooldownData == highestCooldown)
                                {
                                    selectedAbilityInUseHandles.Add(abilityInUseHandle);
                                }
                                else if(abilityCooldownData > highestCooldown)
                                {
                                    highestCooldown = abilityCooldownData;
                                    selectedAbilityInUseHandles.Clear();
                                    selectedAbilityInUseHandles.Add(abilityInUseHandle);
                                }
                            }
                        }
                        // An empty candidate list makes this fail, and nothing changes. A single
                        // candidate is always chosen.
                        if (selectedAbilityInUseHandles.TryGetRandomElement(rng, out var selectedHandle, out _))
                        {

                            // Records are updated before the cooldown is reduced, so the helper
                            // sees the cooldown while it still holds its old value.
                            PlayerRecordHelper.UpdateAbilityCooldownReductionPlayerRecords(
                                unitHandle, selectedHandle, reduceCooldownByAmount, methodParams.worldEngine,
                                worldState, methodParams.assetLibrary, worldStateChanges);

                            AbilityDBHelper.ReduceCooldownForAbility(unitHandle, selectedHandle, 
                                reduceCooldownByAmount, methodParams.worldEngine, worldState, methodParams.assetLibrary, worldStateChanges);

                            // Logged only when an ability was actually reduced.
                            Log.Info(LogGroups.Gameplay, $"Reduced random ability cooldown that met action tag filter list for unit when resolving ReduceAbilityCooldownActionNode-ownerUnitHandle:{unitHandle}" +
                                $"-sourceActionDataId:{methodParams.actionData.DebugName}-reduceCooldownTurnCountByAmount:{reduceCooldownByAmount}");
                        }
                        return GetExitNode();
                    }
                }
            }
        }
    }
 }
