/*
 * Graph node that deals flat damage to a target, with crits, dodges, damage multipliers and on-hit
 * procs switched off in the damage parameters. GetDamageHelperParams reads every input port, loads
 * the shared ActionData and fills DamageHelper.Params, and both Resolve and CollectDamage rely on
 * it. Resolve computes the damage with DamageHelper.GetDamage and applies it. CollectDamage runs
 * the same computation against a read-only world state and only reports the base, buffed and final
 * amounts, plus whether shields are ignored. If the ActionData lookup fails, both entry points
 * return the exit node without dealing or reporting damage.
 */
namespace LansaLix.Ares.ActionNodes;

using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

[NodeTint("#00A0A0")]
public sealed class IndirectDamageActionNode : ActionNodeBase {
    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortControl enter = new();

    [SerializeField]
    [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortControl exit = new();

    /// <summary>
    /// percent1, percent2 and statData are passed unchanged to GetDamage, which decides how they
    /// combine into the base damage.
    /// </summary>
    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortInteger percent1 = new();

    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortInteger percent2 = new();

    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortStatData statData = new();

    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortEntityHandle targetEntityHandle = new();

    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortEntityHandle ownerEntityHandle = new();

    /// <summary>
    /// These tags are collected into matchingTags on the damage parameters.
    /// </summary>
    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortActionTags actionTags = new();

    /// <summary>
    /// Stored as ignoreShield on the damage parameters, and also reported back by CollectDamage.
    /// </summary>
    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortBool ignoreShields = new();

    public override string GetDescription() =>
        "Applies amount indirect damage to a target unitId. \n\nThis will ignore Critical damage and Damage multiplication. In effect, applying only flat damage.";

    /// <summary>
    /// Unlike the heal nodes, this method has no preview or null world state check. The read-only
    /// world state supplies both databases.
    /// </summary>
    public override ActionNodeBase Resolve(
        ActionNodeMethodParameters methodParams,
        WorldStateChanges worldStateChanges
    ) {
        UnitCombatDB.IReadonly unitCombatDbRo = methodParams.worldStateRo.GetUnitCombatDBRo();
        AbilityDB.IReadonly abilityDbRo = methodParams.worldStateRo.GetAbilityDBRo();

        if (
            !GetDamageHelperParams(
                methodParams,
                unitCombatDbRo,
                abilityDbRo,
                false,
                worldStateChanges,
                out DamageHelper.Params @params
            )
        ) {
            return GetExitNode();
        }

        // The result also holds crit and dodge outcomes, which are passed on even though this
        // node's parameters disallow both.
        DamageResult finalResult = DamageHelper.GetDamage(@params);

        // Only the final amount is applied here. The base and buffed amounts are read only by
        // CollectDamage.
        DamageHelper.ApplyDamage(
            finalResult.FinalDamageAmount,
            finalResult.CritSuccess,
            finalResult.DodgeSuccess,
            @params,
            methodParams.worldEngine,
            methodParams.playerRecordUpdateParams,
            worldStateChanges
        );

        return GetExitNode();
    }

    /// <summary>
    /// Computes the damage figures without applying them. All out values start at zero, so a failed
    /// lookup returns zeros.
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
    ) {
        UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
        AbilityDB.IReadonly abilityDbRo = worldStateRo.GetAbilityDBRo();

        baseDamageAmount = 0;
        buffedDamageAmount = 0;
        finalDamageAmount = 0;
        ignoresShield = false;

        // The method parameters are built from the action state, action data, read-only world
        // state and asset library, with two constructor arguments left null.
        ActionNodeMethodParameters methodParams =
            new(actionState, actionData, null, null, worldStateRo, assetLibrary);

        if (
            !GetDamageHelperParams(
                methodParams,
                unitCombatDbRo,
                abilityDbRo,
                tooltipOnly,
                null,
                out DamageHelper.Params @params
            )
        ) {
            return GetExitNode();
        }

        DamageResult finalResult = DamageHelper.GetDamage(@params);

        baseDamageAmount = finalResult.BaseDamageAmount;
        buffedDamageAmount = finalResult.BuffedDamageAmount;
        finalDamageAmount = finalResult.FinalDamageAmount;
        // Reports the shield flag as stored in the parameters, which mirrors the ignoreShields
        // port.
        ignoresShield = @params.ignoreShield;

        return GetExitNode();
    }

    /// <summary>
    /// Returns false only when the shared ActionData cannot be found. In that case value is left at
    /// default, and callers return before using it.
    /// </summary>
    private bool GetDamageHelperParams(
        ActionNodeMethodParameters methodParams,
        UnitCombatDB.IReadonly unitCombatDbRo,
        AbilityDB.IReadonly abilityDbRo,
        bool previewOnly,
        WorldStateChanges worldStateChanges,
        out DamageHelper.Params value
    ) {
        // Assigned first so the out parameter is set even on the failure return.
        value = default;

        int percent1 = GetPortInteger("percent1", methodParams);
        int percent2 = GetPortInteger("percent2", methodParams);
        string statData = GetPortStatData("statData", methodParams);
        EntityHandle targetEntityHandle = GetPortEntityHandle("targetEntityHandle", methodParams);
        EntityHandle ownerEntityHandle = GetPortEntityHandle("ownerEntityHandle", methodParams);
        bool ignoreShields = GetPortBool("ignoreShields", methodParams);

        // Filled by GetPortActionTags; a fresh list on each call gives every Params its own tag
        // list.
        List<string> matchingTags = new();
        GetPortActionTags("actionTags", methodParams, matchingTags);

        if (
            !methodParams.assetLibrary.TryGetData(
                methodParams.actionData.Guid,
                out SharedSOs.ActionData actionData,
                true
            )
        ) {
            Log.Error(
                LogGroups.GameData,
                "Unable to retrieve SharedSOs version of ActionData with guid: "
                    + methodParams.actionData.Guid
            );
            return false;
        }

        // These fixed flags are what make the damage indirect: allowCrit, allowDodge,
        // allowDamageMult and allowOnHittingProc are always false, whatever the ports hold.
        value =
            new() {
                percent1 = percent1,
                percent2 = percent2,
                statDataGuid = statData,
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
