/*
 * Node that reports whether a unit is standing in blight. It asks BlightHelper.UnitIsInGroundGunk
 * only for units that exist in the combat database and are not dead.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.UnitNodes
{
    [Node.NodeTint("#A000A0")]
    public sealed class GetIsStandingInBlightNode : ActionNodeBase, IActionNodeBool
    {
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        [SerializeField]
        private PortEntityHandle unitHandle = new PortEntityHandle();

        [Output(connectionType = ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)]
        [SerializeField]
        private PortBool value = new PortBool();

        public override string GetDescription()
        {
            return "Checks if a target unit is standing in blight. Either blight at the edge of the zone, or blight puddles spawned mid zone";
        }

        public bool GetBool(string portName, ActionNodeMethodParameters methodParams)
        {
            // The result stays false for an unknown port name, for a unit absent from the combat
            // database and for a dead unit.
            bool doesTileIsOnGroundGunk = false;

            WorldState.IReadonly worldState = methodParams.worldStateRo;
            UnitCombatDB.IReadonly unitCombatDB = worldState.GetUnitCombatDBRo();
            AssetLibrary assetLibrary = methodParams.assetLibrary;
            // Inputs and databases are fetched before the port name is checked, so this work runs
            // for every port read.
            EntityHandle unitHandle = GetPortEntityHandle("unitHandle", methodParams);

            if (portName == "value")
            {
                bool isHandleValid = unitCombatDB.GetHasEntity(unitHandle);

                if (isHandleValid && !unitCombatDB.GetIsDead(unitHandle))
                {
                    doesTileIsOnGroundGunk = BlightHelper.UnitIsInGroundGunk(unitHandle, worldState, assetLibrary);
                }
            }

            return doesTileIsOnGroundGunk;
        }
    }
}
