/*
 * Graph node exposing two bool outputs that report whether the combat zone around a source entity
 * holds an enemy boss or villain. When either output is read, GetBool finds the zone whose trigger
 * radius contains the source's board position, walks the enemy units in that zone including dead
 * ones, and loads each unit's data to test its flags. An invalid source, a missing zone or an
 * unknown port name all yield false.
 */
using XNode;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.CombatZoneNodes
{
    [NodeTint("#A000A0")]
    public sealed class GetBattleType : ActionNodeBase, IActionNodeBool
    {
        public override string GetDescription()
        { return "Returns whether any enemy unit in active combat zone is a boss or villain."; }

        public bool GetBool(string portName, ActionNodeMethodParameters methodParams)
        {
            // The requested port name picks which flag to test; both outputs share one lookup
            // path.
            bool checkBoss = portName == nameof(isBoss);
            bool checkVillain = portName == nameof(isVillain);

            if (!checkBoss && !checkVillain)
            {
                return false;
            }

            EntityHandle sourceEntityHandle = GetPortEntityHandle(nameof(this.sourceEntityHandle), methodParams);
            // An invalid source is logged and answered with false before any position lookup is
            // attempted.
            if (sourceEntityHandle == EntityHandle.InvalidEntity)
            {
                Log.Warning(LogGroups.Gameflow, "Attempting to retrieve combat zone from invalid entity handle");
                return false;
            }

            var unitCombatDb = methodParams.worldStateRo.GetUnitCombatDBRo();
            var worldBoardDb = methodParams.worldStateRo.GetWorldBoardDBRo();
            var combatZoneDb = methodParams.worldStateRo.GetCombatZoneDBRo();
            var scriptableObjectDB = methodParams.worldStateRo.GetScriptableObjectDBRo();
            // The zone is found by testing the source's board position against combat zones at
            // their trigger radius.
            EntityHandle combatZoneHandle = WorldEngineHelper.GetCombatZoneContainingPoint(
                        worldBoardDb.GetEntityPosition(sourceEntityHandle),
                        combatZoneDb,
                        worldBoardDb,
                        CombatZone.CombatZoneRadius.TriggerRadius);

            if (combatZoneHandle.IsInvalid)
            {
                Log.Warning(LogGroups.Gameflow, "No combat zone was found for entity handle");
                return false;
            }

            // Dead enemies are included, so a defeated boss still makes isBoss true.
            foreach(EntityHandle enemyHandle in unitCombatDb.GetUnitsInCombatZoneIncludingDead(combatZoneHandle, Team.Enemy))
            {
                UnitData unitData;
                // Units whose data cannot be loaded are skipped rather than ending the search.
                if (CombatEngineHelper.TryGetUnitData(enemyHandle, scriptableObjectDB, methodParams.assetLibrary, out unitData, true))
                {
                    // A unit flagged as both boss and villain counts only for isVillain, never for
                    // isBoss.
                    if (checkBoss && unitData.IsBoss && !unitData.IsVillain)
                    {
                        return true;
                    }

                    if (checkVillain && unitData.IsVillain)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortEntityHandle sourceEntityHandle = new PortEntityHandle();

        [SerializeField]
        [Output(backingValue: ShowBackingValue.Never, connectionType = Node.ConnectionType.Multiple)]
        private PortBool isBoss = new PortBool();

        [SerializeField]
        [Output(backingValue: ShowBackingValue.Never, connectionType = Node.ConnectionType.Multiple)]
        private PortBool isVillain = new PortBool();
    }
}
