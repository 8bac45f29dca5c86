/*
 * Deals a fixed amount of flat damage to each enemy-team unit that shares a combat zone with a
 * given unit, apart from that unit itself. Resolve finds the zone from the ignoredUnit port and
 * filters the units in it. For each remaining unit it builds a DamageHelper.Params through
 * GetDamageHelperParams, then runs DamageHelper.GetDamage followed by DamageHelper.ApplyDamage.
 * The params switch off crit, dodge, damage multipliers and on-hit procs, so only the flat amount
 * and shield handling stay in play. All changes go into the WorldStateChanges passed in, and every
 * path returns the exit node.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTintAttribute("#00A0A0")]
    public sealed class ShockedDamageActionNode : ActionNodeBase
    {
        /// <summary>
        /// Control-flow input. The graph enters the node here and leaves through the exit port
        /// below.
        /// </summary>
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortControl enter = new PortControl();

        [XNode.Node.Output(backingValue: XNode.Node.ShowBackingValue.Never, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortControl exit = new PortControl();

        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortInteger amount = new PortInteger();

        /// <summary>
        /// This unit decides which combat zone is searched, and it is itself excluded from the
        /// damage.
        /// </summary>
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortEntityHandle ignoredUnit = new PortEntityHandle();

        /// <summary>
        /// Recorded as the owner of each damage event. It plays no part in choosing targets.
        /// </summary>
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortEntityHandle sourceUnitEntityHandle = new PortEntityHandle();

        /// <summary>
        /// These tags are copied into each damage event's matchingTags.
        /// </summary>
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortActionTags actionTags = new PortActionTags();

        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortBool ignoreShields = new PortBool();

        [Tooltip("If true will deal exactly the flat damage ignoring all modifiers except opponent shield.")]
        [SerializeField][XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        private PortBool dealLiteralFlatDamage = new PortBool();

        public override string GetDescription()
        {
            return "Applies amount indirect damage to a target unitId. \n\nThis will ignore Critical damage and Damage multiplication. In effect, applying only flat damage.";
        }
        
        /// <summary>
        /// Damage cannot be applied without a writable world state, so the node exits without
        /// touching any unit.
        /// </summary>
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges) {
            if (methodParams.worldState == null) {
                return GetExitNode();
            }
            
            var unitCombatDbRo = methodParams.worldStateRo.GetUnitCombatDBRo();
            var abilityDbRo = methodParams.worldStateRo.GetAbilityDBRo();
            EntityHandle ignoredUnitHandle = GetPortEntityHandle("ignoredUnit", methodParams);
            int damageAmount = GetPortInteger("amount", methodParams);
            
            
            // The search area is the ignored unit's own combat zone, not the owner's.
            var combatZoneEntityHandle = methodParams.worldState.GetUnitCombatDBRo().GetCombatZoneEntityHandle(ignoredUnitHandle);
            var combatantHandles = methodParams.worldState.GetUnitCombatDBRo().GetUnitsInCombatZone(combatZoneEntityHandle, Team.Enemy, false, false);
            
            // Example: with amount 30 and enemies A (the ignored unit), B (near death), C
            // (invulnerable) and D, only D is damaged. A, B and C are skipped before any params
            // are built.
            foreach (var combatantHandle in combatantHandles) {
                if (combatantHandle == ignoredUnitHandle) {
                    continue;
                }
            
                if (methodParams.worldState.GetUnitCombatDBRo().GetIsNearDeath(combatantHandle)) {
                    continue;
                }

                // If the unit is invulnerable, we need to do nothing.
                if (unitCombatDbRo.GetInvulnerable(combatantHandle)) {
                    continue;
                }

                // Params are rebuilt for each target, so the ports are re-read and the ActionData
                // lookup is repeated. A failed lookup logs an error and skips only that target,
                // and the loop keeps running.
                if (!GetDamageHelperParams(combatantHandle, damageAmount, methodParams, unitCombatDbRo, abilityDbRo, false, worldStateChanges, out var damageParams)) {
                    continue;
                }

                // GetDamage turns the flat amount into the final figure under the switches set in
                // the params. Its crit and dodge results are passed on to ApplyDamage unchanged.
                var damageResult = DamageHelper.GetDamage(damageParams);
                DamageHelper.ApplyDamage(damageResult.FinalDamageAmount, damageResult.CritSuccess, damageResult.DodgeSuccess, damageParams, methodParams.worldEngine, methodParams.playerRecordUpdateParams, worldStateChanges);
            }
            
            return GetExitNode();
        }
        
        /// <summary>
        /// Fills a DamageHelper.Params for one target from the node's ports and the caller's
        /// context. It returns false, with value left at default, when the SharedSOs ActionData for
        /// the running action cannot be found.
        /// </summary>
        private bool GetDamageHelperParams(EntityHandle targetHandle, int setAmount, ActionNodeMethodParameters methodParams, UnitCombatDB.IReadonly unitCombatDbRo, AbilityDB.IReadonly abilityDbRo, bool previewOnly, WorldStateChanges worldStateChanges, out DamageHelper.Params value)
        {
            value = default;

            var ownerHandle = GetPortEntityHandle("sourceUnitEntityHandle", methodParams);
            var ignoreShields = GetPortBool("ignoreShields", methodParams);
            bool dealLiteralFlatDamage = GetPortBool("dealLiteralFlatDamage", methodParams);

            // A new list is made on each call, so each target's params hold their own tag list.
            List<string> actionTags = new();
            GetPortActionTags("actionTags", methodParams, actionTags);

            // The params need the SharedSOs ActionData rather than the one in methodParams, so it
            // is looked up by guid.
            if (!methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out LansaLix.Ares.SharedSOs.ActionData actionData, true))
            {
                Log.Error(LogGroups.GameData, "Unable to retrieve SharedSOs version of ActionData with guid: "  + methodParams.actionData.Guid);
                return false;
            }

            // Flat mode uses the amount port's value. The flags below then turn off crit, dodge,
            // damage multiplication and on-hit procs for the hit.
            value.useFlatAmount = true;
            value.flatAmount = setAmount;
            
            value.ownerEntityHandle = ownerHandle;
            value.targetEntityHandle = targetHandle;
            value.allowCrit = false;
            value.allowDodge = false;
            value.allowDamageMult = false;
            value.ignoreShield = ignoreShields;
            value.allowOnHittingProc = false;
            value.matchingTags = actionTags;

            value.unitCombatDbRo = unitCombatDbRo;
            value.abilityDbRo = abilityDbRo;
            value.worldEngine = methodParams.worldEngine;
            value.worldState = methodParams.worldState;
            value.worldStateRo = methodParams.worldStateRo;
            value.assetLibrary = methodParams.assetLibrary;
            value.worldStateChanges = worldStateChanges;
            value.dealLiteralFlatDamage = dealLiteralFlatDamage;
            value.actionData = actionData;
            value.abilityData = methodParams.abilityData;
            value.abilityInUseHandle = methodParams.abilityInUseHandle;
            value.parentAbilityInUseHandle = methodParams.parentAbilityInUseHandle;
            value.statusEffectData = methodParams.statusEffectData;
            value.lootableData = methodParams.lootableData;

            return true;
        }
    }
}
