/*
 * Deals damage built from two integer percentages and a stat reference, from an owner entity to a
 * target entity. Resolve and CollectDamage both read the ports through GetDamageHelperParams into
 * one DamageHelper.Params, with crit, dodge, damage multipliers and on-hit procs enabled. Resolve
 * passes those params to DamageHelper.DamageNode to apply the hit to the live world state.
 * CollectDamage instead asks DamageHelper.GetDamage for base, buffed and final figures, with no
 * change list, and reports them through out parameters. Both methods return the exit node even
 * when parameter building fails.
 */
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class DamageActionNode : ActionNodeBase
    {
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortControl enter = new PortControl();
        [Output(connectionType = ConnectionType.Override)] [SerializeField] private PortControl exit = new PortControl();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortInteger percent1 = new PortInteger();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortInteger percent2 = new PortInteger();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortStatData statData = new PortStatData();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortEntityHandle targetEntityHandle = new PortEntityHandle();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortEntityHandle ownerEntityHandle = new PortEntityHandle();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortActionTags actionTags = new PortActionTags();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortBool ignoreShields = new PortBool();

        public override string GetDescription()
        {
            return "Applies amount damage to a target unitId";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            WorldState worldState = methodParams.worldState;
            if (worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // Only the intent database is taken writable. The other databases are read-only views
            // passed on to the helper.
            AIActionIntentDB aiActionIntentDb = worldState.GetAIActionIntentDB();
            WorldState.IReadonly worldStateRo = methodParams.worldStateRo;
            UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            AbilityDB.IReadonly abilityDbRo = worldStateRo.GetAbilityDBRo();
            TotemDB.IReadonly totemDbRo = worldStateRo.GetTotemDBRo();
            WorldBoardDB.IReadonly worldBoardDbRo = worldStateRo.GetWorldBoardDBRo();

            // Building fails only when the action's shared data cannot be found. The node then
            // exits without dealing damage.
            if (!GetDamageHelperParams(methodParams, unitCombatDbRo, abilityDbRo, false, worldStateChanges, out DamageHelper.Params damageParams))
            {
                return GetExitNode();
            }

            // Damage is applied exactly once per resolve.
            DamageHelper.DamageNode(damageParams, methodParams.playerRecordUpdateParams, aiActionIntentDb, unitCombatDbRo, totemDbRo, worldBoardDbRo,
                methodParams.worldEngine, worldState, methodParams.assetLibrary, worldStateChanges);

            return GetExitNode();
        }

        public override ActionNodeBase CollectDamage(ActionState.IReadonly actionState, ActionData actionData, bool tooltipOnly, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out int baseDamageAmount, out int buffedDamageAmount, out int finalDamageAmount, out bool ignoresShield)
        {
            UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            AbilityDB.IReadonly abilityDbRo = worldStateRo.GetAbilityDBRo();

            // Outputs are zeroed first, so callers get zeros and no shield bypass if the params
            // cannot be built.
            baseDamageAmount = 0;
            buffedDamageAmount = 0;
            finalDamageAmount = 0;
            ignoresShield = false;

            // Method parameters are built around the read-only state, with null passed for two
            // arguments. The change list given to GetDamageHelperParams below is also null.
            ActionNodeMethodParameters actionMethodParams = new ActionNodeMethodParameters(actionState, actionData, null, null, worldStateRo, assetLibrary);

            if (!GetDamageHelperParams(actionMethodParams, unitCombatDbRo, abilityDbRo, tooltipOnly, null, out DamageHelper.Params damageParams))
            {
                return GetExitNode();
            }

            DamageResult damageResult = DamageHelper.GetDamage(damageParams);
            baseDamageAmount = damageResult.BaseDamageAmount;
            buffedDamageAmount = damageResult.BuffedDamageAmount;
            finalDamageAmount = damageResult.FinalDamageAmount;
            // ignoresShield comes from the port value copied into the params, not from the damage
            // result.
            ignoresShield = damageParams.ignoreShield;

            return GetExitNode();
        }

        private bool GetDamageHelperParams(ActionNodeMethodParameters methodParams, UnitCombatDB.IReadonly unitCombatDbRo, AbilityDB.IReadonly abilityDbRo,
            bool previewOnly, WorldStateChanges worldStateChanges, out DamageHelper.Params value)
        {
            // value is set to default first because an out parameter must be assigned before the
            // failure return.
            value = default(DamageHelper.Params);
            int percent1 = GetPortInteger(nameof(this.percent1), methodParams);
            int percent2 = GetPortInteger(nameof(this.percent2), methodParams);
            string statData = GetPortStatData(nameof(this.statData), methodParams);
            EntityHandle ownerEntHandle = GetPortEntityHandle(nameof(ownerEntityHandle), methodParams);
            EntityHandle targetEntHandle = GetPortEntityHandle(nameof(targetEntityHandle), methodParams);
            bool ignoreShields = GetPortBool(nameof(this.ignoreShields), methodParams);

            // A fresh tag list is created on each call and filled from the actionTags port. It
            // becomes the params' matchingTags.
            List<string> tags = new List<string>();
            GetPortActionTags(nameof(actionTags), methodParams, tags);

            // The action's Guid is resolved to its shared data asset, following redirection data.
            // On failure an error is logged and false is returned, which both callers treat as
            // exit without damage.
            if (!methodParams.assetLibrary.TryGetData<SharedSOs.ActionData>(methodParams.actionData.Guid, out var actionData, checkRedirectionData: true))
            {
                Log.Error(LogGroups.GameData, "Unable to retrieve SharedSOs version of ActionData with guid: " + methodParams.actionData.Guid);
                return false;
            }

            // statDataGuid takes the string read from the stat port. Ability, status-effect and
            // lootable context is copied unchanged from the method parameters.
            value = new DamageHelper.Params
            {
                percent1 = percent1,
                percent2 = percent2,
                statDataGuid = statData,
                ownerEntityHandle = ownerEntHandle,
                targetEntityHandle = targetEntHandle,
                allowCrit = true,
                allowDodge = true,
                allowDamageMult = true,
                allowOnHittingProc = true,
                matchingTags = tags,
                unitCombatDbRo = unitCombatDbRo,
                abilityDbRo = abilityDbRo,
                ignoreShield = ignoreShields,
                worldState = methodParams.worldState,
                worldStateRo = methodParams.worldStateRo,
                worldEngine = methodParams.worldEngine,
                assetLibrary = methodParams.assetLibrary,
                worldStateChanges = worldStateChanges,
                actionData = actionData,
                abilityData = methodParams.abilityData,
                abilityInUseHandle = methodParams.abilityInUseHandle,
                parentAbilityInUseHandle = methodParams.parentAbilityInUseHandle,
                statusEffectData = methodParams.statusEffectData,
                lootableData = methodParams.lootableData,
            };

            return true;
        }
    }
}
