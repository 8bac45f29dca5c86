/*
 * Exposes the caller's targeting inputs (target unit, owning caster and target position) as output
 * ports. Each one is read straight from the matching field of the method parameters without any
 * validation. DisallowMultipleNodes limits a graph to one such node.
 */
#define LANSALIX_LOGGING_ENABLED

using UnityEngine;
using XNode;
using FixedPointy;

namespace LansaLix.Ares.SharedSOs.SetupNodes
{
    [Node.DisallowMultipleNodes]
    [Node.NodeTint("#A0A000")]
    public sealed class ActionNodeTargeting : ActionNodeBase,
        IActionNodeEntityHandle,
        IActionNodeFixVec2
    {
        [SerializeField][Node.Output] private PortEntityHandle targetEntityHandle = new PortEntityHandle();
        [SerializeField][Node.Output] private PortEntityHandle ownerEntityHandle = new PortEntityHandle();
        [SerializeField][Node.Output] private PortFixVec2 targetPosition = new PortFixVec2();

        public override string GetDescription()
        {
            return "Provides access to targeting parameters from AbilityData or other data that is using this graph";
        }

        public EntityHandle GetEntityHandle(string portName, ActionNodeMethodParameters methodParams)
        {
             // The owner port maps to casterEntityHandle; unknown names give
             // EntityHandle.InvalidEntity.
             switch (portName)
            {
                case "targetEntityHandle":
                {
                    return methodParams.targetUnitHandle;
                }
                case "ownerEntityHandle":
                {
                    return methodParams.casterEntityHandle;
                }
                default : return EntityHandle.InvalidEntity;
            }
        }

        public FixVec2 GetFixVec2(string portName, ActionNodeMethodParameters methodParams)
        {
            // Any other port name returns FixVec2.Zero, which cannot be told apart from a genuine
            // zero target position.
            if (portName == "targetPosition")
            {
                return methodParams.targetPosition;
            }
            return FixVec2.Zero;
        }
    }
}
