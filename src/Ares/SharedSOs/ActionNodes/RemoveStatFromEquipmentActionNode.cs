/*
 * An action-graph node that subtracts dynamic stat points from the equipment named in the current
 * status-effect context, owned by a given source unit. It reads the amount, owner handle and stat
 * id from its ports, and takes the equipment handle from methodParams.statusEffectParams. It
 * asserts that each value is usable, then looks the stat up in the asset library, and only after
 * that calls EquipmentDBHelper.RemoveDynamicStat. Besides the asserts, the removal is skipped when
 * the stat id is not found or when either handle is invalid. Every path ends at the exit node.
 */
using LansaLix.Ares.WorldHandle;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class RemoveStatFromEquipmentActionNode : ActionNodeBase
    {

        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)] private PortControl enter = new PortControl();
        
        [SerializeField, Output(backingValue: ShowBackingValue.Never, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)] 
        private PortControl exit = new PortControl();

        /// <summary>
        /// Number of stat points to take off. Resolve asserts that it is zero or more.
        /// </summary>
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)]
        [SerializeField] private PortInteger amountToRemove = new PortInteger();
        
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)]
        [SerializeField] private PortStatData statDataId = new PortStatData();
        
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict), Tooltip("This is the unit that owns the equipment")]
        private PortEntityHandle sourceUnitEntityHandle = new PortEntityHandle();
        
        public override string GetDescription()
        {
            return "Removes dynamic stat points from the piece of equipment that triggered the status effect for this action graph.";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
                return GetExitNode();
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var amount = GetPortInteger(nameof(amountToRemove), methodParams);
            var sourceEntityHandle = GetPortEntityHandle(nameof(sourceUnitEntityHandle), methodParams);
            var statId = GetPortStatData(nameof(statDataId), methodParams);
            // The equipment does not come from a port. It comes from the status-effect context
            // this graph runs under, so the node has a target only when that context names
            // equipment.
            var equipmentHandle = methodParams.statusEffectParams.contextEquipmentEntityHandle;
            
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(statId), $"{nameof(RemoveStatFromEquipmentActionNode)} '{name}' Input {nameof(statDataId)} {statId} is invalid (trying to remove status effect {statId} to equipment)");
            Log.Assert(LogGroups.Gameplay, amount >= 0, $"{nameof(RemoveStatFromEquipmentActionNode)} '{name}' Input amount {amount} must be >= 0 (trying to remove stat {statId} to equipment)");
            Log.Assert(LogGroups.Gameplay, sourceEntityHandle.IsValid, $"{nameof(RemoveStatFromEquipmentActionNode)} '{name}' Input {nameof(sourceUnitEntityHandle)} {sourceEntityHandle} is invalid (trying to remove stat {statId} to equipment)");
            Log.Assert(LogGroups.Gameplay, equipmentHandle.IsValid, $"{nameof(RemoveStatFromEquipmentActionNode)} '{name}' Input {nameof(equipmentHandle)} {equipmentHandle} is invalid (trying to remove stat {statId} to equipment)");
            
            // The stat id string must resolve to a StatData asset before anything changes. A
            // missing id is reported through an always-false assert and the node exits without
            // removing anything.
            if (!methodParams.assetLibrary.TryGetData(statId, out StatData statData))
            {
                Log.Assert(LogGroups.Gameplay, false, $"{nameof(RemoveStatFromEquipmentActionNode)} '{name}' Could not find stat with id {statId} (trying to remove stat {statId} to equipment)");
                return GetExitNode();
            }

            // Both handles are tested again here, so an invalid owner or invalid equipment skips
            // the removal but still reaches the exit node.
            if(sourceEntityHandle.IsValid && equipmentHandle.IsValid)
                EquipmentDBHelper.RemoveDynamicStat(sourceEntityHandle, equipmentHandle, statData, amount, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            return GetExitNode();
        }
    }
}
