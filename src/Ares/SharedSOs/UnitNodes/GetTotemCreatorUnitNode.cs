/*
 * Resolves the unit that created a totem. The totem handle arrives through an Override input port,
 * and the output looks it up in the totem database from the world state.
 */
using UnityEngine;
using XNode;
using LansaLix.Ares.SharedSOs.SetupNodes;

namespace LansaLix.Ares.SharedSOs.UnitNodes
{
    [Node.NodeWidth(250)]
    [Node.NodeTint("#A000A0")]
    public sealed class GetTotemCreatorUnitNode : ActionNodeBase,
        IActionNodeEntityHandle
    {
        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override)] private PortEntityHandle totemHandle = new PortEntityHandle();
        [SerializeField][Node.Output] private PortEntityHandle creatorUnitHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Get the totem's creator unit.";
        }

        public EntityHandle GetEntityHandle(string portName, ActionNodeMethodParameters methodParams)
        {
            var totemDB = methodParams.worldStateRo.GetTotemDBRo();
            switch (portName)
            {
                case "creatorUnitHandle":
                {
                    // The input handle is pulled on each request for the output.
                    EntityHandle totemEntityHandle = GetPortEntityHandle("totemHandle", methodParams);
                    // On a failed lookup a warning is logged and EntityHandle.InvalidEntity is
                    // returned, overwriting whatever the out parameter held.
                    if (!totemDB.TryGetCreatorUnitHandle(totemEntityHandle, out EntityHandle creatorUnitHandle))
                    {
                        Log.Warning(LogGroups.Gameplay, $"Unable to get creator unit for totem: {totemEntityHandle}", LogOptions.None);
                        creatorUnitHandle = EntityHandle.InvalidEntity;
                    }
                    return creatorUnitHandle;
                }
                default : return EntityHandle.InvalidEntity;
            }
        }
    }
}
