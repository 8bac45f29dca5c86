/*
 * Exposes the run's corruption value as an integer output port for action graphs. It reads the
 * value fresh on each request from the unit combat database reached through the world state in the
 * method parameters.
 */
using LansaLix.Ares.SharedSOs.SetupNodes;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.RunNodes
{
    [Node.NodeTint("#A0A000")]
    [Node.NodeWidth(250)]
    public sealed class GetCorruptionNode : ActionNodeBase,
        IActionNodeInteger
    {
        [SerializeField][Node.Output] private PortInteger currentCorruption = new PortInteger();

        public override string GetDescription()
        {
            return "Get the current corruption for this run.";
        }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            // The case string matches the output field's name, which xNode uses as the port name;
            // any other port yields -1.
            return portName switch
            {
                "currentCorruption" => methodParams.worldStateRo.GetUnitCombatDBRo().GetCorruption(),
                _ => -1
            };
        }
    }
}
