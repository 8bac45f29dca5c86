/*
 * Graph node that turns a unit's current health over its maximum health into an integer
 * percentage.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.UnitStatNodes
{
    [Node.NodeTint("#A000A0")]
    public sealed class GetUnitHealthPercentageNode : ActionNodeBase, IActionNodeInteger
    {
        public override string GetDescription()
        {
            return "Returns a percentage (Integer between 0-100) of the entity Current Health / Max Health. If Max Health is 0, value will be 0.";
        }

        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override)]
        private PortEntityHandle unitEntityHandle = new();

        [SerializeField][Node.Output()]
        private PortInteger value = new();

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "value")
                return -1;
            
            EntityHandle unitEntityHandle = GetPortEntityHandle(nameof(this.unitEntityHandle), methodParams);
            UnitCombatDB.IReadonly unitCombatDB = methodParams.worldStateRo.GetUnitCombatDBRo();
            // Current health is the functional stat under this key, while maximum health comes
            // from the shared helper.
            int currentHealth = unitCombatDB.GetFunctionalStat(unitEntityHandle, "nJj1wHLS");
            int maxHealth = UnitCombatDBHelper.GetUnitMaxHealth(unitEntityHandle, unitCombatDB);

            // This guard keeps the division below from dividing by zero: a unit with max 0 reports
            // 0 whatever its current health. The product is widened to long so currentHealth * 100
            // cannot overflow int.
            if (maxHealth == 0)
                return 0;

            // The division truncates: 199 of 200 health gives 99, not 100. Health above max gives
            // more than 100.
            return (int)((long)currentHealth * 100 / maxHealth);
        }
    }
}
