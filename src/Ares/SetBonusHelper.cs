/*
 * Maps a set-bonus stat's count to a tier of a VestigeSetData from global game data, and keeps
 * that tier's status effects on a unit in step with the count. A lookup goes from stat guid to set
 * data (first match), then from count to the highest tier reached. When a set-bonus stat changes,
 * ModifySetBonus compares the old and new tiers and swaps status effects only when the tier
 * differs.
 */
using FixedPointy;
using LansaLix.SharedDataLoader;
using LansaLix.Ares.WorldHandle;
using LansaLix.Ares.SharedSOs;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public static class SetBonusHelper
    {
        public static bool TryGetSetBonusTier(string setBonusStatGuid, EntityHandle entityHandle, out VestigeSetTier setBonusTierOut, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // The unit's current functional stat value is used as the count and passed to the
            // count overload.
            int statCount = worldState.GetUnitCombatDBRo().GetFunctionalStat(entityHandle, setBonusStatGuid);
            return TryGetSetBonusTier(setBonusStatGuid, statCount, out setBonusTierOut, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        public static bool TryGetSetBonusTier(string setBonusStatGuid, int statCount, out VestigeSetTier setBonusTierOut, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            VestigeSetTier setBonusTier = null;
            // The result is false when the stat guid names no set bonus or the count reaches no
            // tier, and setBonusTierOut is then null.
            if (TryGetSetBonusFromStat(setBonusStatGuid, out VestigeSetData setBonus, worldEngine, worldState, assetLibrary, worldStateChanges))
            {
                if (TryGetSetBonusTier(statCount, setBonus, out setBonusTier))
                {
                    setBonusTierOut = setBonusTier;
                    return true;
                }
            }

            setBonusTierOut = setBonusTier;
            return setBonusTier != null;
        }

        public static bool TryGetSetBonusTier(int statCount, VestigeSetData setBonus, out VestigeSetTier setBonusTierOut)
        {
            int statThreshold = 0;
            VestigeSetTier setBonusTier = null;

            // loop through each tier to find what level of set bonus to apply based on the stat count
            foreach (VestigeSetTier tier in setBonus.SetTiers)
            {
                // The tier with the highest threshold not above statCount is kept, and on equal
                // thresholds the later tier wins. For example, thresholds 2, 4 and 6 with count 5
                // select the 4 tier, and count 1 selects none. Tier order in SetTiers does not
                // change the result here.
                if (statCount >= tier.StatThreshold && tier.StatThreshold >= statThreshold)
                {
                    statThreshold = tier.StatThreshold;
                    setBonusTier = tier;
                }
            }

            setBonusTierOut = setBonusTier;
            return setBonusTier != null;
        }

        public static bool TryGetSetBonusFromStat(string setBonusStatGuid, out VestigeSetData setBonusOut, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            // The first set whose SetBonusStatGuid equals the given guid is returned, and later
            // sets are not checked.
            foreach (VestigeSetData setBonus in globalGameData.SetBonuses.SetBonusDatas)
            {
                if (setBonus.SetBonusStatGuid == setBonusStatGuid)
                {
                    setBonusOut = setBonus;
                    return true;
                }
            }

            setBonusOut = null;
            return false;
        }

        public static bool TryGetIsSetBonusMaxLevel(EntityHandle entityHandle, string statDataGuid, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, out bool isMaxLevel)
        {
            isMaxLevel = false;
            if (TryGetSetBonusFromStat(statDataGuid, out VestigeSetData setBonusData, worldEngine, worldState, assetLibrary, worldStateChanges))
            {
                int currentStat = worldState.GetUnitCombatDB().GetFunctionalStat(entityHandle, statDataGuid);
                IReadOnlyList<VestigeSetTier> setBonusTiers = setBonusData.SetTiers;
                // The last tier is treated as the top one, so SetTiers must be non-empty and its
                // last entry must carry the highest threshold.
                int maxSetTierStatThreshold = setBonusTiers[setBonusTiers.Count - 1].StatThreshold;

                // For example, a last threshold of 6 with stat 7 gives true, and stat 5 gives
                // false.
                isMaxLevel = currentStat >= maxSetTierStatThreshold;
                return true;
            }

            Log.Warning(LogGroups.Gameflow, "Querying IsSetBoOnusMaxLevel on a non-set bonus stat");
            return false;
        }

        public static void ModifySetBonus(EntityHandle entityHandle, string statDataGuid, int previousStatCount, int newStatCount, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // dont do anything if the count hasn't changed
            if (newStatCount == previousStatCount)
            {
                return;
            }

            StatusEffectDB.IReadonly statusEffectDBRo = worldState.GetStatusEffectDBRo();

            // find the set bonus data for this stat
            if (TryGetSetBonusFromStat(statDataGuid, out VestigeSetData setBonus, worldEngine, worldState, assetLibrary, worldStateChanges))
            {
                // get the tier for the previous stat count (if it was valid)
                bool foundPreviousTier = TryGetSetBonusTier(previousStatCount, setBonus, out VestigeSetTier previousSetBonusTier);

                // get the tier for the new stat count (if it is valid)
                bool foundNewTier = TryGetSetBonusTier(newStatCount, setBonus, out VestigeSetTier newSetBonusTier);

                // we dont have a valid tier for the old count, and we aren't going to change to any value tier, return
                if (!foundNewTier && !foundPreviousTier)
                {
                    // A count that stays below every threshold, both before and after, changes
                    // nothing.
                    return;
                }

                // we found both tiers, and they are the same, no change to the set bonus, return
                if (foundPreviousTier && foundNewTier && previousSetBonusTier == newSetBonusTier)
                {
                    return;
                }

                // we found a valid previous tier, remove its status effect
                if (foundPreviousTier)
                {
                    // Removal runs before adding, so for an effect guid listed in both tiers the
                    // removal happens first and the add second. For example, with thresholds 2 and
                    // 4, a count change from 3 to 5 drops the 2 tier's effects and applies the 4
                    // tier's, while a change from 5 to 1 only drops them.
                    foreach (string tierEffectGuid in previousSetBonusTier.TierStatusEffectsGuids)
                    {
                        // Effects not found on the unit are skipped without a warning.
                        if (statusEffectDBRo.TryFindStatusEffectInstanceHandle(entityHandle, tierEffectGuid, out Handle<StatusEffect> statusEffectInstanceHandle))
                        {
                            StatusEffectHelper.RemoveStatusEffect(entityHandle, 1, tierEffectGuid, statusEffectInstanceHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                    }
                }

                // we found a valid new tier, apply its status effect
                if (foundNewTier)
                {
                    foreach (string tierEffectGuid in newSetBonusTier.TierStatusEffectsGuids)
                    {
                        // The unit is both source and target of each tier effect, with no source
                        // action.
                        StatusEffectHelper.AddStatusEffect(entityHandle, entityHandle, 1, tierEffectGuid, sourceActionDataId: null, worldEngine: worldEngine, worldState: worldState, assetLibrary: assetLibrary, worldStateChanges: worldStateChanges);
                    }
                }
            }
        }
    }
}
