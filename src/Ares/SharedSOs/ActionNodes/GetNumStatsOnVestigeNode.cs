/*
 * Reads an integer value from an item held in an inventory. The item entity is found from the
 * caster and the inventory handle. The stat named on the stat-data port is then read from that
 * item through EquipmentDBHelper. Every failure path yields 0.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using XNode;
using static XNode.Node;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    public sealed class GetNumStatsOnVestigeNode : ActionNodeBase, IActionNodeInteger
    {
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortStatData statDataInput = new PortStatData();
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortInventoryHandle inventoryHandle = new PortInventoryHandle();
        [SerializeField, Output(backingValue: ShowBackingValue.Never, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Multiple)] private PortInteger output = new PortInteger();

        public override string GetDescription() => "Returns the stat amount on a given item";

        /// <summary>
        /// Only the "output" port produces a value, and any other port name returns 0. A 0 also
        /// comes back when the inventory handle is invalid, when the StatData key is not in the
        /// asset library, or when TryGetStat fails. Callers therefore cannot tell a missing stat
        /// from a stat that is really zero.
        /// </summary>
        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "output")
                return 0;

            // This local is the asset key string for the StatData, and it shadows the port field
            // of the same name.
            string statDataInput = GetPortStatData("statDataInput", methodParams);
            Handle<Inventory> inventoryHandle = GetPortInventoryHandle("inventoryHandle", methodParams);
            if (inventoryHandle.IsInvalid)
            {
                Log.Warning(LogGroups.Gameflow, $"invalid inventory handle in {nameof(GetNumStatsOnVestigeNode)}");
                return 0;
            }

            WorldState.IReadonly worldStateRo = methodParams.worldStateRo;
            EntityHandle itemHandle = worldStateRo.GetInventoryDBRo().GetItemEntityHandle(methodParams.casterEntityHandle, inventoryHandle);


            if (methodParams.assetLibrary.TryGetData(statDataInput, out StatData statData) &&
                EquipmentDBHelper.TryGetStat(itemHandle, statData, worldStateRo, methodParams.assetLibrary, out int value))
            {
                return value;
            }

            return 0;
        }
    }
}
