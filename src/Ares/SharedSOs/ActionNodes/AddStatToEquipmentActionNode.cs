/*
 * Adds dynamic stat points to the piece of equipment held in the status effect context that
 * triggered this graph. Resolve returns early in preview mode or without a world state. It then
 * reads the amount, owning unit and stat id from ports, and takes the equipment handle from
 * methodParams.statusEffectParams. After a run of assertions it loads the StatData by id. When
 * both the unit and equipment handles are valid, it hands the work to
 * EquipmentDBHelper.AddDynamicStat with worldStateChanges.
 */
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using UnityEngine;
using static XNode.Node;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class AddStatToEquipmentActionNode : ActionNodeBase
    {
        [Input(ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortControl enter = new PortControl();
        [Output(ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortControl exit = new PortControl();
        [Input(ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortInteger amountToAdd = new PortInteger();
        [Input(ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortStatData statDataId = new PortStatData();
        [Input(ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [Tooltip("This is the unit that owns the equipment")]
        [SerializeField]
        PortEntityHandle sourceUnitEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Adds dynamic stat points to the piece of equipment that triggered the status effect for this action graph.";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }
            
            int amountToAdd = GetPortInteger("amountToAdd", methodParams);
            // The owner comes from a port while the equipment comes from the status effect
            // context, so nothing here ties the two together.
            EntityHandle sourceUnitEntity = GetPortEntityHandle("sourceUnitEntityHandle", methodParams);
            // The stat arrives as a string id and is resolved to StatData only after the
            // assertions.
            string statDataId = GetPortStatData("statDataId", methodParams);

            // There's no way to specify the source equipment. It's defined by the status effect context.
            EntityHandle sourceEquipmentEntity = methodParams.statusEffectParams.contextEquipmentEntityHandle;
            
            // Apart from these checks, the method branches only on the stat lookup and on handle
            // validity, so no if statement here filters out a negative amount.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(statDataId), $"AddStatToEquipmentActionNode '{name}' Input statDataId {statDataId} is invalid (trying to add status effect {statDataId} to equipment)");
            Log.Assert(LogGroups.Gameplay, amountToAdd >= 0, $"{nameof(AddStatToEquipmentActionNode)} '{name}' Input amount {amountToAdd} must be >= 0 (trying to add stat {statDataId} to equipment)");
            Log.Assert(LogGroups.Gameplay, sourceUnitEntity.IsValid, $"{nameof(AddStatToEquipmentActionNode)} '{name}' Input sourceUnitEntityHandle {sourceUnitEntity} is invalid (trying to add stat {statDataId} to equipment)");
            Log.Assert(LogGroups.Gameplay, sourceEquipmentEntity.IsValid, $"{nameof(AddStatToEquipmentActionNode)} '{name}' Input equipmentHandle {sourceEquipmentEntity} is invalid (trying to add stat {statDataId} to equipment)");

            // A stat id that does not resolve in the asset library ends the node without touching
            // the equipment.
            if (!methodParams.assetLibrary.TryGetData(statDataId, out StatData statData))
            {
                Log.Assert(LogGroups.Gameplay, false, $"AddStatToEquipmentActionNode '{name}' Could not find stat with id {statDataId} (trying to add stat {statDataId} to equipment)");
                return GetExitNode();
            }

            // Both handles must be valid for the write; an invalid unit or equipment handle skips
            // it, and the node still returns the exit node.
            if (sourceUnitEntity.IsValid && sourceEquipmentEntity.IsValid)
            {
                EquipmentDBHelper.AddDynamicStat(sourceUnitEntity, sourceEquipmentEntity, statData, amountToAdd, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            }

            return GetExitNode();
        }
    }
}
