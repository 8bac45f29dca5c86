/*
 * Applies a fixed damage amount to one target unit without rolling for it. Resolve builds
 * DamageHelper.Params through GetDamageHelperParams, with crit, dodge, damage multiplication and
 * on-hit procs off and an empty tag list. It then passes the damageAmount port value and false
 * crit and dodge flags straight to DamageHelper.ApplyDamage, never calling DamageHelper.GetDamage.
 * CollectDamage reports that same port value as base, buffed and final damage, plus the
 * ignoreShields flag, without needing a live world. If the action data cannot be found, Resolve
 * applies nothing and returns the exit node.
 */
using FixedPointy;
using LansaLix;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class SimpleIndirectDamageActionNode : ActionNodeBase
    {
       
        public override string GetDescription()
        {
            return "Applies amount indirect damage to a target unit. This will not roll to find the damage. It will apply damageAmount damage.";
        }

        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortControl enter = new();
        [SerializeField, Output(backingValue: ShowBackingValue.Never, connectionType: ConnectionType.Override)]
        PortControl exit = new();
        /// <summary>
        /// Raw damage: Resolve applies it and CollectDamage reports it.
        /// </summary>
        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortInteger damageAmount = new();
        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortEntityHandle targetEntityHandle = new();
        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortEntityHandle ownerEntityHandle= new();
        [SerializeField]
        [Input (backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortBool ignoreShields  = new();

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            var unitCombatDbRo = methodParams.worldStateRo.GetUnitCombatDBRo();
            var abilityDbRo = methodParams.worldStateRo.GetAbilityDBRo();
            // previewOnly is false. On a false return the missing action data has already been
            // logged, and no damage is applied.
            if (!GetDamageHelperParams(methodParams, unitCombatDbRo, abilityDbRo, false, worldStateChanges, out var value))
            {
                return GetExitNode();
            }

            // The amount comes from the port rather than from value. With damageAmount 25,
            // ApplyDamage receives 25 as the amount and false for both crit and dodge.
            var damageAmount = GetPortInteger("damageAmount", methodParams);
            DamageHelper.ApplyDamage(damageAmount, false, false, value, methodParams.worldEngine, methodParams.playerRecordUpdateParams, worldStateChanges);
             
            return GetExitNode();
        }
        
        /// <summary>
        /// Reports damage from ports alone. Base, buffed and final are all the raw port value
        /// because no roll or multiplier applies, so damageAmount 25 yields 25, 25 and 25.
        /// </summary>
        public override ActionNodeBase CollectDamage(ActionState.IReadonly actionState, ActionData actionData, bool tooltipOnly, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out int baseDamageAmount, out int buffedDamageAmount, out int finalDamageAmount, out bool ignoresShield)
        {
            // Built only so the ports can be read; the two null arguments are passed as they
            // stand.
            var methodParams = new ActionNodeMethodParameters(actionState, actionData, null, null, worldStateRo, assetLibrary);
            baseDamageAmount = GetPortInteger("damageAmount", methodParams);; 
            buffedDamageAmount = baseDamageAmount;
            finalDamageAmount = baseDamageAmount;
            ignoresShield = GetPortBool("ignoreShields", methodParams);
            return GetExitNode();
        }

        /// <summary>
        /// Builds params for the unit on targetEntityHandle, owned by the unit on
        /// ownerEntityHandle. Returns false, with value left at default, when the asset library
        /// lacks the action data for methodParams.actionData.Guid.
        /// </summary>
        bool GetDamageHelperParams(
            ActionNodeMethodParameters methodParams,
            UnitCombatDB.IReadonly unitCombatDbRo,
            AbilityDB.IReadonly abilityDbRo,
            bool previewOnly,
            WorldStateChanges worldStateChanges,
            out DamageHelper.Params value)
        {
            value = default;
            
            var ownerEntityHandle = GetPortEntityHandle("ownerEntityHandle", methodParams);
            var targetEntityHandle = GetPortEntityHandle("targetEntityHandle", methodParams);
            var ignoreShield = GetPortBool("ignoreShields", methodParams);
            
            // Find SharedSOs action data
            ActionData actionData;
            if (!methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out actionData))
            {
                Log.Error(LogGroups.GameData, "Unable to retrieve SharedSOs version of ActionData with guid: " + methodParams.actionData.Guid);
                return false;
            }
            
            // Both percent fields are 100 and matchingTags is an empty array. Crit, dodge, damage
            // multiplication and on-hit procs are all disabled, and the shield flag comes from the
            // port.
            value = new DamageHelper.Params
            {
                percent1 = 100,
                percent2 = 100,
                statDataGuid = string.Empty,
                ownerEntityHandle = ownerEntityHandle,
                targetEntityHandle = targetEntityHandle,
                allowCrit = false,
                allowDodge = false,
                allowDamageMult = false,
                ignoreShield = ignoreShield,
                allowOnHittingProc = false,
                matchingTags = System.Array.Empty<string>(),
                unitCombatDbRo = unitCombatDbRo,
                abilityDbRo = abilityDbRo,
                worldEngine = methodParams.worldEngine,
                worldState = methodParams.worldState,
                worldStateRo = methodParams.worldStateRo,
                assetLibrary = methodParams.assetLibrary,
                worldStateChanges =  worldStateChanges,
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
