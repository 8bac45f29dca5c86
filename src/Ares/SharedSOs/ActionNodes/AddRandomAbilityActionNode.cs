/*
 * Puts one ability, drawn at random from a supplied list, into the first free slot of a target's
 * ability bar, then optionally ascends it and applies an upgrade. Resolve exits in preview mode,
 * without a world state, without a list, or when slots 0 to 4 are all taken. Otherwise it filters
 * the list down to abilities that load from the asset library and that the target can gain. It
 * draws one with the world state's RNG, creates it through AbilityDBHelper and marks it as drafted
 * in this run. Ascension and upgrade each act on the handle returned by the step before.
 */
using System.Collections.Generic;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using UnityEngine;
using static XNode.Node;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public class AddRandomAbilityActionNode : ActionNodeBase
    {
        [Input(ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortControl enter = new PortControl();
        [Output(ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortControl exit = new PortControl();
        [Input(ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortEntityHandle targetEntityHandle = new PortEntityHandle();
        [Input(ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortAbilityListData abilityListData = new PortAbilityListData();
        [Input(ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortBool ascendRandomly = new PortBool();
        [Input(ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortAbilityUpgradeData abilityUpgradeData = new PortAbilityUpgradeData();

        public override string GetDescription()
        {
            return "Adds a random ability to the player's ability bar. May optionally ascend it randomly & apply a provided upgrade.";
        }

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
            
            EntityHandle targetEntHandle = GetPortEntityHandle("targetEntityHandle", methodParams);
            AbilityListData abilityListData = GetPortAbilityListData("abilityListData", methodParams);
            AbilityUpgradeData abilityUpgradeData = GetPortAbilityUpgradeData("abilityUpgradeData", methodParams);
            bool isAscended = GetPortBool("ascendRandomly", methodParams);

            AbilityDB abilityDB = methodParams.worldState.GetAbilityDB();
            RNG rng = methodParams.worldState.GetRNG();

            // An invalid target is only logged; execution carries on and reaches the slot search
            // with that handle.
            if (targetEntHandle.IsInvalid)
            {
                Log.Error(LogGroups.Gameplay, "AddRandomAbilityActionNode - targetEntHandle is invalid.");
            }
            if (abilityListData == null)
            {
                Log.Error(LogGroups.Gameplay, "AddRandomAbilityActionNode - No ability list provided.");
                return GetExitNode();
            }
            
            // Find free ability slot, preferring slot 0.
            List<int> slotsToCheck = new List<int>();
            // Five slots, indices 0 to 4, are offered to the helper in ascending order.
            for (int checkIndex = 0; checkIndex < 5; ++checkIndex)
            {
                slotsToCheck.Add(checkIndex);
            }

            int freeSlot = AbilityDBHelper.FindFreeLocationIndex(targetEntHandle, slotsToCheck, abilityDB);
            // With every slot taken, the node exits before drawing, so the RNG is not advanced.
            if (freeSlot == -1)
            {
                return GetExitNode();
            }
            
            // Build a temporary possibility pool, using gamestate rng to find the random ability.
            using var possibilityPool = GenericPools.GetList(out List<AbilityData> possibilityPoolList);
            foreach (AbilityData abilityData in abilityListData.Abilities)
            {
                // Each entry is reloaded by Guid from the asset library, so entries missing from
                // the library, or rejected by CanGainAbility for this target, never enter the
                // pool.
                if (methodParams.assetLibrary.TryGetData(abilityData.Guid, out AbilityData loadedAbilityData) &&
                    AbilityDraftHelper.CanGainAbility(targetEntHandle, loadedAbilityData, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary))
                {
                    possibilityPoolList.Add(loadedAbilityData);
                }
            }

            // The draw uses the RNG held by the world state, so it advances that shared generator.
            // An empty pool makes the draw fail, and the node exits with the free slot left empty.
            if (RNGExtensions.TryGetRandomElement<AbilityData>(possibilityPoolList, rng, out AbilityData randomSelectedAbilityData, out _))
            {
                // Add chosen ability
                Handle<AbilityInUse> abilityInUseHandle = AbilityDBHelper.CreateAbilityInUse(targetEntHandle, randomSelectedAbilityData, freeSlot, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                
                // Add to the 'drafted' list so it doesn't immediately recur if the nodegraph executes again.
                abilityDB.AddAbilityDraftedInRun(targetEntHandle, randomSelectedAbilityData.Guid);
                    
                // Maybe ascend
                if (isAscended && randomSelectedAbilityData.Ascensions.Count > 0 && RNGExtensions.TryGetRandomElement<AbilityData>(randomSelectedAbilityData.Ascensions, rng, out AbilityData chosenAscension, out _))
                {
                    // Ascension picks one entry of the chosen ability's Ascensions at random,
                    // again from the world-state RNG. The returned handle replaces the original,
                    // so the upgrade below targets the ascended ability.
                    abilityInUseHandle = AbilityAscensionHelper.AscendAbility(targetEntHandle, EntityHandle.InvalidEntity, abilityInUseHandle, chosenAscension, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                }
                
                // Maybe apply upgrade
                if (abilityInUseHandle.IsValid && abilityUpgradeData != null && methodParams.assetLibrary.TryGetData(abilityUpgradeData.Guid, out AbilityUpgradeData loadedUpgradeData))
                {
                    AbilityDBHelper.ApplyAbilityUpgrade(targetEntHandle, abilityInUseHandle, loadedUpgradeData, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                }
            }
            
            return GetExitNode();
        }
    }
}
