/*
 * Applies an exact damage amount from one owner to one target, with no damage roll. Resolve builds
 * DamageHelper.Params through GetDamageHelperParams, then passes the damageAmount port straight to
 * DamageHelper.ApplyDamage with crit and dodge both false; DamageHelper.GetDamage is never called.
 * CollectDamage reports that same port value as the base, buffed and final damage, together with
 * the ignoreShields flag. If the SharedSOs ActionData lookup fails, no damage is dealt and control
 * still moves to the exit node.
 */
using System;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTintAttribute("#00A0A0")]
    public sealed class SimpleIndirectDamageActionNode : ActionNodeBase
    {
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortControl enter = new PortControl();

        [XNode.Node.Output(backingValue: XNode.Node.ShowBackingValue.Never, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortControl exit = new PortControl();

        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortInteger damageAmount = new PortInteger();

        /// <summary>
        /// The single unit that receives the damage.
        /// </summary>
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortEntityHandle targetEntityHandle = new PortEntityHandle();


        /// <summary>
        /// Recorded as the source of the damage.
        /// </summary>
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortEntityHandle ownerEntityHandle = new PortEntityHandle();

        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortBool ignoreShields = new PortBool();
        
        public override string GetDescription()
        {
            return "Applies amount indirect damage to a target unit. This will not roll to find the damage. It will apply damageAmount damage.";
        }
        
        /// <summary>
        /// Params are built before the amount is read. A failed ActionData lookup therefore exits
        /// without reading damageAmount or applying anything.
        /// </summary>
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            var unitCombatDbRo = methodParams.worldStateRo.GetUnitCombatDBRo();
            var abilityDbRo = methodParams.worldStateRo.GetAbilityDBRo();

            if (!GetDamageHelperParams(methodParams, unitCombatDbRo, abilityDbRo, false,  worldStateChanges, out var damageParams))
            {
                return GetExitNode();
            }

            var damageValue = this.GetPortInteger("damageAmount", methodParams);

            // The port value is applied as-is, with no crit and no dodge. For example,
            // damageAmount 25 reaches ApplyDamage as 25.
            DamageHelper.ApplyDamage(damageValue, false, false, damageParams, methodParams.worldEngine, methodParams.playerRecordUpdateParams, worldStateChanges);
            return GetExitNode();
        }

        /// <summary>
        /// Reports the damage this node would deal without changing the world. No modifiers are
        /// applied, so with damageAmount 40 all three damage outputs are 40.
        /// </summary>
        public override ActionNodeBase CollectDamage(ActionState.IReadonly actionState, ActionData actionData, bool tooltipOnly, WorldState.IReadonly worldStateRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, out int baseDamageAmount, out int buffedDamageAmount,
            out int finalDamageAmount,
            out bool ignoresShield)
        {
            // Only the action state, action data, read-only world and asset library are supplied,
            // with null for the other two arguments. That is enough for the port reads below.
            var tempParams = new ActionNodeMethodParameters(actionState, actionData,  null, null, worldStateRo, assetLibrary);

            baseDamageAmount = this.GetPortInteger("damageAmount", tempParams);
            buffedDamageAmount = baseDamageAmount;
            finalDamageAmount = baseDamageAmount;
            ignoresShield = GetPortBool("ignoreShields", tempParams);
            

            return GetExitNode();
        }
        
        /// <summary>
        /// Fills value from the owner, target and ignoreShields ports plus the caller's context. It
        /// returns false, leaving value at default and logging an error, when the SharedSOs
        /// ActionData for the running action is missing.
        /// </summary>
        private bool GetDamageHelperParams(ActionNodeMethodParameters methodParams, UnitCombatDB.IReadonly unitCombatDbRo, AbilityDB.IReadonly 
            abilityDbRo, bool previewOnly, WorldStateChanges worldStateChanges, out DamageHelper.Params value)
        {
            value = default;

            var ownerHandle = GetPortEntityHandle("ownerEntityHandle", methodParams);
            var targetHandle = GetPortEntityHandle("targetEntityHandle", methodParams);
            var ignoreShields = GetPortBool("ignoreShields", methodParams);
            
            if (!methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out LansaLix.Ares.SharedSOs.ActionData actionData, true))
            {
                Log.Error(LogGroups.GameData, "Unable to retrieve SharedSOs version of ActionData with guid: "  + methodParams.actionData.Guid);
                return false;
            }

            value.percent1 = 100;
            value.percent2 = 100;
            value.statDataGuid = string.Empty;
            value.ownerEntityHandle = ownerHandle;
            value.targetEntityHandle = targetHandle;
            // Crit, dodge, the damage multiplier and on-hit procs are all off. No tags are
            // matched, because matchingTags is set to an empty array.
            value.allowCrit = false;
            value.allowDodge = false;
            value.allowDamageMult = false;
            value.ignoreShield = ignoreShields;
            value.allowOnHittingProc = false;
            value.matchingTags = Array.Empty<string>();

            value.unitCombatDbRo = unitCombatDbRo;
            value.abilityDbRo = abilityDbRo;
            value.worldEngine = methodParams.worldEngine;
            value.worldState = methodParams.worldState;
            value.worldStateRo = methodParams.worldStateRo;
            value.assetLibrary = methodParams.assetLibrary;
            value.worldStateChanges = worldStateChanges;
            // The params receive the looked-up SharedSOs ActionData, not methodParams.actionData.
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
