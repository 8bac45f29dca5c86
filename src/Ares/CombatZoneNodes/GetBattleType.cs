/*
 * This boolean query node answers whether the enemies in the combat zone around a source entity
 * include a boss or a villain, depending on which output port is asked. It finds the zone by
 * testing the source's board position against combat zones' trigger radius. It then checks every
 * enemy unit in that zone, dead ones included, against its unit data. An unknown port, an invalid
 * source, a missing zone or no matching unit all yield false, and the failure cases log a warning.
 */
using System.Linq;
using LansaLix.Ares.ActionGraph;
using LansaLix.Ares.ActionNodes;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.CombatZoneNodes
{
    [NodeTint("#A000A0")]
    public sealed class GetBattleType : ActionNodeBase, IActionNodeBool
    {
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)]
        private PortEntityHandle sourceEntityHandle = new();
        
        /// <summary>
        /// Multiple connections let several downstream nodes read this same result.
        /// </summary>
        [SerializeField, Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict)]
        private PortBool isBoss = new();
        
        [SerializeField, Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict)]
        private PortBool isVillain = new();
        
        public override string GetDescription()
        {
            return "Returns whether any enemy unit in active combat zone is a boss or villain.";
        }

        public bool GetBool(string portName, ActionNodeMethodParameters methodParams)
        {
            var isBossCheck = portName == nameof(isBoss);
            var isVillainCheck = portName == nameof(isVillain);
            // Any other port name returns false before any lookup.
            if (!isBossCheck && !isVillainCheck)
            {
                return false;
            }
            
            var entityHandle = GetPortEntityHandle(nameof(sourceEntityHandle), methodParams);

            if (entityHandle == EntityHandle.InvalidEntity)
            {
                Log.Warning(LogGroups.Gameflow, "Attempting to retrieve combat zone from invalid entity handle");
                return false;
            }
            
            var unitCombatDB = methodParams.worldStateRo.GetUnitCombatDBRo();
            var worldBoardDB = methodParams.worldStateRo.GetWorldBoardDBRo();
            var combatZoneDB = methodParams.worldStateRo.GetCombatZoneDBRo();
            var scriptableObjectDB = methodParams.worldStateRo.GetScriptableObjectDBRo();
            // The zone is chosen by the entity's board position within the trigger radius, not by
            // the zone the entity is registered to in the combat DB.
            var combatZone = WorldEngineHelper.GetCombatZoneContainingPoint(worldBoardDB.GetEntityPosition(entityHandle), combatZoneDB, worldBoardDB, CombatZone.CombatZoneRadius.TriggerRadius);
            if (combatZone.IsInvalid)
            {
                Log.Warning(LogGroups.Gameflow, "No combat zone was found for entity handle");
                return false;
            }
            
            // Dead enemies are included, so a defeated boss or villain still counts for as long as
            // it stays in the zone's unit list.
            var units = unitCombatDB.GetUnitsInCombatZoneIncludingDead(combatZone, Team.Enemy);
            foreach (var unit in units)
            {
                // Units whose data cannot be found are skipped, not treated as failures.
                if (CombatEngineHelper.TryGetUnitData(unit, scriptableObjectDB, methodParams.assetLibrary, out var unitData))
                {
                    // A unit flagged both as boss and as villain counts only as a villain. With
                    // such a unit alone, isBoss is false and isVillain is true.
                    if (isBossCheck && unitData.IsBoss && !unitData.IsVillain)
                    {
                        return true;
                    }
                    if (isVillainCheck && unitData.IsVillain)
                    {
                        return true;
                    }
                }
            }
            
            return false;  
        }
    }
}
