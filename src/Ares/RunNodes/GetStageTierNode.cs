/*
 * Graph node that reports the run's current stage tier as an integer, read from the world
 * generation database each time its output port is queried.
 */
using FixedPointy;
using UnityEngine;
using XNode;
using LansaLix.Ares;
using QFSW.QC;

namespace LansaLix.Ares.RunNodes
{
    [NodeTint("#A0A000")]
    public class GetStageTierNode : ActionNodeBase, IActionNodeInteger
    {
        public override string GetDescription()
        {
            return "Get the current stage tier (book index) at this point in the run.";
        }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != nameof(output))
            {
                // An unknown port name yields 0.
                return 0;   
            }
            return methodParams.worldStateRo.GetWorldGenerationDBRo().GetCurrentTier();
        }

        [SerializeField][Output] private PortInteger output = new PortInteger();
    }
}
