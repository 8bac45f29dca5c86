/*
 * Graph value node that reads one stat's value from the equipment recorded in the status effect
 * parameters of the running graph. GetInteger takes the stat id from its input port and resolves
 * it to StatData. It then asks EquipmentDBHelper.TryGetStat for that stat on the context
 * equipment.
 */
using LansaLix.SharedDataLoader;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using XNode;
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class GetEquipmentDynamicStatValueActionNode : ActionNodeBase, IActionNodeInteger
    {
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        private PortStatData statDataId = new PortStatData();
        
        [SerializeField]
        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        private PortInteger statValue = new PortInteger();

        public override string GetDescription()
        {
            return "Get the value of a dynamic stat on the piece of equipment that triggered the status effect for this action graph.";
        }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            string statDataId = this.GetPortStatData("statDataId", methodParams);
            var contextEquipment = methodParams.statusEffectParams.contextEquipmentEntityHandle;

            // Runs on every call, before the port name is checked.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(statDataId), $"AddStatToEquipmentActionNode '{name}' Input statDataId {statDataId} is invalid (trying to get stat {statDataId} from equipment)");

            // Any failed condition returns 0: a different port name, no valid context equipment,
            // unknown StatData, or a failed TryGetStat. A result of 0 therefore also covers these
            // misses.
            if (portName == "statValue"
                && contextEquipment.IsValid
                && methodParams.assetLibrary.TryGetData(statDataId, out LansaLix.Ares.SharedSOs.StatData statData, shouldAssert: true)
                && EquipmentDBHelper.TryGetStat(contextEquipment, statData, methodParams.worldStateRo, methodParams.assetLibrary,out int stat))
            {
                return stat;
            }
            return 0;
        }
    }
}
