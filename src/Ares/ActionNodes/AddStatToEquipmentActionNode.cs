/*
 * Adds a number of dynamic stat points to the equipment named by the status effect context that is
 * running this action graph. In preview mode, or when there is no world state, it does nothing and
 * goes straight to the exit port. Otherwise it reads the amount, the owning unit and the stat id
 * from its input ports and looks the stat up in the asset library. It then hands the write to
 * EquipmentDBHelper.AddDynamicStat, which records the change in worldStateChanges.
 */
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class AddStatToEquipmentActionNode : ActionNodeBase
    {
        [Input(Node.ShowBackingValue.Always, ConnectionType.Override), SerializeField]
        PortControl enter = new PortControl();

        [Output(Node.ShowBackingValue.Never, ConnectionType.Override), SerializeField]
        PortControl exit = new PortControl();

        [Input(Node.ShowBackingValue.Always, ConnectionType.Override), SerializeField]
        PortInteger amountToAdd = new PortInteger();

        [Input(Node.ShowBackingValue.Always, ConnectionType.Override), SerializeField]
        PortStatData statDataId = new PortStatData();

        [SerializeField]
        [Input(Node.ShowBackingValue.Always, ConnectionType.Override)]
        [Tooltip("This is the unit that owns the equipment")]
        PortEntityHandle sourceUnitEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return $"Adds dynamic stat points to the piece of equipment that triggered the status effect for this action graph.";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview resolution must not touch world state, so control passes to the exit node
            // with no change recorded.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            int amount = GetPortInteger("amountToAdd", methodParams);
            EntityHandle unitEntityHandle = GetPortEntityHandle("sourceUnitEntityHandle", methodParams);
            string statGuid = GetPortStatData("statDataId", methodParams);
            // The equipment comes from the status effect parameters rather than from a port, so
            // this node only has a target when the graph runs on behalf of an equipment-triggered
            // status effect.
            EntityHandle equipmentHandle = methodParams.statusEffectParams.contextEquipmentEntityHandle;
            // These asserts report bad inputs (empty stat id, negative amount, invalid handles),
            // but they do not branch; the lookup and the validity check below decide whether
            // anything is written.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(statGuid), $"AddStatToEquipmentActionNode '{name}' Input statDataId {statGuid} is invalid (trying to add status effect {statGuid} to equipment)");
            Log.Assert(LogGroups.Gameplay, amount >= 0, $"{nameof(AddStatToEquipmentActionNode)} '{name}' Input amount {amount} must be >= 0 (trying to add stat {statGuid} to equipment)");
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, $"{nameof(AddStatToEquipmentActionNode)} '{name}' Input sourceUnitEntityHandle {unitEntityHandle} is invalid (trying to add stat {statGuid} to equipment)");
            Log.Assert(LogGroups.Gameplay, equipmentHandle.IsValid, $"{nameof(AddStatToEquipmentActionNode)} '{name}' Input equipmentHandle {equipmentHandle} is invalid (trying to add stat {statGuid} to equipment)");

            // An id that is not in the asset library ends the node with nothing written.
            if (!methodParams.assetLibrary.TryGetData(statGuid, out StatData statData))
            {
                Log.Assert(LogGroups.Gameplay, false, $"AddStatToEquipmentActionNode '{name}' Could not find stat with id {statGuid} (trying to add stat {statGuid} to equipment)");
                return GetExitNode();
            }

            // The write happens only when both handles are valid, whatever the asserts above
            // reported; otherwise control still continues to the exit node.
            if (unitEntityHandle.IsValid && equipmentHandle.IsValid)
            {
                EquipmentDBHelper.AddDynamicStat(unitEntityHandle, equipmentHandle, statData, amount, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            }
            return GetExitNode();
        }
    }
}
