/*
 * Lowers the mana cost of one ability owned by the caster by subtracting an amount from that
 * ability's stored mana cost adjustment. The target is picked in priority order: first an
 * explicitly chosen ability, then the ability currently being executed when sourceAbility is set,
 * otherwise a random owned ability whose mana cost is above zero. Resolve picks the target and
 * hands it to ApplyAbilityCostReduction, which updates player records and then the adjustment in
 * the ability database. The caster's personal RNG seed is advanced before any branch is chosen.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;
using UnityEngine.Assertions;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    /// <summary>
    /// Action graph node that reduces one ability's mana cost; it has a single control output, so
    /// Resolve always returns the exit node.
    /// </summary>
    [Node.NodeTint("#00A0A0")]
    public class ReduceAbilityManaCostActionNode : ActionNodeBase
    {
        public override string GetDescription()
        {
            return "Reduces the mana cost of either the triggering ability or a random ability.";
        }

        [SerializeField]
        [Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortControl enter = new PortControl();

        [SerializeField]
        [Node.Output(backingValue = Node.ShowBackingValue.Never, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortControl exit = new PortControl();

        /// <summary>
        /// When true, and no specific ability was resolved from specificAbilityData, only the
        /// ability the caster is currently executing is reduced; when false a random owned ability
        /// with a positive mana cost is chosen.
        /// </summary>
        [SerializeField]
        [Node.Input(backingValue = Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortBool sourceAbility = new PortBool();

        /// <summary>
        /// Takes priority over sourceAbility: if this resolves to ability data in the asset
        /// library, no other branch runs.
        /// </summary>
        [SerializeField]
        [Node.Input(backingValue = Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortAbilityData specificAbilityData = new PortAbilityData();

        /// <summary>
        /// Subtracted from the ability's mana cost adjustment. No sign check is made, so a negative
        /// value raises the cost.
        /// </summary>
        [SerializeField]
        [Node.Input(backingValue = Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortInteger amount = new PortInteger();

        [SerializeField]
        [Node.Input(backingValue = Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortEntityHandle targetUnitEntityHandle = new PortEntityHandle();

        /// <summary>
        /// Runs only outside preview and with a world state. It reads the port values, picks at
        /// most one ability on the caster and reduces it.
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

            // The owner is always taken from the caster in the method parameters.
            var ownerUnitEntityHandle = methodParams.casterEntityHandle;
            var sourceAbilityOnly = GetPortBool(nameof(sourceAbility), methodParams);
            var amountToReduce = GetPortInteger(nameof(amount), methodParams);
            var specificAbilityDataId = GetPortAbilityData(nameof(specificAbilityData), methodParams);

            // Advances the caster's personal seed on every resolve that gets this far, even when
            // no random pick is made later, so the caster's random sequence moves forward once per
            // resolve.
            var unitCombatRngSeed =
                methodParams.worldState.GetUnitCombatDB().IncrementPersonalRngSeed(ownerUnitEntityHandle);
            RNG rng = new RNG(unitCombatRngSeed);

            var abilityDb = methodParams.worldState.GetAbilityDB();

            // If the id is set but not found in the asset library, control falls through to the
            // sourceAbility and random branches. If it is found, the node exits here whether or
            // not the caster owns that ability.
            if (specificAbilityDataId != null && methodParams.assetLibrary.TryGetData<AbilityData>(specificAbilityDataId.Guid, out var abilityData))
            {
                // Nothing is changed when the caster has no matching ability in use.
                if (AbilityDBHelper.TryGetAbilityInUseHandleFromAbilityOrAscensions(ownerUnitEntityHandle,
                        abilityData, abilityDb, out var foundAbilityInUseHandle))
                {
                    ApplyAbilityCostReduction(ownerUnitEntityHandle, foundAbilityInUseHandle, amountToReduce, methodParams.worldEngine,
                        methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                }

                return GetExitNode();
            }

            if (sourceAbilityOnly)
            {
                // An empty or null name means nothing is being executed, so no ability is reduced.
                string abilityName = abilityDb.GetAbilityBeingExecuted(ownerUnitEntityHandle);
    
                if (!string.IsNullOrEmpty(abilityName))
                {
                    var foundAbilityInUseHandle = abilityDb.FindAbilityInUseByDataId(ownerUnitEntityHandle, abilityName);
                    // An invalid handle means the executing ability's data id is not among the
                    // caster's abilities in use; nothing is changed.
                    if (foundAbilityInUseHandle.IsValid)
                    {
                        ApplyAbilityCostReduction(ownerUnitEntityHandle, foundAbilityInUseHandle, amountToReduce, methodParams.worldEngine,
                            methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                    }
                }
            }
            else
            {
                var unitCombatDBRo = methodParams.worldState.GetUnitCombatDBRo();
                var abilityDBRo = methodParams.worldState.GetAbilityDBRo();
                // The pooled list only lives inside this using block, so the candidates are copied
                // into it rather than kept afterwards.
                using (GenericPools.GetList<Handle<AbilityInUse>>(out var allAbilitiesInUseHandles))
                {
                    allAbilitiesInUseHandles.AddRange(abilityDb.GetAllAbilitiesInUse(ownerUnitEntityHandle));

                    // Walks backwards so RemoveAt does not shift entries not yet visited. With
                    // costs [3, 0, 2], index 2 is kept, index 1 is removed and index 0 is kept,
                    // leaving two candidates.
                    for (int i = allAbilitiesInUseHandles.Count - 1; i >= 0; i--)
                    {
                        int manaCost = AbilityDBHelper.GetAbilityManaCost(ownerUnitEntityHandle, allAbilitiesInUseHandles[i],
                            abilityDBRo, unitCombatDBRo, methodParams.assetLibrary);

                        // Abilities that already cost zero or less are not candidates, so the
                        // reduction is never spent on a free ability.
                        if (manaCost <= 0)
                        {
                            allAbilitiesInUseHandles.RemoveAt(i);
                        }
                    }


                    if (allAbilitiesInUseHandles.Count > 0)
                    {
                        // The pick uses the seeded RNG, so the same seed chooses the same ability.
                        var selectedAbilityInUseHandle = allAbilitiesInUseHandles.RandomElement(rng, out int _);
                        ApplyAbilityCostReduction(ownerUnitEntityHandle, selectedAbilityInUseHandle, amountToReduce, methodParams.worldEngine,
                            methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                    }
                }
            }

            return GetExitNode();
        }

        /// <summary>
        /// Shared by all three branches of Resolve so each target is handled the same way.
        /// </summary>
        private static void ApplyAbilityCostReduction(EntityHandle actionOwnerEntityHandle,
            Handle<AbilityInUse> abilityInUseHandle, int amount, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var abilityDb = worldState.GetAbilityDB();
            
            // Runs before the adjustment is written, so the records helper sees the ability while
            // its stored adjustment still holds the old value.
            PlayerRecordHelper.UpdateAbilityCostReductionPlayerRecords(
                    actionOwnerEntityHandle, abilityInUseHandle, amount, worldEngine,
                    worldState, assetLibrary, worldStateChanges);
            
            // The adjustment accumulates across calls: a stored value of -1 with amount 2 becomes
            // -3.
            var manaCostAdjustment = abilityDb.GetManaCostAdjustment(actionOwnerEntityHandle, abilityInUseHandle);
            manaCostAdjustment -= amount;
            abilityDb.SetManaCostAdjustment(actionOwnerEntityHandle, abilityInUseHandle, manaCostAdjustment);
        }
    }
}
