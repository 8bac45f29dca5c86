/*
 * Graph node that returns a unit's functional stat for a stat id taken from an input port. A valid
 * handle reads the stat from the unit combat database. An invalid handle yields 0 and raises a
 * gameplay assertion unless the graph is being evaluated in preview mode.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.UnitStatNodes
{
    [Node.NodeTint("#A000A0")]
    public sealed class GetUnitStatNode : ActionNodeBase, IActionNodeInteger
    {
        public override string GetDescription()
        {
            return "Get the requested stat for the unit.";
        }

        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override)]
        private PortEntityHandle unitEntityHandle = new();
        [Node.Input(connectionType = Node.ConnectionType.Override)]
        [SerializeField]
        private PortStatData statData = new();
        [SerializeField][Node.Output()]
        private PortInteger value = new();

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            // Ports other than "value" return -1, which callers must tell apart from a real stat
            // of -1.
            if (portName != "value")
                return -1;

            string statData = GetPortStatData(nameof(this.statData), methodParams);
            EntityHandle unitHandle = GetPortEntityHandle(nameof(this.unitEntityHandle), methodParams);
            methodParams.worldStateRo.GetAbilityDBRo();
            CombatZoneDB.IReadonly combatZoneRo = methodParams.worldStateRo.GetCombatZoneDBRo();
            UnitCombatDB.IReadonly unitCombatDB = methodParams.worldStateRo.GetUnitCombatDBRo();
            
            // Only a valid handle is looked up. The stat value is returned exactly as the combat
            // database gives it.
            if (unitHandle.IsValid)
            {
                bool combatIsActive = CombatZoneDBHelper.IsInActiveCombat(unitHandle, unitCombatDB, combatZoneRo);
                return methodParams.worldStateRo.GetUnitCombatDBRo().GetFunctionalStat(unitHandle, statData);
            }

            // Reaching this line means the handle is invalid. The assertion's condition is
            // isPreview, so it fires only outside preview, and 0 is returned in both modes.
            Log.Assert(LogGroups.Gameplay, methodParams.isPreview, "GetUnitStatNode expected valid unit handle for port unitEntityHandle in non-preview mode", LogOptions.None, "GetInteger", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\SharedScriptableObjects\\ActionGraph\\UnitNodes\\GetUnitStatNode.cs",63);
            return 0;
        }
    }
}
