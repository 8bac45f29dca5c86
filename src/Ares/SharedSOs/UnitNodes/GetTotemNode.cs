/*
 * Finds the totem of a given type that a given unit created. Both the creator handle and the
 * TotemData come from Override input ports. The output scans the creator's totems in the totem
 * database for one whose stored type guid equals TotemData.Guid. Missing TotemData is an error
 * that returns an invalid handle, while finding no match only logs a warning.
 */
using UnityEngine;
using XNode;
using LansaLix.Ares.SharedSOs.SetupNodes;
using System.Collections.Generic;

namespace LansaLix.Ares.SharedSOs.UnitNodes
{
    [Node.NodeWidth(250)]
    [Node.NodeTint("#A000A0")]
    public sealed class GetTotemNode : ActionNodeBase,
        IActionNodeEntityHandle
    {
        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override)] private PortEntityHandle creatorUnitHandle = new PortEntityHandle();
        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override)] private PortTotemData totemData = new PortTotemData();
        [SerializeField][Node.Output] private PortEntityHandle totemHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Find the totem handle by its creator unit handle and totem type.";
        }

        public EntityHandle GetEntityHandle(string portName, ActionNodeMethodParameters methodParams)
        {
            var totemDB = methodParams.worldStateRo.GetTotemDBRo();
            switch (portName)
            {
                case "totemHandle":
                {
                    EntityHandle creatorUnitEntityHandle = GetPortEntityHandle("creatorUnitHandle", methodParams);
                    // Missing totem data is logged as an error rather than a warning, and it ends
                    // the lookup before the database is searched.
                    if (!TryGetPortTotemData("totemData", methodParams, out TotemData totemData))
                    {
                        Log.Error(LogGroups.Gameplay, $"Invalid TotemData while resolving action {methodParams.actionData.DebugName}", LogOptions.None);
                        return EntityHandle.InvalidEntity;
                    }
                    EntityHandle totemEntityHandle = EntityHandle.InvalidEntity;
                    IEnumerable<EntityHandle> totems = totemDB.GetTotemsWithCreator(creatorUnitEntityHandle);
                    // Takes the first totem in enumeration order whose guid matches, so if the
                    // creator has two totems of the same type, the result depends on the order
                    // GetTotemsWithCreator yields them. Totems whose guid lookup fails are
                    // skipped.
                    foreach (EntityHandle totemHandle in totems)
                    {
                        if (totemDB.TryGetTotemDataGuid(totemHandle, out string totemTypeGuid) && totemTypeGuid == totemData.Guid)
                        {
                            totemEntityHandle = totemHandle;
                            break;
                        }
                    }
                    if (totemEntityHandle.IsInvalid)
                    {
                        Log.Warning(LogGroups.Gameplay, $"Unable to get totem for creator unit: {creatorUnitEntityHandle} with totem type: {totemData.DebugName}", LogOptions.None);
                    }
                    return totemEntityHandle;
                }
                default : return EntityHandle.InvalidEntity;
            }
        }
    }
}
