/*
 * Reads one stat value from the item in a given inventory slot of the casting entity and exposes
 * it as an integer output port for the action graph. GetInteger reads the stat id and the
 * inventory handle from its input ports and asks the inventory database for the caster's item in
 * that slot. It then asks EquipmentDBHelper for that item's stat value. Every failure path returns
 * 0.
 */
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    public sealed class GetNumStatsOnVestigeNode : ActionNodeBase, IActionNodeInteger
    {
        public override string GetDescription()
        {
            return "Returns the stat amount on a given item";
        }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            int returnValue = 0;

            // Only the output port yields a value. Any other port name returns 0 without reading
            // the inputs.
            if (portName != nameof(output))
            {
                return returnValue;
            }

            string statDataId = GetPortStatData(nameof(statDataInput), methodParams);

            Handle<Inventory> invenHandle = GetPortInventoryHandle(nameof(inventoryHandle), methodParams);

            // An invalid handle is logged as a warning and gives 0, so a graph reading this node
            // sees 0 both for a bad slot and for a stat that is really zero.
            if (invenHandle.IsInvalid)
            {
                Log.Warning(LogGroups.Gameflow, $"invalid inventory handle in {nameof(GetNumStatsOnVestigeNode)}");
                return returnValue;
            }

            var worldStateRo = methodParams.worldStateRo;

            var itemHandle = worldStateRo.GetInventoryDBRo().GetItemEntityHandle(methodParams.casterEntityHandle, invenHandle);

            // Both the stat data lookup and the stat query must succeed. If either fails, the
            // result falls through to 0.
            if (methodParams.assetLibrary.TryGetData(statDataId, out StatData data, true) && 
                EquipmentDBHelper.TryGetStat(itemHandle, data, worldStateRo, methodParams.assetLibrary, out var statValue))
            {
                return statValue;
            }

            return returnValue;
        }

        [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)] [SerializeField]
        private PortStatData statDataInput = new PortStatData();

        [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)] [SerializeField]
        private PortInventoryHandle inventoryHandle = new PortInventoryHandle();

        /// <summary>
        /// Multiple connections let several downstream nodes read this same value.
        /// </summary>
        [Node.Output(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Multiple)] [SerializeField]
        private PortInteger output = new PortInteger();
    }
}
