/*
 * Decides whether a unit can afford an ability and applies clamped changes to a unit's resource
 * counts. Ability costs are computed lazily from the ability data, cost-reducing stats and mana
 * adjustments. The Set, Add and Subtract entry points read the current count and route through one
 * clamping step, which writes the database and records a WorldStateChangeModifyResource only when
 * the value actually changes.
 */
using LansaLix.Ares.WorldHandle;
using System.Collections.Generic;
using System;
using FixedPointy;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public static class UnitResourceDBHelper
    {
        public static bool CanPlayAbility(AbilityData abilityData, Handle<AbilityInUse> abilityInUseHandle, AbilityDB.IReadonly abilityDB, UnitResourceDB.IReadonly unitResourceDbRo, UnitCombatDB.IReadonly unitCombatDbRo, EntityHandle forUnitHandle, out IEnumerable<AbilityAdjustedResourceCost> resourceCosts)
        {
            // God mode skips the cooldown and cost checks entirely and reports no costs.
            if (unitCombatDbRo.GetGodModeEnabled(forUnitHandle))
            {
                resourceCosts = Array.Empty<AbilityAdjustedResourceCost>();
                return true;
            }

            // Any nonzero remaining cooldown blocks the ability before costs are computed, also
            // with empty costs.
            if (abilityDB.GetAbilityCooldownTurnCount(forUnitHandle, abilityInUseHandle) != 0)
            {
                resourceCosts = Array.Empty<AbilityAdjustedResourceCost>();
                return false;
            }

            // This is a lazy sequence: the loop below enumerates it, and a caller enumerating the
            // out value runs the cost calculation again. The loop stops at the first cost the unit
            // cannot pay.
            resourceCosts = GetAbilityAdjustedResourceCosts(abilityData, forUnitHandle, unitCombatDbRo, abilityDB);

            foreach (var resourceCost in resourceCosts)
            {
                if (!unitResourceDbRo.CanPayResourceCost(forUnitHandle, resourceCost.ResourceType, resourceCost.Amount))
                {
                    return false;
                }
            }

            return true;
        }

        public static IEnumerable<AbilityAdjustedResourceCost> GetAbilityAdjustedResourceCosts(AbilityData abilityData, EntityHandle forUnitHandle, UnitCombatDB.IReadonly unitCombatDbRo, AbilityDB.IReadonly abilityDbRo)
        {
            foreach (var resourceCost in abilityData.GetResourceCosts())
            {
                int costAmount = resourceCost.Amount;

                if (resourceCost.TryGetCostReducingStat(out var costReducingStat))
                {
                    var reduction = unitCombatDbRo.GetFunctionalStat(forUnitHandle, costReducingStat.Guid);
                    // Each floor applies separately: a cost of 5 with a reduction of 7 becomes 0,
                    // and a mana adjustment of +3 then gives 3, not 1.
                    costAmount = Math.Max(costAmount - reduction, 0);
                }

                if (resourceCost.ResourceType == ResourceType.ManaPoints)
                {
                    // The mana adjustment is looked up on the unit's ability-in-use matching this
                    // ability's Guid; if none is found, the cost after reduction stands.
                    var abilityInUseHandle = abilityDbRo.FindAbilityInUseByDataId(forUnitHandle, abilityData.Guid, false);
                    if (abilityInUseHandle.IsValid)
                    {
                        var manaAdjustment = abilityDbRo.GetManaCostAdjustment(forUnitHandle, abilityInUseHandle);
                        costAmount += manaAdjustment;
                        costAmount = Math.Max(costAmount, 0);
                    }
                }

                yield return new AbilityAdjustedResourceCost
                {
                    ResourceType = resourceCost.ResourceType,
                    Amount = costAmount,
                };
            }
        }

        public static void SetResource(UnitResourceDB unitResourceDb, UnitCombatDB.IReadonly unitCombatDbRo,
            EntityHandle unitEntityHandle,
            ResourceType type,
            int newValue,
            bool clampUpperBound,
            GameplayChangeContext context,
            WorldStateChanges worldStateChanges)
        {
            int currentValue = unitResourceDb.GetResourceCount(unitEntityHandle, type);

            // The lower clamp is always on, so a resource never ends below 0 through these entry
            // points.
            SetClampedResource(unitResourceDb, unitCombatDbRo, unitEntityHandle, type, currentValue, newValue, clampLowerBound: true, clampUpperBound, context, worldStateChanges);
        }

        public static void AddResource(UnitResourceDB unitResourceDb, UnitCombatDB.IReadonly unitCombatDbRo,
            EntityHandle unitEntityHandle,
            ResourceType type,
            int amountToAdd,
            bool clampUpperBound,
            GameplayChangeContext context,
            WorldStateChanges worldStateChanges)
        {
            int currentValue = unitResourceDb.GetResourceCount(unitEntityHandle, type);

            SetClampedResource(unitResourceDb, unitCombatDbRo, unitEntityHandle, type, currentValue, currentValue + amountToAdd, clampLowerBound: true, clampUpperBound, context, worldStateChanges);
        }

        public static void SubtractResource(UnitResourceDB unitResourceDb, UnitCombatDB.IReadonly unitCombatDbRo,
            EntityHandle unitEntityHandle,
            ResourceType type,
            int amountToSubtract,
            bool clampUpperBound,
            GameplayChangeContext context,
            WorldStateChanges worldStateChanges)
        {
            int currentValue = unitResourceDb.GetResourceCount(unitEntityHandle, type);

            // Example: current 3 minus 5 gives -2, which the lower clamp raises to 0.
            SetClampedResource(unitResourceDb, unitCombatDbRo, unitEntityHandle, type, currentValue, currentValue - amountToSubtract, clampLowerBound: true, clampUpperBound, context, worldStateChanges);
        }

        private static void SetClampedResource(UnitResourceDB unitResourceDb, UnitCombatDB.IReadonly unitCombatDbRo,
            EntityHandle unitEntityHandle,
            ResourceType type,
            int amountPrevious,
            int newValue,
            bool clampLowerBound,
            bool clampUpperBound,
            GameplayChangeContext context,
            WorldStateChanges worldStateChanges)
        {
            int clampedNewValue = newValue;

            if (clampLowerBound)
            {
                clampedNewValue = Math.Max(0, newValue);
            }

            // The upper bound is the unit's functional stat for the type's max stat; types with no
            // such stat are only clamped at 0. With current 8, add 5 and a max of 10, 13 becomes
            // 10.
            var maxStatGuid = ResourceTypeHelper.GetEquivalentMaxStatDataGuid(type);
            if (clampUpperBound && !string.IsNullOrEmpty(maxStatGuid))
            {
                var unitFunctionalStatValue = unitCombatDbRo.GetFunctionalStat(unitEntityHandle, maxStatGuid);
                clampedNewValue = Math.Min(clampedNewValue, unitFunctionalStatValue);
            }

            // Unchanged values write nothing and add no world state change; amountPrevious is the
            // count the caller read just before, so the change records both old and new values.
            if (clampedNewValue != amountPrevious)
            {
                unitResourceDb.SetResourceCount(unitEntityHandle, type, clampedNewValue);
                worldStateChanges.Add(new WorldStateChangeModifyResource(unitEntityHandle, type, amountPrevious, clampedNewValue, context));
            }
        }
    }
}
