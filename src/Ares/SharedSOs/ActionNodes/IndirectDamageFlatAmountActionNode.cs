/*
 * Deals a fixed integer amount of indirect damage, with critical hits, dodge, damage
 * multiplication and on-hitting procs switched off. A flag can request literal flat damage, and a
 * stack count is passed along. Resolve and CollectDamage both call GetDamageHelperParams, which
 * reads the input ports and fetches the action's ActionData from the asset library, then calls
 * DamageHelper.GetDamage. Resolve applies the final amount to the world, while CollectDamage only
 * returns the computed amounts. A failed ActionData lookup skips the damage, but both methods
 * still return the exit node.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using XNode;
using static XNode.Node;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    /// <summary>
    /// Only the editor colour is set here. Every port is serialized so the graph asset keeps wiring
    /// and unconnected values.
    /// </summary>
    [Node.NodeTint("#00A0A0")]
    public sealed class IndirectDamageFlatAmountActionNode : ActionNodeBase
    {
        /// <summary>
        /// These control ports carry flow in and out. The data ports further down are read by
        /// string name in GetDamageHelperParams.
        /// </summary>
        [SerializeField]
        [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
        PortControl enter = new PortControl();
        [SerializeField]
        [Node.Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
        PortControl exit = new PortControl();
        /// <summary>
        /// This is the raw damage value. It goes to Params as flatAmount with useFlatAmount set,
        /// instead of the percent and stat inputs used by the percentage node.
        /// </summary>
        [SerializeField]
        [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
        PortInteger amount = new PortInteger();
        [SerializeField]
        [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
        PortEntityHandle targetEntityHandle = new PortEntityHandle();
        [SerializeField]
        [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
        PortEntityHandle ownerEntityHandle = new PortEntityHandle();
        [SerializeField]
        [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
        PortActionTags actionTags = new PortActionTags();
        [SerializeField]
        [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
        PortBool ignoreShields = new PortBool();
        /// <summary>
        /// The flag is copied into Params.dealLiteralFlatDamage unchanged; DamageHelper acts on it.
        /// </summary>
        [SerializeField]
        [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
        [Tooltip("If true will deal exactly the flat damage ignoring all modifiers except opponent shield.")]
        PortBool dealLiteralFlatDamage = new PortBool();

        /// <summary>
        /// The stack count is read like any other integer port and handed to Params.numStacks.
        /// DamageHelper decides how it scales the damage.
        /// </summary>
        [SerializeField]
        [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
        PortInteger numStacks = new PortInteger();

        public override string GetDescription()
        {
            return "Applies amount indirect damage to a target unitId. \n\nThis will ignore Critical damage and Damage multiplication. In effect, applying only flat damage.";
        }

        /// <summary>
        /// Live execution: the parameters are built with the real WorldStateChanges, then the
        /// computed final amount is applied to the target.
        /// </summary>
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB.IReadonly unitCombatDbRo = methodParams.worldStateRo.GetUnitCombatDBRo();
            var abilityDbRo = methodParams.worldStateRo.GetAbilityDBRo();
            // When the asset lookup fails, the error has already been logged and nothing is
            // applied. Flow still moves on to the exit node.
            if (!GetDamageHelperParams(methodParams, unitCombatDbRo, abilityDbRo, false, worldStateChanges, out var parameters))
                return GetExitNode();
            DamageResult damage = DamageHelper.GetDamage(parameters);
            // ApplyDamage gets only the final amount plus the result's crit and dodge flags; the
            // base and buffed values are ignored here.
            DamageHelper.ApplyDamage(damage.FinalDamageAmount, damage.CritSuccess, damage.DodgeSuccess, parameters, methodParams.worldEngine, methodParams.playerRecordUpdateParams, worldStateChanges);

            return GetExitNode();
        }

        /// <summary>
        /// Preview counterpart of Resolve: it reports base, buffed and final damage and the shield
        /// flag, and applies nothing to the world.
        /// </summary>
        public override ActionNodeBase CollectDamage(
            ActionState.IReadonly actionState,
            ActionData actionData,
            bool tooltipOnly,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary,
            out int baseDamageAmount,
            out int buffedDamageAmount,
            out int finalDamageAmount,
            out bool ignoresShield
        )
        {
            UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            var abilityDbRo = worldStateRo.GetAbilityDBRo();
            // The outs are zeroed first so they are assigned on every return path; a lookup
            // failure yields zeros and ignoresShield false.
            baseDamageAmount = 0;
            buffedDamageAmount = 0;
            finalDamageAmount = 0;
            ignoresShield = false;
            // Only read-only state goes into these parameters, with two constructor arguments
            // null. The null WorldStateChanges passed next keeps the preview from recording
            // changes.
            var methodParams = new ActionNodeMethodParameters(actionState, actionData, null, null, worldStateRo, assetLibrary);
            if (!GetDamageHelperParams(methodParams, unitCombatDbRo, abilityDbRo, tooltipOnly, null, out var parameters))
                return GetExitNode();
            DamageResult damage = DamageHelper.GetDamage(parameters);
            baseDamageAmount = damage.BaseDamageAmount;
            buffedDamageAmount = damage.BuffedDamageAmount;
            finalDamageAmount = damage.FinalDamageAmount;
            // This reports the ignoreShields port value as stored in Params, not a value produced
            // by the damage calculation.
            ignoresShield = parameters.ignoreShield;
            return GetExitNode();
        }

        /// <summary>
        /// Gathers the port inputs and the context from methodParams into DamageHelper.Params. It
        /// returns false with value at its default only when the ActionData is missing from the
        /// asset library.
        /// </summary>
        private bool GetDamageHelperParams(ActionNodeMethodParameters methodParams, UnitCombatDB.IReadonly unitCombatDbRo, AbilityDB.IReadonly abilityDbRo, bool previewOnly, WorldStateChanges worldStateChanges, out DamageHelper.Params value)
        {
            value = default;
            // The names passed to these GetPort calls match the port field names. Renaming a field
            // needs the string changed too.
            int amount = GetPortInteger("amount", methodParams);
            EntityHandle ownerEntityHandle = GetPortEntityHandle("ownerEntityHandle", methodParams);
            EntityHandle targetEntityHandle = GetPortEntityHandle("targetEntityHandle", methodParams);
            bool dealLiteralFlatDamage = GetPortBool("dealLiteralFlatDamage", methodParams);
            int numStacks = GetPortInteger("numStacks", methodParams);
            bool ignoreShields = GetPortBool("ignoreShields", methodParams);
            // A fresh list is made on each call and filled by GetPortActionTags, so matched tags
            // from earlier calls are not reused.
            var matchingTags = new List<string>();
            GetPortActionTags("actionTags", methodParams, matchingTags);

            // The stored ActionData is the asset-library version found by the guid of
            // methodParams.actionData.
            if (!methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out ActionData actionData, true))
            {
                Log.Error(LogGroups.GameData,
                    "Unable to retrieve SharedSOs version of ActionData with guid: " + methodParams.actionData.Guid);
                return false;
            }

            // Flat mode: useFlatAmount is true and amount becomes flatAmount. Crit, dodge, damage
            // multiplication and on-hitting procs are fixed off here rather than taken from ports.
            // worldStateChanges is null when CollectDamage is the caller.
            value = new DamageHelper.Params
            {
                useFlatAmount = true,
                flatAmount = amount,
                ownerEntityHandle = ownerEntityHandle,
                targetEntityHandle = targetEntityHandle,
                allowCrit = false,
                allowDodge = false,
                allowDamageMult = false,
                ignoreShield = ignoreShields,
                allowOnHittingProc =false,
                matchingTags = matchingTags,
                unitCombatDbRo = unitCombatDbRo,
                abilityDbRo = abilityDbRo,
                worldEngine = methodParams.worldEngine,
                worldState = methodParams.worldState,
                worldStateRo = methodParams.worldStateRo,
                worldStateChanges = worldStateChanges,
                assetLibrary = methodParams.assetLibrary,
                dealLiteralFlatDamage = dealLiteralFlatDamage,
                actionData = actionData,
                abilityData = methodParams.abilityData,
                abilityInUseHandle = methodParams.abilityInUseHandle,
                parentAbilityInUseHandle = methodParams.parentAbilityInUseHandle,
                statusEffectData = methodParams.statusEffectData,
                lootableData = methodParams.lootableData,
                numStacks = numStacks,
            };
            return true;
        }
    }
}
