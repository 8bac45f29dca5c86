/*
 * Reports the value of one stat on the equipment item that supplied the current status effect
 * context, as an integer output. The stat guid is resolved in the asset library and the value is
 * read through EquipmentDBHelper. If any step fails, the result is 0.
 */
using LansaLix;
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class GetEquipmentDynamicStatValueActionNode: ActionNodeBase, IActionNodeInteger
    {
        public override string GetDescription()
        {
            return "Get the value of a dynamic stat on the piece of equipment that triggered the status effect for this action graph.";
        }

        /// <summary>
        /// Guid of the stat to read; it is asserted to be non-empty on every call.
        /// </summary>
        [SerializeField]
        [Node.Input(
            Node.ShowBackingValue.Unconnected,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Override
        )]
        PortStatData statDataId = new PortStatData();
        
        [SerializeField]
        [Node.Output(
            Node.ShowBackingValue.Never,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Override
        )]
        PortInteger statValue = new PortInteger();

        /// <summary>
        /// The assert runs before the port name check, so it fires even when a different port is
        /// queried.
        /// </summary>
        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            string statDataId = GetPortStatData("statDataId", methodParams);
            var sourceItemEntityHandle = methodParams.statusEffectParams.contextEquipmentEntityHandle;
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(statDataId), 
                $"AddStatToEquipmentActionNode '{this.name}' Input statDataId {statDataId} is invalid (trying to get stat {statDataId} from equipment)");

            // The conditions short-circuit from left to right: a wrong port, no context equipment,
            // an unknown stat guid or a stat missing on the item all fall through to 0.
            if (portName == "statValue" && sourceItemEntityHandle.IsValid
                                        && methodParams.assetLibrary.TryGetData(statDataId, out StatData statData) 
                                        && EquipmentDBHelper.TryGetStat(sourceItemEntityHandle, statData, methodParams.worldStateRo, methodParams.assetLibrary, out int statValue))
            {
                return statValue;
            }
            return 0;
        }
        
    }
}
