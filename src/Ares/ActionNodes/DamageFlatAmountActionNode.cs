/*
 * Deals a flat integer amount of damage from an owner to a target, optionally several times in a
 * row. GetDamageHelperParams reads the ports into one DamageHelper.Params with useFlatAmount set.
 * It also forwards flags for god mode, literal flat damage and additional crit damage. Resolve
 * applies that same params value through DamageHelper.DamageNode once per hit. CollectDamage
 * computes a single hit's base, buffed and final figures through DamageHelper.GetDamage with no
 * change list. Both methods return the exit node whether or not the params could be built.
 */
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class DamageFlatAmountActionNode : ActionNodeBase
    {
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortControl enter = new PortControl();
        [Output(connectionType = ConnectionType.Override)] [SerializeField] private PortControl exit = new PortControl();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortInteger amount = new PortInteger();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortBool ignoreGodMode = new PortBool();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortEntityHandle targetEntityHandle = new PortEntityHandle();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortEntityHandle ownerEntityHandle = new PortEntityHandle();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortInteger additionalCritDamage = new PortInteger();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortActionTags actionTags = new PortActionTags();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortBool ignoreShields = new PortBool();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] [Tooltip("If true will deal exactly the flat damage ignoring all modifiers except opponent shield.")] private PortBool dealLiteralFlatDamage = new PortBool();
        /// <summary>
        /// May be left unlinked. Resolve clamps its value so at least one hit is dealt.
        /// </summary>
        [Input(connectionType = ConnectionType.Override)] [SerializeField] [ActionNodePortCanBeNull] private PortInteger numberOfTimesToHit = new PortInteger();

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

            AIActionIntentDB aiActionIntentDb = worldState.GetAIActionIntentDB();
            WorldState.IReadonly worldStateRo = methodParams.worldStateRo;
            UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            AbilityDB.IReadonly abilityDbRo = worldStateRo.GetAbilityDBRo();
            TotemDB.IReadonly totemDbRo = worldStateRo.GetTotemDBRo();
            WorldBoardDB.IReadonly worldBoardDbRo = worldStateRo.GetWorldBoardDBRo();

            // Params are built once, before the loop, so every hit uses the same amount, tags and
            // flags. A failed asset lookup skips all hits.
            if (!GetDamageHelperParams(methodParams, unitCombatDbRo, abilityDbRo, false, worldStateChanges, out DamageHelper.Params damageParams))
            {
                return GetExitNode();
            }

            // The hit count is clamped to a minimum of one: 0 or -2 give one hit, and 3 gives
            // three hits.
            int numberOfTimesToDamage = System.Math.Max(GetPortInteger(nameof(numberOfTimesToHit), methodParams), 1);
            // Each hit is a separate helper call sharing the same change list, so the changes
            // accumulate in call order.
            for (int i = 0; i < numberOfTimesToDamage; ++i)
            {
                DamageHelper.DamageNode(damageParams, methodParams.playerRecordUpdateParams, aiActionIntentDb, unitCombatDbRo,
                    totemDbRo, worldBoardDbRo, methodParams.worldEngine, worldState, methodParams.assetLibrary, worldStateChanges);
            }

            return GetExitNode();
        }

        public override ActionNodeBase CollectDamage(ActionState.IReadonly actionState, ActionData actionData, bool tooltipOnly, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out int baseDamageAmount, out int buffedDamageAmount, out int finalDamageAmount, out bool ignoresShields)
        {
            UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            AbilityDB.IReadonly abilityDbRo = worldStateRo.GetAbilityDBRo();

            // These zeroed outputs are what callers see if the params cannot be built.
            baseDamageAmount = 0;
            buffedDamageAmount = 0;
            finalDamageAmount = 0;
            ignoresShields = false;

            // Built from read-only state with null for two arguments. The change list passed below
            // is null as well.
            ActionNodeMethodParameters actionMethodParams = new ActionNodeMethodParameters(actionState, actionData, null, null, worldStateRo, assetLibrary);

            if (!GetDamageHelperParams(actionMethodParams, unitCombatDbRo, abilityDbRo, tooltipOnly, null, out DamageHelper.Params damageParams))
            {
                return GetExitNode();
            }

            // The figures describe one hit, since numberOfTimesToHit is not read on this path.
            DamageResult damageResult = DamageHelper.GetDamage(damageParams);
            baseDamageAmount = damageResult.BaseDamageAmount;
            buffedDamageAmount = damageResult.BuffedDamageAmount;
            finalDamageAmount = damageResult.FinalDamageAmount;

            ignoresShields = damageParams.ignoreShield;
            return GetExitNode();
        }

        private bool GetDamageHelperParams(ActionNodeMethodParameters methodParams, UnitCombatDB.IReadonly unitCombatDbRo,
            AbilityDB.IReadonly abilityDbRo, bool previewOnly, WorldStateChanges worldStateChanges, out DamageHelper.Params value)
        {
            // Must be assigned before the early false return because value is an out parameter.
            value = default(DamageHelper.Params);
            int amount = GetPortInteger(nameof(this.amount), methodParams);
            int additionalCritDamage = GetPortInteger(nameof(this.additionalCritDamage), methodParams);
            bool ignoreGodMode = GetPortBool(nameof(this.ignoreGodMode), methodParams);
            EntityHandle ownerEntHandle = GetPortEntityHandle(nameof(ownerEntityHandle), methodParams);
            EntityHandle targetEntHandle = GetPortEntityHandle(nameof(targetEntityHandle), methodParams);
            // Per the port tooltip, this asks the helper to skip every modifier except the
            // opponent's shield. The node only forwards the flag.
            bool dealLiteralFlatDamage = GetPortBool(nameof(this.dealLiteralFlatDamage), methodParams);
            bool ignoreShields = GetPortBool(nameof(this.ignoreShields), methodParams);

            List<string> tags = new List<string>();
            GetPortActionTags(nameof(this.actionTags), methodParams, tags);

            // The shared ActionData asset is looked up by Guid with redirection. If it is missing,
            // an error is logged and no params are built, so both callers exit early.
            if (!methodParams.assetLibrary.TryGetData<SharedSOs.ActionData>(methodParams.actionData.Guid, out var actionData, checkRedirectionData: true))
            {
                Log.Error(LogGroups.GameData, "Unable to retrieve SharedSOs version of ActionData with guid: " + methodParams.actionData.Guid);
                return false;
            }

            // useFlatAmount with flatAmount replaces the percent and stat inputs used by
            // DamageActionNode. Crit, dodge, damage multipliers and on-hit procs are still
            // allowed, and the remaining context is copied from the method parameters.
            value = new DamageHelper.Params
            {
                useFlatAmount = true,
                flatAmount = amount,
                ownerEntityHandle = ownerEntHandle,
                targetEntityHandle = targetEntHandle,
                allowCrit = true,
                allowDodge = true,
                allowDamageMult = true,
                allowOnHittingProc = true,
                ignoreGodMode = ignoreGodMode,
                matchingTags = tags,
                unitCombatDbRo = unitCombatDbRo,
                abilityDbRo = abilityDbRo,
                dealLiteralFlatDamage = dealLiteralFlatDamage,
                additionalCritDamage = additionalCritDamage,
                ignoreShield = ignoreShields,
                worldEngine = methodParams.worldEngine,
                worldState = methodParams.worldState,
                worldStateRo = methodParams.worldStateRo,
                worldStateChanges = worldStateChanges,
                assetLibrary = methodParams.assetLibrary,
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
