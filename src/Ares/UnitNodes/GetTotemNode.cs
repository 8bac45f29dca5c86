/*
 * Graph node that finds the totem a given unit created whose data matches the totem type on its
 * totemData port. It walks the totem database's list of totems for that creator and returns the
 * first one whose stored data Guid equals the Guid of the port's TotemData. An unreadable
 * totemData port is logged as an error and yields the invalid handle. Finding no match also yields
 * the invalid handle and is logged as a warning.
 */
using System;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.UnitNodes
{
    [NodeWidth(250)]
    [NodeTint("#A000A0")]
    public sealed class GetTotemNode : ActionNodeBase, IActionNodeEntityHandle
    {
        public override string GetDescription()
        {
            return "Find the totem handle by its creator unit handle and totem type.";
        }

        public EntityHandle GetEntityHandle(string portName, ActionNodeMethodParameters methodParams)
        {
            var totemCombatDB = methodParams.worldStateRo.GetTotemDBRo();
            if (portName != nameof(totemHandle))
            {
                return EntityHandle.InvalidEntity;
            }
            
            var creatorUnitHandle = GetPortEntityHandle(nameof(creatorUnitHandle), methodParams);

            TotemData totemData;
            // Without valid TotemData there is no Guid to compare, so the search stops before
            // touching the database list.
            if (!TryGetPortTotemData(nameof(totemData), methodParams, out totemData))
            {
                Log.Error(LogGroups.Gameplay, "Invalid TotemData while resolving action " + methodParams.actionData.DebugName);
                return EntityHandle.InvalidEntity;
            }

            var totemHandle = EntityHandle.InvalidEntity;
            // Totems whose Guid cannot be read are skipped, and the break keeps the first match in
            // the database's enumeration order.
            foreach (var entityHandle in totemCombatDB.GetTotemsWithCreator(creatorUnitHandle))
            {
                // validate the totemdata
                if (totemCombatDB.TryGetTotemDataGuid(entityHandle, out var totemDataGuid)
                    && totemDataGuid == totemData.Guid)
                {
                    totemHandle = entityHandle;
                    break;
                }
            }

            if (totemHandle.IsInvalid)
            {
                Log.Warning(LogGroups.Gameplay,$"Unable to get totem for creator unit: {creatorUnitHandle} with totem type: {totemData.DebugName}");
            }

            return totemHandle;
        }
            
        [Input(connectionType = ConnectionType.Override), SerializeField]
        PortEntityHandle creatorUnitHandle = new PortEntityHandle();
        [Input(connectionType = ConnectionType.Override), SerializeField]
        PortTotemData totemData = new PortTotemData();
        [Output] [SerializeField] PortEntityHandle totemHandle = new PortEntityHandle();
    }
}
