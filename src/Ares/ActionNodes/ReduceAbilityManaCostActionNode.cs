/*
 * Lowers the mana cost of one of the caster's abilities by subtracting an amount from that
 * ability's stored mana cost adjustment. The ability is chosen in a fixed order. First comes the
 * port's specific ability, if it resolves to shared data. Otherwise, when sourceAbility is true,
 * it is the ability currently being executed. Otherwise it is a random ability in use whose mana
 * cost is above zero. Every reduction goes through ApplyAbilityCostReduction, which updates player
 * records and then writes the new adjustment back to the AbilityDB.
 */
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using LansaLix.Ares.WorldHandle;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public class ReduceAbilityManaCostActionNode : ActionNodeBase
    {
        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        private PortControl enter = new PortControl();

        [SerializeField]
        [Output(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        private PortControl exit = new PortControl();

        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        private PortBool sourceAbility = new PortBool();

        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        private PortAbilityData specificAbilityData = new PortAbilityData();

        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        private PortInteger amount = new PortInteger();

        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        PortEntityHandle targetUnitEntityHandle = new PortEntityHandle();


        public override string GetDescription()
        {
            return "Reduces the mana cost of either the triggering ability or a random ability.";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
                return GetExitNode();

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // The unit is the caster from methodParams, so every lookup and change below concerns
            // the caster's abilities.
            EntityHandle unit = methodParams.casterEntityHandle ; 
            bool sourceAbility = GetPortBool(nameof(this.sourceAbility), methodParams);
            int amount = GetPortInteger(nameof(this.amount), methodParams);
            AbilityData abilityData = GetPortAbilityData(nameof(specificAbilityData), methodParams);

            // IncrementPersonalRngSeed is called on every non-preview resolution that gets this
            // far, even when the random branch below is never reached.
            RNG rng = new RNG(methodParams.worldState.GetUnitCombatDB().IncrementPersonalRngSeed(unit));
            AbilityDB abilityDB = methodParams.worldState.GetAbilityDB();
            // When a specific ability resolves to shared data, the node returns after this block
            // whether or not the caster owns it, so the sourceAbility and random branches are
            // skipped. A match on the ability or one of its ascensions counts.
            if (abilityData != null && methodParams.assetLibrary.TryGetData(abilityData.Guid, out SharedSOs.AbilityData sharedAbilityData))
            {
                if (AbilityDBHelper.TryGetAbilityInUseHandleFromAbilityOrAscensions(unit, sharedAbilityData, abilityDB, out Handle<AbilityInUse> abilityInUseHandle))
                {
                    ApplyAbilityCostReduction(unit, abilityInUseHandle, amount, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                }

                return GetExitNode();
            }


            if (sourceAbility)
            {
                // With a null or empty id, or no ability in use matching it, no reduction is made.
                string idOfAbilityBeingExecuted = abilityDB.GetAbilityBeingExecuted(unit);
                if (!string.IsNullOrEmpty(idOfAbilityBeingExecuted))
                {
                    Handle<AbilityInUse> abilityBeingExecutedHandle = abilityDB.FindAbilityInUseByDataId(unit, idOfAbilityBeingExecuted);
                    if (abilityBeingExecutedHandle.IsValid)
                    {
                        ApplyAbilityCostReduction(unit, abilityBeingExecutedHandle, amount, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                    }
                }
            }
            else
            {
                UnitCombatDB.IReadonly unitCombatDB = methodParams.worldState.GetUnitCombatDBRo();
                AbilityDB.IReadonly abilityDBRo = methodParams.worldState.GetAbilityDBRo();

                using UsingGenericPoolObject<List<Handle<AbilityInUse>>> allAbilitiesInUseHandles = GenericPools.GetList(out List<Handle<AbilityInUse>> allAbilityInUseGuids);
                allAbilityInUseGuids.AddRange(abilityDB.GetAllAbilitiesInUse(unit));

                // The list is walked backwards so RemoveAt does not shift entries not yet checked.
                // Example: costs [3, 0, 2] drop index 1, leaving the first and last to pick from.
                for (int i = allAbilityInUseGuids.Count - 1; i >= 0; i--)
                {
                    if (AbilityDBHelper.GetAbilityManaCost(unit, allAbilityInUseGuids[i], abilityDBRo, unitCombatDB, methodParams.assetLibrary) <= 0)
                    {
                        allAbilityInUseGuids.RemoveAt(i);
                    }
                }

                // If no ability costs more than 0, nothing is reduced and the RNG is not drawn
                // from.
                if (allAbilityInUseGuids.Count > 0)
                {
                    Handle<AbilityInUse> abilityInUseHandle = allAbilityInUseGuids.RandomElement(rng, out int randomIndex);
                    ApplyAbilityCostReduction(unit, abilityInUseHandle, amount, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                }
            }

            return GetExitNode();
        }

        /// <summary>
        /// The cost is lowered through an adjustment rather than changed directly: with amount 2
        /// and a current adjustment of -1, the stored value becomes -3. A negative amount raises
        /// the adjustment instead, as nothing here checks its sign. Player records are updated
        /// before the adjustment is read and written.
        /// </summary>
        private static void ApplyAbilityCostReduction(EntityHandle actionOwnerEntityHandle, Handle<AbilityInUse> abilityInUseHandle, int amount, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            AbilityDB abilityDB = worldState.GetAbilityDB();
            PlayerRecordHelper.UpdateAbilityCostReductionPlayerRecords(actionOwnerEntityHandle, abilityInUseHandle, amount, worldEngine, worldState, assetLibrary, worldStateChanges);
            int manaCostAdjustment = abilityDB.GetManaCostAdjustment(actionOwnerEntityHandle, abilityInUseHandle);
            manaCostAdjustment -= amount;
            abilityDB.SetManaCostAdjustment(actionOwnerEntityHandle, abilityInUseHandle, manaCostAdjustment);
        }
    }
}
