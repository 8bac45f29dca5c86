/*
 * Deals flat damage to every enemy-team unit in the combat zone of the unit wired to ignoredUnit,
 * except that unit itself. Resolve looks up the zone and walks its enemy units, dropping the
 * excluded, near-death and invulnerable ones. For each remaining unit it asks
 * GetDamageHelperParams for a DamageHelper.Params with crit, dodge, damage multiplication and
 * on-hit procs switched off. Each params set goes through DamageHelper.GetDamage, and the result
 * goes into DamageHelper.ApplyDamage, which records effects in the shared WorldStateChanges. Every
 * return path hands back GetExitNode().
 */
using System.Collections.Generic;
using FixedPointy;
using LansaLix;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class ShockedDamageActionNode : ActionNodeBase
    {
        public override string GetDescription()
        {
            return "Applies amount indirect damage to a target unitId. \n\nThis will ignore Critical damage and Damage multiplication. In effect, applying only flat damage.";
        }

        /// <summary>
        /// Control-flow ports; every path through Resolve ends by returning GetExitNode().
        /// </summary>
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortControl enter = new();
        [SerializeField, Output(backingValue: ShowBackingValue.Never, connectionType: ConnectionType.Override)]
        PortControl exit = new();
        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortInteger amount = new();
        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortEntityHandle ignoredUnit = new();
        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortEntityHandle sourceUnitEntityHandle= new();
        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortActionTags actionTags  = new();
        [SerializeField]
        [Input (backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortBool ignoreShields  = new();
        [SerializeField]
        [Tooltip("If true will deal exactly the flat damage ignoring all modifiers except opponent shield.")]
        [Input (backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortBool dealLiteralFlatDamage = new();
        
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Without a mutable world state no unit can be damaged, so control passes on without
            // touching anything, even when a read-only state is present.
            if (methodParams.worldState == null)
            {
                return GetExitNode();
            }
            
            // The read-only databases are fetched once and shared by every per-unit params set.
            var unitCombatDbRo = methodParams.worldStateRo.GetUnitCombatDBRo();
            var abilityDbRo = methodParams.worldStateRo.GetAbilityDBRo();
            
            // Named targetUnitHandle, but it holds the ignoredUnit input, which locates the zone
            // and is excluded in the loop.
            var targetUnitHandle = GetPortEntityHandle("ignoredUnit", methodParams);
            var amountInt = GetPortInteger("amount", methodParams);
            
            var targetCombatZone = methodParams.worldState.GetUnitCombatDBRo().GetCombatZoneEntityHandle(targetUnitHandle);
            // Only Team.Enemy units are listed; the two false flags are passed as they stand.
            var enemyUnits = methodParams.worldState.GetUnitCombatDBRo().GetUnitsInCombatZone(targetCombatZone, Team.Enemy, false, false);

            foreach (var unit in enemyUnits)
            {
                if (unit == targetUnitHandle)
                {
                    continue;
                }

                // Units already near death take no further hit from this node.
                if (methodParams.worldState.GetUnitCombatDBRo().GetIsNearDeath(unit))
                {
                    continue;
                }

                // Invulnerable units are skipped before any params are built, so they cost no
                // action-data lookup.
                if (unitCombatDbRo.GetInvulnerable(unit))
                {
                    continue;
                }

                // previewOnly is false on this path. A false return, meaning the action data was
                // missing, skips this unit only, and the loop continues.
                if (GetDamageHelperParams(unit, amountInt , methodParams, unitCombatDbRo, abilityDbRo, false, worldStateChanges, out var value))
                {
                    // GetDamage turns the flat params into a final amount. Its crit and dodge
                    // flags are forwarded as returned, even though both are disabled in the
                    // params.
                    var damageResult = DamageHelper.GetDamage(value);
                    DamageHelper.ApplyDamage(damageResult.FinalDamageAmount, damageResult.CritSuccess, damageResult.DodgeSuccess, value, methodParams.worldEngine, methodParams.playerRecordUpdateParams, worldStateChanges);
                }
            }

            return GetExitNode();
        }
        
        /// <summary>
        /// Builds the damage params for one target. The ports are read again on each call, so every
        /// enemy gets the same owner, tags and flags and only targetHandle differs. Returns false,
        /// with value left at default, when the asset library has no action data for
        /// methodParams.actionData.Guid.
        /// </summary>
        bool GetDamageHelperParams(
            EntityHandle targetHandle,
            int setAmount,
            ActionNodeMethodParameters methodParams,
            UnitCombatDB.IReadonly unitCombatDbRo,
            AbilityDB.IReadonly abilityDbRo,
            bool previewOnly,
            WorldStateChanges worldStateChanges,
            out DamageHelper.Params value)
        {
            value = default;
            
            var sourceUnitEntityHandle = GetPortEntityHandle("sourceUnitEntityHandle", methodParams);
            var dealLiteralFlatDamage = GetPortBool("dealLiteralFlatDamage", methodParams);
            var ignoreShield = GetPortBool("ignoreShields", methodParams);
            // A new list on every call, so params built for different units never share one tag
            // list.
            var actionTags = new List<string>();
            GetPortActionTags("actionTags", methodParams, actionTags);
            
            // Find SharedSOs action data
            ActionData actionData;
            if (!methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out actionData))
            {
                Log.Error(LogGroups.GameData, "Unable to retrieve SharedSOs version of ActionData with guid: " + methodParams.actionData.Guid);
                return false;
            }
            
            // useFlatAmount with flatAmount carries the raw amount, and allowCrit, allowDodge,
            // allowDamageMult and allowOnHittingProc are all false. With amount 10 the damage
            // therefore starts from 10 with no roll or multiplier.
            value = new DamageHelper.Params
            {
                useFlatAmount = true,
                flatAmount = setAmount,
                ownerEntityHandle = sourceUnitEntityHandle,
                targetEntityHandle = targetHandle,
                allowCrit = false,
                allowDodge = false,
                allowDamageMult = false,
                ignoreShield = ignoreShield,
                allowOnHittingProc = false,
                matchingTags = actionTags,
                unitCombatDbRo = unitCombatDbRo,
                abilityDbRo = abilityDbRo,
                worldEngine = methodParams.worldEngine,
                worldState = methodParams.worldState,
                worldStateRo = methodParams.worldStateRo,
                assetLibrary = methodParams.assetLibrary,
                worldStateChanges =  worldStateChanges,
                dealLiteralFlatDamage = dealLiteralFlatDamage,
                actionData = actionData,
                abilityData = methodParams.abilityData,
                abilityInUseHandle = methodParams.abilityInUseHandle,
                parentAbilityInUseHandle = methodParams.parentAbilityInUseHandle,
                statusEffectData = methodParams.statusEffectData,
                lootableData = methodParams.lootableData
            };
            
            return true;
        }
    }
}
