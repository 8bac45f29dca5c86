/*
 * Applies an ability upgrade to one randomly chosen ability of a target unit, as a node in an
 * action graph. Resolve gathers all the target's abilities in use and passes that list, with the
 * rarity filter, to AbilityDraftHelper to be filtered. It then draws one ability with an RNG
 * seeded from the target's personal seed. When the upgrade port yields null, GetRandomUpgrade
 * draws one from that ability's main upgrades, which advances the personal seed a second time.
 * Either way, the upgrade is looked up again by Guid in the asset library before AbilityDBHelper
 * applies it.
 */
using System.Collections.Generic;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public class UpgradeRandomAbilityActionNode : ActionNodeBase
    {
        [SerializeField]
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        private PortControl enter = new PortControl();
        
        [SerializeField]
        [Output(ShowBackingValue.Never, ConnectionType.Override)]
        private PortControl exit = new PortControl();
        
        [SerializeField]
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        private PortEntityHandle targetEntityHandle = new PortEntityHandle();
        
        [SerializeField]
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        private PortAbilityUpgradeData abilityUpgradeData = new PortAbilityUpgradeData();
        
        [SerializeField]
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        private PortRarityType rarityFilter = new PortRarityType();

        public override string GetDescription()
        {
            return "Applies a given upgrade to a random ability. The upgrade does not need to be in the ability's upgrade list.";
        }
        
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle targetEntHandle = GetPortEntityHandle(nameof(targetEntityHandle), methodParams);
            AbilityUpgradeData abilityUpgradeDataVal = GetPortAbilityUpgradeData(nameof(abilityUpgradeData), methodParams);
            RarityType rarityFilterValue = GetPortRarityType(nameof(rarityFilter), methodParams);

            AbilityDB.IReadonly abilityDBReadonly = methodParams.worldStateRo.GetAbilityDBRo();
            StatusEffectDB.IReadonly statusEffectDBReadonly = methodParams.worldStateRo.GetStatusEffectDBRo();
            UnitCombatDB unitCombatDB = methodParams.worldState.GetUnitCombatDB();

            // An invalid target logs an error and exits before any seed is advanced or a pooled
            // list is taken.
            if (targetEntHandle.IsInvalid)
            {
                Log.Error(LogGroups.Gameplay, $"AddRandomAbilityActionNode - targetEntHandle is invalid.");
                return GetExitNode();
            }

            // The pooled list goes back to the pool when the using block ends, including through
            // the return inside it.
            using (GenericPools.GetList(out List<Handle<AbilityInUse>> abilityHandlesWithUpgrades))
            {
                abilityHandlesWithUpgrades.AddRange(abilityDBReadonly.GetAllAbilitiesInUse(targetEntHandle));
                AbilityDraftHelper.AbilityUpgradeDraftStart_FilterOutAbilitiesWithNoValidUpgrades(targetEntHandle,
                    abilityDBReadonly, statusEffectDBReadonly, unitCombatDB, methodParams.assetLibrary,
                    abilityHandlesWithUpgrades, rarityFilterValue);
                // The personal seed is advanced before the draw, so each resolution seeds its RNG
                // from a new value.
                RNG rng = new RNG(unitCombatDB.IncrementPersonalRngSeed(targetEntHandle));
                // Nothing is applied if the filtered list is empty or the drawn handle is invalid.
                if (abilityHandlesWithUpgrades.TryGetRandomElement(rng, out Handle<AbilityInUse> chosenAbilityToUpgrade,
                        out var _) && chosenAbilityToUpgrade.IsValid)
                {
                    if (abilityUpgradeDataVal == null)
                    {
                        abilityUpgradeDataVal = GetRandomUpgrade(targetEntHandle, chosenAbilityToUpgrade,
                            rarityFilterValue, methodParams.worldState, methodParams.assetLibrary);
                    }

                    // Whether supplied or drawn, the upgrade is fetched again by Guid, and the
                    // asset library's copy is what gets applied. A Guid missing from the library
                    // means no upgrade is applied.
                    if (abilityUpgradeDataVal != null && methodParams.assetLibrary.TryGetData<AbilityUpgradeData>(abilityUpgradeDataVal.Guid, out var chosenAbilityUpgradeData))
                    {
                        AbilityDBHelper.ApplyAbilityUpgrade(targetEntHandle, chosenAbilityToUpgrade,
                            chosenAbilityUpgradeData, methodParams.worldEngine, methodParams.worldState,
                            methodParams.assetLibrary, worldStateChanges);
                    }
                }

                return GetExitNode();
            }
        }

        /// <summary>
        /// Picks a random upgrade from the chosen ability's MainUpgrades. It returns null with a
        /// warning when the ability data is not found or no upgrade qualifies.
        /// </summary>
        private static AbilityUpgradeData GetRandomUpgrade(EntityHandle targetEntHandle, Handle<AbilityInUse> chosenAbilityToUpgrade,
            RarityType rarityFilterValue, WorldState worldState, AssetLibrary assetLibrary)
        {
            AbilityDB.IReadonly abilityDBReadonly = worldState.GetAbilityDBRo();
            StatusEffectDB.IReadonly statusEffectDBReadonly = worldState.GetStatusEffectDBRo();
            UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();
            
            using (GenericPools.GetList(out List<AbilityUpgradeData> validUpgradesFromThisAbility))
            {
                string abilityInUseDataId = abilityDBReadonly.GetAbilityInUseDataId(targetEntHandle, chosenAbilityToUpgrade);

                if (assetLibrary.TryGetData(abilityInUseDataId, out AbilityData abilityToUpgradeData))
                {
                    foreach (var upgradeData in abilityToUpgradeData.MainUpgrades)
                    {
                        // An upgrade qualifies if the filter is the default RarityType or equals
                        // its rarity, and the target does not already have the upgrade's status
                        // effect. Any status effect required to unlock the upgrade must also be on
                        // the target.
                        if (rarityFilterValue == default ||
                            upgradeData.Rarity == rarityFilterValue)
                        {
                            StatusEffectData upgradeSE = upgradeData.StatusEffect;
                            if (!statusEffectDBReadonly.TryFindStatusEffectInstanceHandle(
                                    targetEntHandle, upgradeSE.Guid, out var _, false))
                            {
                                if (upgradeData.StatusEffectRequiredToUnlock == null ||
                                    statusEffectDBReadonly.TryFindStatusEffectInstanceHandle(
                                        targetEntHandle, upgradeData.StatusEffectRequiredToUnlock.Guid,
                                        out var _, false))
                                {
                                    validUpgradesFromThisAbility.Add(upgradeData);
                                }
                            }
                        }
                    }

                    // The draw uses a newly advanced seed, not the one that picked the ability.
                    var rng = new RNG(unitCombatDB.IncrementPersonalRngSeed(targetEntHandle));
                    if (validUpgradesFromThisAbility.TryGetRandomElement(rng,
                            out AbilityUpgradeData randomUpgradeFromAbility, out var _))
                    {
                        return randomUpgradeFromAbility;
                    }
                    
                    Log.Warning(LogGroups.Gameplay, "Unable to find ability to upgrade in UpgradeRandomAbilityActionNode");
                    return null;
                }
                
                Log.Warning(LogGroups.Gameplay, "Unable to find ability data for ability handle: " + abilityInUseDataId + " to upgrade in UpgradeRandomAbilityActionNode");
                return null;
            }
        }
    }
}
