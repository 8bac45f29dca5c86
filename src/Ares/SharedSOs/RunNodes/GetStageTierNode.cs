/*
 * Exposes the current stage tier as an integer output port, read on each request from the world
 * generation database reached through the method parameters' world state.
 */
using LansaLix.Ares.SharedSOs.SetupNodes;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.RunNodes
{
    [Node.NodeTint("#A0A000")]
    public class GetStageTierNode : ActionNodeBase,
        IActionNodeInteger
    {
        [SerializeField][Node.Output] private PortInteger output = new PortInteger();

        public override string GetDescription()
        {
            return "Get the current stage tier (book index) at this point in the run.";
        }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            // Requests for any other port name get 0, not the -1 some sibling nodes use.
            if (portName != "output")
                return 0;
            
            return methodParams.worldStateRo.GetWorldGenerationDBRo().GetCurrentTier();
        }
    }
}
