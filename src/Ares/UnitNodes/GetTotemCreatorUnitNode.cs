/*
 * Graph node that looks up the unit that created the totem on its totemHandle input, using the
 * totem database, on each query of its output port.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.UnitNodes
{
    [NodeWidth(250)]
    [NodeTint("#A000A0")]
    public sealed class GetTotemCreatorUnitNode : ActionNodeBase, IActionNodeEntityHandle
    {
        public override string GetDescription()
        {
            return "Get the totem's creator unit.";
        }

        public EntityHandle GetEntityHandle(string portName, ActionNodeMethodParameters methodParams)
        {
            var totemCombatDB = methodParams.worldStateRo.GetTotemDBRo();
            // Unknown ports return the invalid handle, even though the database view has already
            // been fetched.
            if (portName != nameof(creatorUnitHandle))
            {
                return EntityHandle.InvalidEntity;
            }
            
            var totemHandle = GetPortEntityHandle(nameof(totemHandle), methodParams);
            // When the lookup fails, a warning is logged and the result is reset to the invalid
            // handle.
            if (!totemCombatDB.TryGetCreatorUnitHandle(totemHandle, out var result))
            {
                Log.Warning(LogGroups.Gameplay,$"Unable to get creator unit for totem: {totemHandle}");
                result = EntityHandle.InvalidEntity;
            }
            
            return result;
        }
            
        [Input(connectionType = ConnectionType.Override), SerializeField]
        PortEntityHandle totemHandle = new PortEntityHandle();
        [Output] [SerializeField] PortEntityHandle creatorUnitHandle = new PortEntityHandle();
    }
}
