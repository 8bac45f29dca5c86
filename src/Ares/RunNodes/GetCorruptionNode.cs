/*
 * Graph node that exposes the run's current corruption as an integer output, read from the unit
 * combat database each time the port is queried rather than cached.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.RunNodes
{
    [NodeWidth(250)]
    [NodeTint("#A0A000")]
    public sealed class GetCorruptionNode : ActionNodeBase, IActionNodeInteger
    {
        public override string GetDescription()
        {
            return "Get the current corruption for this run.";
        }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != nameof(currentCorruption))
            {
                // A request for any other port gets -1.
                return -1;    
            }
            return methodParams.worldStateRo.GetUnitCombatDBRo().GetCorruption();
        }

        [Output][SerializeField] private PortInteger currentCorruption = new PortInteger();
    }
}
