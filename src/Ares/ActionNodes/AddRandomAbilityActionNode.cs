/*
 * When control enters, this node picks a random ability from a supplied ability list and places it
 * in a free slot on the target's ability bar. It then records that the ability was drafted in this
 * run. Candidates are filtered first: their guids must resolve in the asset library and pass
 * AbilityDraftHelper.CanGainAbility. Optionally, the created ability is ascended to one of its
 * ascensions chosen at random, and then an ability upgrade is applied to whatever ability results.
 * If there is no list, no free slot or no eligible candidate, the node exits without changes. Both
 * random choices use the world state's RNG.
 */
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public class AddRandomAbilityActionNode : ActionNodeBase
    {
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)]
        private PortControl enter = new();

        [SerializeField, Output(ShowBackingValue.Never, ConnectionType.Override, TypeConstraint.Strict)]
        private PortControl exit = new();

        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)]
        private PortEntityHandle targetEntityHandle = new();

        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)]
        private PortAbilityListData abilityListData = new();

        /// <summary>
        /// When true, and the chosen ability has any ascensions, one is picked at random and
        /// applied right after creation.
        /// </summary>
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)]
        private PortBool ascendRandomly = new();

        /// <summary>
        /// Optional. If it is null, or its guid does not resolve as AbilityUpgradeData, the upgrade
        /// step is skipped.
        /// </summary>
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)]
        private PortAbilityUpgradeData abilityUpgradeData = new();

        public override string GetDescription()
        {
            return "Adds a random ability to the player's ability bar. May optionally ascend it randomly & apply a provided upgrade.";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            var isPreview = methodParams.isPreview;
            var worldState = methodParams.worldState;

            if (isPreview)
            {
                return GetExitNode();
            }

            if (worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var entityHandle = GetPortEntityHandle(nameof(targetEntityHandle), methodParams);
            var abilityListData = GetPortAbilityListData(nameof(this.abilityListData), methodParams);
            var abilityUpgradeData = GetPortAbilityUpgradeData(nameof(this.abilityUpgradeData), methodParams);
            var ascendRandomly = GetPortBool(nameof(this.ascendRandomly), methodParams);

            var abilityDB = worldState.GetAbilityDB();
            var rng = worldState.GetRNG();

            // An invalid target is only logged. Execution continues into the slot search and
            // ability creation with that handle.
            if (entityHandle.IsInvalid)
            {
                Log.Error(LogGroups.Gameplay, "AddRandomAbilityActionNode - targetEntHandle is invalid.");
            }

            // Without a list there is nothing to draw from, so the node exits before looking for a
            // slot.
            if (abilityListData == null)
            {
                Log.Error(LogGroups.Gameplay, "AddRandomAbilityActionNode - No ability list provided.");
                return GetExitNode();
            }

            // Bar slots 0 through 4 are the candidate locations, which makes five slots in all.
            var possibleLocations = new List<int>();
            for(var i = 0; i < 5; i++)
            {
                possibleLocations.Add(i);
            }

            // The helper returns -1 when every slot is occupied. In that case the node exits
            // before any RNG draw, so a full bar consumes no randomness.
            var freeLocation = AbilityDBHelper.FindFreeLocationIndex(entityHandle, possibleLocations, abilityDB);
            if (freeLocation == -1)
            {
                return GetExitNode();
            }
            
            // The candidate list comes from a pool and is released when the method returns,
            // through the using declaration. It must not be kept after Resolve.
            using var pool = GenericPools.GetList<AbilityData>(out var abilityDatas);

            // Guids that fail to resolve, or abilities the target cannot gain, are dropped
            // silently. Duplicate guids in the list stay as separate entries and weigh that
            // ability more heavily in the draw.
            foreach (var guidWrapper in abilityListData.Abilities)
            {
                if (methodParams.assetLibrary.TryGetData<AbilityData>(guidWrapper.Guid, out var abilityData))
                {
                    if (AbilityDraftHelper.CanGainAbility(entityHandle, abilityData, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary))
                    {
                        abilityDatas.Add(abilityData);
                    }                
                }
            }

            // This fails on an empty candidate list, in which case the node exits with no ability
            // created and no draft recorded.
            if(RNGExtensions.TryGetRandomElement(abilityDatas, rng, out AbilityData data, out _))
            {
                var createdAbility = AbilityDBHelper.CreateAbilityInUse(
                    entityHandle, data, freeLocation, methodParams.worldEngine, 
                    methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                
                // Track ability being drafted
                abilityDB.AddAbilityDraftedInRun(entityHandle, data.Guid);

                // Until we have a better idea of what to do here, we're going to
                // go to the next ascension area if ascendRandomly is true
                if (ascendRandomly && data.Ascensions.Count > 0)
                {
                    // The Count check above keeps an empty ascension list from reaching the draw.
                    // The ascended ability replaces createdAbility, so the upgrade below targets
                    // the ascended version. EntityHandle.InvalidEntity is passed as the caster.
                    if(RNGExtensions.TryGetRandomElement(data.Ascensions, rng, out AbilityData ascensionData, out _))
                    {
                        createdAbility = AbilityAscensionHelper.AscendAbility
                        (
                            entityHandle,
                            EntityHandle.InvalidEntity, // No caster who is attempting to ascend.
                            createdAbility, 
                            ascensionData, 
                            methodParams.worldEngine, 
                            methodParams.worldState, 
                            methodParams.assetLibrary, 
                            worldStateChanges
                        );
                    }
                }

                // IsValid guards against a failed creation or ascension, so an upgrade is only
                // applied to an ability that exists.
                if (createdAbility.IsValid && abilityUpgradeData != null && 
                    methodParams.assetLibrary.TryGetData<AbilityUpgradeData>(abilityUpgradeData.Guid, out var upgradeData))
                {
                    AbilityDBHelper.ApplyAbilityUpgrade(entityHandle, createdAbility, upgradeData, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                }
            }

            return GetExitNode();
        }
    }
}
