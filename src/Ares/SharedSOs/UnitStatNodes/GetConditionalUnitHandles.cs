/*
 * Picks one unit handle from the first active combat zone. It reads the unit data port, then walks
 * the units that GetUnitsInCombatZone returns for that zone. When no unit data is given, it
 * returns the first of those units; otherwise it returns the first unit whose guid matches, and
 * InvalidEntity if nothing matches.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.UnitStatNodes
{
    [Node.NodeTintAttribute("#A000A0")]
    public sealed class GetConditionalUnitHandles : ActionNodeBase, IActionNodeEntityHandle
    {
        /// <summary>
        /// The Override connection allows at most one link to this input; while it is unlinked, the
        /// editor shows the serialized backing value.
        /// </summary>
        [SerializeField]
        [Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortUnitData unitData = new PortUnitData();
        /// <summary>
        /// The output may feed any number of nodes; its field name "value" is the port name that
        /// GetEntityHandle checks.
        /// </summary>
        [Node.Output(backingValue: Node.ShowBackingValue.Never, connectionType = Node.ConnectionType.Multiple)]
        [SerializeField]
        private PortEntityHandle value = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Returns the first unit of requested type, if any in combat zone";
        }

        /// <summary>
        /// Only the "value" port gives an answer, and any other port name yields InvalidEntity. The
        /// unit returned depends on the order in which the combat DB enumerates the zone.
        /// </summary>
        public EntityHandle GetEntityHandle(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName == "value")
            {
                UnitCombatDB.IReadonly unitCombatDbRo = methodParams.worldStateRo.GetUnitCombatDBRo();
                ScriptableObjectDB.IReadonly scriptableObjectDbRo = methodParams.worldStateRo.GetScriptableObjectDBRo();
                UnitData unitDataSpecified = GetPortUnitData(nameof(unitData), methodParams);
                // Team.None is passed as the team argument here, while the counting node passes
                // its own team port.
                IEnumerable<EntityHandle> entities = unitCombatDbRo.GetUnitsInCombatZone(methodParams.worldStateRo
                        .GetCombatZoneDBRo().GetFirstActiveCombatZone(), Team.None);
                foreach (EntityHandle unitEntityHandle in entities)
                {
                    // With no unit data, the first unit enumerated wins; an empty zone skips the
                    // loop and ends at InvalidEntity.
                    if (unitDataSpecified == null)
                    {
                        return unitEntityHandle;
                    }

                    // A unit whose guid cannot be looked up is skipped; only a unit with the
                    // requested guid is returned as a match.
                    if (scriptableObjectDbRo.TryGetGuid(unitEntityHandle, out string guid) && unitDataSpecified.Guid == guid)
                    {
                        return unitEntityHandle;
                    }
                }

                return EntityHandle.InvalidEntity;
            }

            return EntityHandle.InvalidEntity;
        }
    }
}
