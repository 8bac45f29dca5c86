/*
 * A graph action node that deals a flat amount of damage from an owner entity to a target entity
 * through DamageHelper. GetDamageHelperParams turns its input ports into one DamageHelper.Params,
 * and both entry points share it. Resolve applies that damage to the live world state one or more
 * times and passes worldStateChanges along. CollectDamage only computes base, buffed and final
 * figures, with no world state changes to record. Preview runs and a missing world state end at
 * the exit node with no effect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XNode;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    /// <summary>
    /// Sets the node's colour in the xNode graph editor, the same tint used by the other action
    /// nodes alongside it.
    /// </summary>
    [NodeTint("#00A0A0")]
    public sealed class DamageFlatAmountActionNode : ActionNodeBase
    {
        /// <summary>
        /// Execution arrives on enter and leaves by exit. On inputs, ShowBackingValue.Unconnected
        /// shows an editable inline value only while no wire is attached. ConnectionType.Override
        /// makes a new wire replace the old one.
        /// </summary>
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortControl enter = new PortControl();
        [SerializeField]
        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        PortControl exit = new PortControl();

        /// <summary>
        /// Passed to DamageHelper as flatAmount with useFlatAmount set. Every port is read later by
        /// its field name as a string, so renaming a field means renaming that string too.
        /// </summary>
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortInteger amount = new PortInteger();
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortBool ignoreGodMode = new PortBool();
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortEntityHandle targetEntityHandle = new PortEntityHandle();
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortEntityHandle ownerEntityHandle = new PortEntityHandle();

        /// <summary>
        /// Forwarded as additionalCritDamage; crits are always allowed by this node, so this can
        /// apply on any hit.
        /// </summary>
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortInteger additionalCritDamage = new PortInteger();

        /// <summary>
        /// Read into a new list each time the helper params are built and passed on as
        /// matchingTags.
        /// </summary>
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortActionTags actionTags = new PortActionTags();

        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortBool ignoreShields = new PortBool();

        [SerializeField]
        [Tooltip("If true will deal exactly the flat damage ignoring all modifiers except opponent shield.")]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortBool dealLiteralFlatDamage = new PortBool();

        /// <summary>
        /// May be left null; Resolve clamps whatever it reads to at least one hit, and
        /// CollectDamage does not read it.
        /// </summary>
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [ActionNodePortCanBeNull]
        PortInteger numberOfTimesToHit = new PortInteger();

        public override string GetDescription()
        {
            return "Applies amount damage to a target unitId";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Previews must not change the world, so they stop before any damage parameters are
            // built.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            // Outside preview, a null world state cannot take damage, so the warning is logged and
            // flow still continues to the exit node.
            if(methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            WorldState.IReadonly worldStateRo = methodParams.worldStateRo;
            // The AI intent DB comes from the mutable world state; the other databases are
            // read-only views handed to DamageNode.
            AIActionIntentDB aiActionIntentDB = methodParams.worldState.GetAIActionIntentDB();
            UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            AbilityDB.IReadonly abilityDbRo = worldStateRo.GetAbilityDBRo();
            TotemDB.IReadonly totemDbRo = worldStateRo.GetTotemDBRo();
            WorldBoardDB.IReadonly worldBoardDbRo = worldStateRo.GetWorldBoardDBRo();

            DamageHelper.Params helperParams;
            // previewOnly is false here and the live worldStateChanges goes into the params. If
            // the ActionData lookup fails, no damage is dealt at all.
            if (!GetDamageHelperParams(methodParams, unitCombatDbRo, abilityDbRo, false, worldStateChanges, out helperParams))
            {
                return GetExitNode();
            }
            
            // Values below one become one: an unconnected 0 or a -2 gives one hit, and 3 gives
            // three. Every pass reuses the same helperParams, so each hit starts from the same
            // amount, tags and flags.
            int numberOfTimesToHit = Math.Max(GetPortInteger("numberOfTimesToHit", methodParams), 1);
            for (int i = 0; i < numberOfTimesToHit; i++)
            {
                DamageHelper.DamageNode(helperParams,methodParams.playerRecordUpdateParams, aiActionIntentDB, unitCombatDbRo, totemDbRo, worldBoardDbRo, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            }

            return GetExitNode();
        }
        
        /// <summary>
        /// Computes the damage figures for a single hit without changing the world; tooltipOnly is
        /// forwarded as previewOnly.
        /// </summary>
        public override ActionNodeBase CollectDamage(ActionState.IReadonly actionState, ActionData actionData,
            bool tooltipOnly, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out int baseDamageAmount,
            out int buffedDamageAmount, out int finalDamageAmount, out bool ignoresShields) 
        {
            UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            AbilityDB.IReadonly abilityDbRo = worldStateRo.GetAbilityDBRo();

            // Outputs are zeroed first, so a failed parameter lookup reports 0 damage and no
            // shield bypass.
            baseDamageAmount = 0;
            buffedDamageAmount = 0;
            finalDamageAmount = 0;
            ignoresShields = false;
            
            // Builds method parameters from read-only inputs only, with two arguments left null,
            // so ports can be read the same way as in Resolve.
            ActionNodeMethodParameters actionNodeParams = new ActionNodeMethodParameters(actionState,actionData, null, null, worldStateRo, assetLibrary);
            DamageHelper.Params helperParams;
            // worldStateChanges is null because nothing is recorded on this path.
            if (!GetDamageHelperParams(actionNodeParams, unitCombatDbRo, abilityDbRo, tooltipOnly, null, out helperParams))
            {
                return GetExitNode();
            }

            // The hit count port is not read here, so these figures cover one hit, not the total
            // Resolve would deal.
            DamageResult damageResult = DamageHelper.GetDamage(helperParams);
            baseDamageAmount = damageResult.BaseDamageAmount;
            buffedDamageAmount = damageResult.BuffedDamageAmount;
            finalDamageAmount = damageResult.FinalDamageAmount;
            // Reported from the ignoreShields port value as stored in the params, not from the
            // damage result.
            ignoresShields = helperParams.ignoreShield;
            
            return GetExitNode();
        }
        
        /// <summary>
        /// Reads every damage input port and assembles the params used by both Resolve and
        /// CollectDamage. When the ActionData for methodParams.actionData.Guid is not in the asset
        /// library, it returns false and leaves value at default, and callers then skip the damage.
        /// </summary>
        private bool GetDamageHelperParams(ActionNodeMethodParameters methodParams, UnitCombatDB.IReadonly unitCombatDbRo, AbilityDB.IReadonly abilityDbRo, bool previewOnly, WorldStateChanges worldStateChanges, out DamageHelper.Params value)
        {
            value = default;
            int amount = GetPortInteger("amount", methodParams);
            int additionalCritDamage = GetPortInteger("additionalCritDamage", methodParams);
            bool ignoreGodMode = GetPortBool("ignoreGodMode", methodParams);
            EntityHandle ownerEntityHandle = GetPortEntityHandle("ownerEntityHandle", methodParams);
            EntityHandle targetEntityHandle = GetPortEntityHandle("targetEntityHandle", methodParams);
            bool dealLiteralFlatDamage = GetPortBool("dealLiteralFlatDamage", methodParams);
            bool ignoreShields = GetPortBool("ignoreShields", methodParams);

            var actionTags = new List<string>();
            GetPortActionTags("actionTags", methodParams, actionTags);
            
            ActionData actionData;
            // The ActionData placed in the params is the one loaded by guid from the asset
            // library, not the instance carried in methodParams.
            if(!methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out actionData, true))
            {
                Log.Error(LogGroups.GameData, $"Unable to retrieve SharedSOs version of ActionData with guid: {methodParams.actionData.Guid}");
                return false;
            }

            // Crit, dodge, damage multipliers and on-hit procs are fixed on for this node; only
            // god mode, shields and literal flat damage are switchable through ports.
            value = new DamageHelper.Params
            {
                useFlatAmount = true,
                flatAmount = amount,
                ownerEntityHandle = ownerEntityHandle,
                targetEntityHandle = targetEntityHandle,
                allowCrit = true,
                allowDodge = true,
                allowDamageMult = true,
                allowOnHittingProc = true,
                ignoreGodMode = ignoreGodMode,
                matchingTags = actionTags,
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
