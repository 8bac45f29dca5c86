/*
 * Takes dynamic stat points of one stat off an equipment item on behalf of the unit that owns it.
 * Resolve reads the amount, owner and stat id from ports and takes the equipment handle from
 * methodParams.statusEffectParams rather than from a port, so the equipment comes from the status
 * effect context. It asserts each input, looks the stat up in the asset library and hands the
 * removal to EquipmentDBHelper.RemoveDynamicStat. The call itself is guarded separately by the
 * stat lookup and by re-checking both handles, apart from the assertions.
 */
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class RemoveStatFromEquipmentActionNode : ActionNodeBase
    {
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        PortControl enter = new PortControl();

        [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField] 
        private PortControl exit = new PortControl();
        
        /// <summary>
        /// Number of stat points to remove; asserted to be zero or more.
        /// </summary>
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        private PortInteger amountToRemove = new PortInteger();

        /// <summary>
        /// Stat id whose dynamic points are removed, read as a string and resolved to StatData in
        /// Resolve.
        /// </summary>
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        private PortStatData statDataId = new PortStatData();

        /// <summary>
        /// Unit that owns the equipment; passed to RemoveDynamicStat together with the equipment
        /// handle.
        /// </summary>
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField] 
        [Tooltip("This is the unit that owns the equipment")]
        private PortEntityHandle sourceUnitEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Removes dynamic stat points from the piece of equipment that triggered the status effect for this action graph.";
        }
        
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview resolution makes no changes.
            if (methodParams.isPreview) return GetExitNode();
            
            if(methodParams.worldState is null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // Port values are read before the assertions so that each message can include the
            // value it checks.
            int amountToRemove = GetPortInteger(this.amountToRemove.FieldName, methodParams);
            EntityHandle sourceUnitHandle = GetPortEntityHandle(sourceUnitEntityHandle.FieldName, methodParams);
            string statId = GetPortStatData(statDataId.FieldName, methodParams);
            
            // get the equipment this status is attached to:
            EntityHandle equipmentHandle = methodParams.statusEffectParams.contextEquipmentEntityHandle;
            // These assertions only report bad inputs; the stat lookup and the if below are what
            // guard the removal call.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(statId),
                $"RemoveStatFromEquipmentActionNode '{name}' Input statDataId {statId} is invalid (trying to remove status effect {statId} to equipment)");
            Log.Assert(LogGroups.Gameplay, amountToRemove >= 0,
                $"RemoveStatFromEquipmentActionNode '{name}' Input amount {amountToRemove} must be >= 0 (trying to remove stat {statId} to equipment)");
            Log.Assert(LogGroups.Gameplay, sourceUnitHandle.IsValid,
                $"RemoveStatFromEquipmentActionNode '{name}' Input sourceUnitEntityHandle {sourceUnitHandle} is invalid (trying to remove stat {statId} to equipment)");
            Log.Assert(LogGroups.Gameplay, equipmentHandle.IsValid,
                $"RemoveStatFromEquipmentActionNode '{name}' Input equipmentHandle {equipmentHandle} is invalid (trying to remove stat {statId} to equipment)");
            
            // An unknown stat id is reported through an always-failing assert, and the node exits
            // without removing anything.
            if (!methodParams.assetLibrary.TryGetData(statId, out StatData statData))
            {
                Log.Assert(LogGroups.Gameplay, false ,
                    $"RemoveStatFromEquipmentActionNode '{name}' Could not find stat with id {statId} (trying to remove stat {statId} to equipment)");
                return GetExitNode();
            }
            
            // Both handles are re-checked here, so an invalid owner or equipment handle skips the
            // removal even though the assertions above already reported it.
            if(sourceUnitHandle.IsValid && equipmentHandle.IsValid)
            {
                // Remove stat points
                EquipmentDBHelper.RemoveDynamicStat(sourceUnitHandle, equipmentHandle, statData, 
                    amountToRemove, 
                    methodParams.worldEngine, methodParams.worldState, 
                    methodParams.assetLibrary, worldStateChanges);
            }

            // Returned whether or not the removal ran.
            return GetExitNode();
        }
    }
}
