/*
 * Setup node that hands a graph the targeting inputs it was run with: the target unit, the caster
 * as owner, and the target position, each copied straight from the method parameters. It reads no
 * world state, so its outputs hold whatever the caller filled in. The DisallowMultipleNodes
 * attribute limits how many of these a graph may hold.
 */
using FixedPointy;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SetupNodes
{
    [NodeTint("#A0A000")]
    [DisallowMultipleNodes(1)]
    public sealed class ActionNodeTargeting : ActionNodeBase, IActionNodeEntityHandle, IActionNodeFixVec2
    {
        public override string GetDescription()
        {
            return "Provides access to targeting parameters from AbilityData or other data that is using this graph";
        }

        public EntityHandle GetEntityHandle(string portName, ActionNodeMethodParameters methodParams)
        {
            switch (portName)
            {
                case nameof(targetEntityHandle): return methodParams.targetUnitHandle;
                // The owner port maps to the caster handle in the parameters, not to a separate
                // owner value.
                case nameof(ownerEntityHandle): return methodParams.casterEntityHandle;
                // Unknown ports give the invalid handle.
                default: return EntityHandle.InvalidEntity;
            }
        }

        public FixVec2 GetFixVec2(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName == nameof(targetPosition))
            {
                return methodParams.targetPosition;
            }
            // Any other port yields the zero vector.
            return FixVec2.Zero;
        }

        [Output] [SerializeField] PortEntityHandle targetEntityHandle = new PortEntityHandle();
        [Output] [SerializeField] PortEntityHandle ownerEntityHandle = new PortEntityHandle();
        [Output] [SerializeField] PortFixVec2 targetPosition = new PortFixVec2();
    }
}
