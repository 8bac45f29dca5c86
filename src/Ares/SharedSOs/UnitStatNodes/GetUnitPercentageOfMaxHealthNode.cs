/*
 * Graph node that returns a clamped percentage of a unit's maximum health, with both the unit and
 * the percentage taken from input ports.
 */
using System;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.UnitStatNodes
{
    [Node.NodeTint("#A000A0")]
    public sealed class GetUnitPercentageOfMaxHealthNode : ActionNodeBase, IActionNodeInteger
    {
        public override string GetDescription()
        {
            return "Takes a percentage (Integer between 0-100) and returns that percentage of the entity Max Health. The result is floored. For example, if percentage is 20 and Max Health is 200, value will be 40.";
        }
        
        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override)]
        private PortEntityHandle unitEntityHandle = new();
        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override)]
        private PortInteger percentage = new();
        [SerializeField][Node.Output()]
        private PortInteger value = new();

        // Integer Between 0 - 100
        // For example, if percentage is 20 and Max Health is 200, value will be 40.
        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "value")
                return -1;

            EntityHandle unitEntityHandle = GetPortEntityHandle(nameof(this.unitEntityHandle), methodParams);
            // The port value is read raw here and only bounded below.
            int percentage = GetPortInteger(nameof(this.percentage), methodParams);
            int maxHealth = UnitCombatDBHelper.GetUnitMaxHealth(unitEntityHandle, methodParams.worldStateRo.GetUnitCombatDBRo());

            // Out-of-range input is clamped first: -5 becomes 0 and 150 becomes 100.
            percentage = Math.Clamp(percentage, 0, 100);
            // At 100% max health is returned directly, skipping the multiply.
            if (percentage >= 100)
                return maxHealth;

            // Long arithmetic keeps percentage * maxHealth from overflowing, and integer division
            // truncates. For example, 33 percent of 250 is 8250 / 100 = 82.
            return (int)((long)percentage * maxHealth / 100);
        }
    }
}
