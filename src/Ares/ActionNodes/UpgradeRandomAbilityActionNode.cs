/*
 * Applies an ability upgrade to one randomly chosen ability of a target unit. Resolve fills a
 * pooled list with the unit's abilities in use and lets AbilityDraftHelper filter it against the
 * rarity filter. It then picks one ability with an RNG seeded from IncrementPersonalRngSeed for
 * that unit. If no upgrade is wired in, GetRandomUpgrade picks one of the chosen ability's main
 * upgrades that the unit does not already have and whose prerequisite, if any, is present. The
 * upgrade is looked up again by guid in the asset library before
 * AbilityDBHelper.ApplyAbilityUpgrade applies it.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public class UpgradeRandomAbilityActionNode : ActionNodeBase
    {
        public override string GetDescription()
        {
            return "Applies a given upgrade to a random ability. The upgrade does not need to be in the ability's upgrade list.";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode(); //Preview doesn't support games state changes
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }


            EntityHandle targetEntHandle = GetPortEntityHandle(nameof(targetEntityHandle), methodParams);
            AbilityUpgradeData abilityUpgradeData = GetPortAbilityUpgradeData(nameof(abilityUpgradeData), methodParams);
            // RarityType.None means no rarity filter in GetRandomUpgrade. Any other value keeps
            // only upgrades of exactly that rarity.
            RarityType rarityFilterValue = GetPortRarityType(nameof(rarityFilter), methodParams);

            var abilityDBRo = methodParams.worldStateRo.GetAbilityDBRo();
            var statusEffectDBRo = methodParams.worldStateRo.GetStatusEffectDBRo();
            // The writable unit combat DB is taken because IncrementPersonalRngSeed is called on
            // it below.
            UnitCombatDB unitCombatDB = methodParams.worldState.GetUnitCombatDB();

            // An invalid target is logged as an error and the node exits before any list is built.
            if (targetEntHandle.IsInvalid)
            {
                Log.Error(LogGroups.Gameplay, "AddRandomAbilityActionNode - targetEntHandle is invalid.");
                return GetExitNode();
            }

            using (GenericPools.GetList<Handle<AbilityInUse>>( /**/ out var allAbilitiesToChooseFrom))
            {
                // The filter call below works on this list, which then becomes the pool for the
                // random pick.
                allAbilitiesToChooseFrom.AddRange(abilityDBRo.GetAllAbilitiesInUse(targetEntHandle));

                AbilityDraftHelper.AbilityUpgradeDraftStart_FilterOutAbilitiesWithNoValidUpgrades(targetEntHandle,
                    abilityDBRo, statusEffectDBRo, unitCombatDB, methodParams.assetLibrary, allAbilitiesToChooseFrom,
                    rarityFilterValue);

                // The pick is tied to the target unit's personal seed rather than to the world
                // state's RNG.
                RNG rng = new RNG(unitCombatDB.IncrementPersonalRngSeed(targetEntHandle));

                // An empty pool, or a pick that is an invalid handle, applies nothing and goes
                // straight to the exit node.
                if (allAbilitiesToChooseFrom.TryGetRandomElement(rng, out Handle<AbilityInUse> chosenAbilityToUpgrade) && chosenAbilityToUpgrade.IsValid)
                {
                    // Only a null input triggers a random pick. A wired upgrade is applied to
                    // whichever ability was chosen.
                    if (abilityUpgradeData == null)
                    {
                        abilityUpgradeData = GetRandomUpgrade(targetEntHandle, chosenAbilityToUpgrade, rarityFilterValue,
                            methodParams.worldState, methodParams.assetLibrary);
                    }

                    // The instance applied is the one the asset library returns for that guid. If
                    // either the upgrade is null or the lookup fails, the upgrade is skipped.
                    if (abilityUpgradeData != null && methodParams.assetLibrary.TryGetData(abilityUpgradeData.Guid, out AbilityUpgradeData upgradeData))
                    {
                        AbilityDBHelper.ApplyAbilityUpgrade(targetEntHandle, chosenAbilityToUpgrade, upgradeData, methodParams.worldEngine,
                            methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                    }
                }

                return GetExitNode();
            }
        }

        /// <summary>
        /// Returns null when the chosen ability's data cannot be found or when no main upgrade
        /// passes the filters. Both cases are logged as warnings.
        /// </summary>
        private static AbilityUpgradeData GetRandomUpgrade(EntityHandle targetEntHandle, Handle<AbilityInUse> chosenAbilityToUpgrade, RarityType rarityFilterValue,
            WorldState worldState, AssetLibrary assetLibrary)
        {
            var abilityDBRo = worldState.GetAbilityDBRo();
            var statusEffectDBRo = worldState.GetStatusEffectDBRo();
            UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();

            using (GenericPools.GetList<AbilityUpgradeData>( /**/ out var upgradableUpgradeList))
            {
                string chosenAbilityId = abilityDBRo.GetAbilityInUseDataId(targetEntHandle, chosenAbilityToUpgrade);
                if (assetLibrary.TryGetData(chosenAbilityId, out AbilityData chosenAbilityData))
                {
                    foreach (var abilityUpgradeData in chosenAbilityData.MainUpgrades)
                    {
                        // For example, with a filter of Rare, an upgrade of any other rarity is
                        // skipped, while with None every upgrade goes on to the status effect
                        // checks.
                        if (rarityFilterValue != RarityType.None && abilityUpgradeData.Rarity != rarityFilterValue)
                        {
                            continue;
                        }

                        StatusEffectData potentiallyUpgradableStatusEffect = abilityUpgradeData.StatusEffect;
                        // For example, an upgrade that requires effect A joins the pool only once
                        // A is on the unit and the upgrade's own effect is not yet there.
                        if (!statusEffectDBRo.TryFindStatusEffectInstanceHandle(targetEntHandle,
                            potentiallyUpgradableStatusEffect.Guid, out var existingHandle)               //Don't repeat upgrades
                        &&  (abilityUpgradeData.StatusEffectRequiredToUnlock == null ||                   //Add upgrades with no perquisites to the pool, or where the perquisite has already been added to the unit
                            statusEffectDBRo.TryFindStatusEffectInstanceHandle(targetEntHandle,
                            abilityUpgradeData.StatusEffectRequiredToUnlock.Guid, out var prerequisiteSEHandle)))
                        {
                            upgradableUpgradeList.Add(abilityUpgradeData);
                        }
                    }

                    // A second seed is requested here, so a resolution that needs a random upgrade
                    // calls IncrementPersonalRngSeed twice for the same unit.
                    RNG rng = new RNG(unitCombatDB.IncrementPersonalRngSeed(targetEntHandle));
                    if (upgradableUpgradeList.TryGetRandomElement(rng, out AbilityUpgradeData upgradeData))
                    {
                        return upgradeData;
                    }

                    // Reached when the ability's data was found but no main upgrade survived the
                    // filters.
                    Log.Warning(LogGroups.Gameplay, $"Unable to find ability to upgrade in {nameof(UpgradeRandomAbilityActionNode)}");
                }
                else
                {
                    Log.Warning(LogGroups.Gameplay, $"Unable to find ability data for ability handle: {chosenAbilityId} to upgrade in {nameof(UpgradeRandomAbilityActionNode)}");
                }

                return null;
            }
        }

        [SerializeField] [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)]
        private PortControl enter = new PortControl();

        [Node.Output(backingValue = Node.ShowBackingValue.Never, connectionType = Node.ConnectionType.Override)] [SerializeField]
        private PortControl exit = new PortControl();

        [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)] [SerializeField]
        private PortEntityHandle targetEntityHandle = new PortEntityHandle();

        [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)] [SerializeField]
        private PortAbilityUpgradeData abilityUpgradeData = new PortAbilityUpgradeData();

        [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)] [SerializeField]
        private PortRarityType rarityFilter = new PortRarityType();
    }
}
