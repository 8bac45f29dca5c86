/*
 * Deals a flat amount of damage from an owner entity to a target entity as a node in an action
 * graph, with crits, dodges, damage multipliers and on-hit procs all switched off. Resolve and
 * CollectDamage share one builder, GetDamageHelperParams, which reads every input port and looks
 * up the shared ActionData before filling a DamageHelper.Params. Resolve passes those params
 * through DamageHelper.GetDamage and then ApplyDamage, using the live engine and change list.
 * CollectDamage only runs GetDamage and reports the amounts through out parameters. Both paths
 * continue to the exit node, even when the lookup fails.
 */
using UnityEngine;
using XNode;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class IndirectDamageFlatAmountActionNode : ActionNodeBase
    {
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortControl enter = new PortControl();

        [SerializeField, Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortControl exit = new PortControl();

        /// <summary>
        /// Flat damage value, handed to DamageHelper as flatAmount with useFlatAmount switched on.
        /// </summary>
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortInteger amount = new PortInteger();

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortEntityHandle targetEntityHandle = new PortEntityHandle();

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortEntityHandle ownerEntityHandle = new PortEntityHandle();

        /// <summary>
        /// Tags are collected into a fresh list on each call and handed to DamageHelper as
        /// matchingTags.
        /// </summary>
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortActionTags actionTags = new PortActionTags();

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortBool ignoreShields = new PortBool();

        /// <summary>
        /// Stack count is forwarded unchanged to DamageHelper.Params.numStacks; this node does not
        /// clamp it.
        /// </summary>
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortInteger numStacks = new PortInteger();

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict), Tooltip("If true will deal exactly the flat damage ignoring all modifiers except opponent shield.")]
        PortBool dealLiteralFlatDamage = new PortBool();

        public override string GetDescription()
        {
            return "Applies amount indirect damage to a target unitId. \n\nThis will ignore Critical damage and Damage multiplication. In effect, applying only flat damage.";
        }

        /// <summary>
        /// Runs the full damage path on every call. The roll comes from GetDamage, and ApplyDamage
        /// receives the final amount, the crit and dodge outcomes, the engine, the player record
        /// update params and the change list.
        /// </summary>
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            var unitCombatDbRo = methodParams.worldStateRo.GetUnitCombatDBRo();
            var abilityDbRo = methodParams.worldStateRo.GetAbilityDBRo();

            // previewOnly is false on this path. If the ActionData lookup fails, no damage is
            // computed or applied and control moves straight to exit.
            if (!GetDamageHelperParams(methodParams, unitCombatDbRo, abilityDbRo, false, worldStateChanges, out var val))
            {
                return GetExitNode();
            }

            // The same params object goes to both GetDamage and ApplyDamage, so the amount applied
            // is the one computed from these port values.
            var damageResult = DamageHelper.GetDamage(val);

            DamageHelper.ApplyDamage(damageResult.FinalDamageAmount, damageResult.CritSuccess,
                damageResult.DodgeSuccess, val, methodParams.worldEngine, methodParams.playerRecordUpdateParams, worldStateChanges);

            return GetExitNode();
        }

        /// <summary>
        /// Read-only damage query that builds its own ActionNodeMethodParameters from the read-only
        /// world state. It passes a null change list, so GetDamage is called but ApplyDamage never
        /// is.
        /// </summary>
        public override ActionNodeBase CollectDamage(ActionState.IReadonly actionState, ActionData actionData, bool tooltipOnly, WorldState.IReadonly worldStateRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary,
            out int baseDamageAmount, out int buffedDamageAmount, out int finalDamageAmount, out bool ignoresShield)
        {
            var unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            var abilityDbRo = worldStateRo.GetAbilityDBRo();
            // The outputs start at zero and false, so a failed ActionData lookup reports no damage
            // instead of leaving them unset.
            baseDamageAmount = 0;
            buffedDamageAmount = 0;
            finalDamageAmount = 0;
            ignoresShield = false;

            var methodParams = new ActionNodeMethodParameters(actionState, actionData, null, null, worldStateRo, assetLibrary);
            if (!GetDamageHelperParams(methodParams, unitCombatDbRo, abilityDbRo, tooltipOnly, null, out var val))
            {
                return GetExitNode();
            }

            var damageResult = DamageHelper.GetDamage(val);
            baseDamageAmount = damageResult.BaseDamageAmount;
            buffedDamageAmount = damageResult.BuffedDamageAmount;
            finalDamageAmount = damageResult.FinalDamageAmount;
            // ignoresShield echoes the ignoreShields port value; GetDamage does not compute it.
            ignoresShield = val.ignoreShield;

            return GetExitNode();
        }

        /// <summary>
        /// Reads each input port by the nameof of its field, so the lookup string matches the
        /// port's name even if the field is renamed. It then fetches the SharedSOs ActionData by
        /// the current action's Guid. If that lookup fails, it returns false and leaves value at
        /// default.
        /// </summary>
        private bool GetDamageHelperParams(ActionNodeMethodParameters methodParams, UnitCombatDB.IReadonly unitCombatDbRo, AbilityDB.IReadonly abilityDbRo, bool previewOnly, WorldStateChanges worldStateChanges,
            out DamageHelper.Params value)
        {
            value = default;

            var amt = GetPortInteger(nameof(amount), methodParams);
            var ownerEntityHandle = GetPortEntityHandle(nameof(ownerEntityHandle), methodParams);
            var targetEntityHandle = GetPortEntityHandle(nameof(targetEntityHandle), methodParams);
            var dealLiteralFlatDamage = GetPortBool(nameof(dealLiteralFlatDamage), methodParams);
            var numStacks = GetPortInteger(nameof(numStacks), methodParams);
            var ignoreShield = GetPortBool(nameof(ignoreShields), methodParams);
            var matchingTags = new System.Collections.Generic.List<string>();
            GetPortActionTags(nameof(actionTags), methodParams, matchingTags);
            // A missing shared ActionData is logged as a game data error, and the caller skips the
            // damage.
            if (!methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out LansaLix.Ares.SharedSOs.ActionData actionData))
            {
                Log.Error(LogGroups.GameData, "Unable to retrieve SharedSOs version of ActionData with guid: "
                    + methodParams.actionData.Guid);
                return false;
            }

            // These flags define this node's damage: flat amount only, with no crit, dodge, damage
            // multiplier or on-hit proc. Shield handling and literal flat damage come from the
            // ports.
            value = new DamageHelper.Params
            {
                useFlatAmount = true,
                flatAmount = amt,
                ownerEntityHandle = ownerEntityHandle,
                targetEntityHandle = targetEntityHandle,
                allowCrit = false,
                allowDodge = false,
                allowDamageMult = false,
                ignoreShield = ignoreShield,
                allowOnHittingProc = false,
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
                numStacks = numStacks
            };

            return true;
        }
    }
}
