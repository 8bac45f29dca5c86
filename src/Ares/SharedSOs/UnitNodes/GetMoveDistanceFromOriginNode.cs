/*
 * Node with no inputs that outputs how far the caster moved: the magnitude between
 * methodParams.casterPositionPrevious and casterPositionNew, whatever port name is passed.
 */
using FixedPointy;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.UnitNodes
{
    public sealed class GetMoveDistanceFromOriginNode : ActionNodeBase, IActionNodeFix
    {
        [Output(connectionType = ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)]
        [SerializeField]
        private PortFix distance = new PortFix();

        public override string GetDescription()
        {
            return "Get the distance from the last set position in combat for the caster entity";
        }


        public Fix GetFix(string portName, ActionNodeMethodParameters methodParams)
        {
            FixVec2 positionPrevious = methodParams.casterPositionPrevious;
            FixVec2 positionNew = methodParams.casterPositionNew;

            // For example, previous (0,0) and new (6,8) give 10.
            return (positionPrevious - positionNew).GetMagnitude();
        }
    }
}
