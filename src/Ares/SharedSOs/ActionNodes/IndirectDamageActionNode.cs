/*
 * Deals indirect damage scaled by two percentage inputs and a stat reference, with critical hits,
 * dodge, damage multiplication and on-hitting procs all switched off. Resolve and CollectDamage
 * both call GetDamageHelperParams, which reads every input port and looks up the action's
 * ActionData in the asset library. Both then pass the resulting DamageHelper.Params to
 * DamageHelper.GetDamage. Resolve applies the final amount to the world, while CollectDamage only
 * reports the base, buffed and final amounts without changing anything. Both paths return the exit
 * node even when building the parameters fails, so the graph keeps running.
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
    /// The tint only changes how the node is drawn in the XNode editor. The ports are serialized so
    /// the graph asset keeps their connections, and each input shows its backing value while it has
    /// no connection.
    /// </summary>
    [Node.NodeTint("#00A0A0")]
    public sealed class IndirectDamageActionNode : ActionNodeBase
    {
        /// <summary>
        /// These are the control-flow ports into and out of the node. The data ports below are read
        /// by name in GetDamageHelperParams, not through these fields.
        /// </summary>
        [SerializeField]
        [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
        PortControl enter = new PortControl();
        [SerializeField]
        [Node.Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
        PortControl exit = new PortControl();
        /// <summary>
        /// These two percentages go to DamageHelper.Params unchanged. How they combine with the
        /// stat is decided inside DamageHelper.
        /// </summary>
        [SerializeField]
        [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
        PortInteger percent1 = new PortInteger();
        [SerializeField]
        [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
        PortInteger percent2 = new PortInteger();
        [SerializeField]
        [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
        PortStatData statData = new PortStatData();
        [SerializeField]
        [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
        PortEntityHandle targetEntityHandle = new PortEntityHandle();
        [SerializeField]
        [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
        PortEntityHandle ownerEntityHandle = new PortEntityHandle();
        [SerializeField]
        [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
        PortActionTags actionTags = new PortActionTags();
        /// <summary>
        /// When true, DamageHelper is told to ignore the target's shield. CollectDamage also
        /// reports this flag back to its caller as ignoresShield.
        /// </summary>
        [SerializeField]
        [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
        PortBool ignoreShields = new PortBool();

        public override string GetDescription()
        {
            return "Applies amount indirect damage to a target unitId. \n\nThis will ignore Critical damage and Damage multiplication. In effect, applying only flat damage.";
        }

        /// <summary>
        /// Runs the node during play. It builds the parameters with previewOnly false and the live
        /// WorldStateChanges, computes the damage, then applies it.
        /// </summary>
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB.IReadonly unitCombatDbRo = methodParams.worldStateRo.GetUnitCombatDBRo();
            var abilityDbRo = methodParams.worldStateRo.GetAbilityDBRo();
            // If the ActionData lookup fails, no damage is applied, but the exit node is still
            // returned so the graph continues.
            if (!GetDamageHelperParams(methodParams, unitCombatDbRo, abilityDbRo, false, worldStateChanges, out var parameters))
                return GetExitNode();
            DamageResult damage = DamageHelper.GetDamage(parameters);
            // Only FinalDamageAmount reaches ApplyDamage; the base and buffed amounts are used
            // only by CollectDamage. The crit and dodge flags are passed on exactly as the result
            // reports them.
            DamageHelper.ApplyDamage(damage.FinalDamageAmount, damage.CritSuccess, damage.DodgeSuccess, parameters, methodParams.worldEngine, methodParams.playerRecordUpdateParams, worldStateChanges);

            return GetExitNode();
        }

        /// <summary>
        /// Works out the damage this node would deal without applying it, for callers that only
        /// need the numbers, such as tooltips. All out values start at zero, so a failed lookup
        /// reports zero damage and no shield bypass.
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
            baseDamageAmount = 0;
            buffedDamageAmount = 0;
            finalDamageAmount = 0;
            ignoresShield = false;
            // The method parameters are built from read-only world state alone, with two
            // constructor arguments left null. Null is also passed as WorldStateChanges below, so
            // no change is recorded.
            var methodParams = new ActionNodeMethodParameters(actionState, actionData, null, null, worldStateRo, assetLibrary);
            if (!GetDamageHelperParams(methodParams, unitCombatDbRo, abilityDbRo, tooltipOnly, null, out var parameters))
                return GetExitNode();
            DamageResult damage = DamageHelper.GetDamage(parameters);
            baseDamageAmount = damage.BaseDamageAmount;
            buffedDamageAmount = damage.BuffedDamageAmount;
            finalDamageAmount = damage.FinalDamageAmount;
            // This value mirrors the port value copied into Params; GetDamage does not compute it.
            ignoresShield = parameters.ignoreShield;
            return GetExitNode();
        }

        /// <summary>
        /// Reads every input port for the current call and packs the values, with the context from
        /// methodParams, into DamageHelper.Params. It returns false, leaving value at its default,
        /// only when the action's ActionData cannot be found.
        /// </summary>
        private bool GetDamageHelperParams(ActionNodeMethodParameters methodParams, UnitCombatDB.IReadonly unitCombatDbRo, AbilityDB.IReadonly abilityDbRo,
            bool previewOnly, WorldStateChanges worldStateChanges, out DamageHelper.Params value)
        {
            value = default;
            // Each string key matches the name of a port field declared above. Keep the two in
            // step when renaming a field.
            int percent1 = GetPortInteger("percent1", methodParams);
            int percent2 = GetPortInteger("percent2", methodParams);
            string statDataGuid = GetPortStatData("statData", methodParams);
            EntityHandle ownerEntityHandle = GetPortEntityHandle("ownerEntityHandle", methodParams);
            EntityHandle targetEntityHandle = GetPortEntityHandle("targetEntityHandle", methodParams);
            bool ignoreShields = GetPortBool("ignoreShields", methodParams);
            // A new list is made on each call and filled by GetPortActionTags, so tags never carry
            // over from an earlier resolution.
            var matchingTags = new List<string>();
            GetPortActionTags("actionTags", methodParams, matchingTags);

            // The ActionData put into Params is the asset-library copy found by the guid of
            // methodParams.actionData, not the instance held in methodParams.
            if (!methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out ActionData actionData, true))
            {
                Log.Error(LogGroups.GameData,
                    "Unable to retrieve SharedSOs version of ActionData with guid: " + methodParams.actionData.Guid);
                return false;
            }

            // Percent-and-stat mode leaves useFlatAmount unset. Crit, dodge, damage multiplication
            // and on-hitting procs are disabled here rather than read from ports. When
            // CollectDamage is the caller, worldStateChanges is null.
            value = new DamageHelper.Params
            {
                percent1 = percent1,
                percent2 = percent2,
                statDataGuid = statDataGuid,
                ownerEntityHandle = ownerEntityHandle,
                targetEntityHandle = targetEntityHandle,
                allowCrit = false,
                allowDodge = false,
                allowDamageMult = false,
                ignoreShield = ignoreShields,
                allowOnHittingProc = false,
                matchingTags = matchingTags,
                unitCombatDbRo = unitCombatDbRo,
                abilityDbRo = abilityDbRo,
                worldEngine = methodParams.worldEngine,
                worldState = methodParams.worldState,
                worldStateRo = methodParams.worldStateRo,
                assetLibrary = methodParams.assetLibrary,
                worldStateChanges = worldStateChanges,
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
