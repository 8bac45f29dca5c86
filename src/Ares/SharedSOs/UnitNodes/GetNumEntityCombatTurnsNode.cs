/*
 * Node that outputs how many turns an entity has taken in the current combat, as reported by the
 * read-only unit combat database.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.UnitNodes
{
    public sealed class GetNumEntityCombatTurnsNode : ActionNodeBase, IActionNodeInteger
    {
        [SerializeField]
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        private PortEntityHandle entityHandle = new PortEntityHandle();

        [SerializeField]
        [Output(connectionType = ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)]
        private PortInteger output = new PortInteger();

        public override string GetDescription()
        {
            return "Returns the number of completed combat turns for the given entity";
        }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "output")
            {
                return 0;
            }

            UnitCombatDB.IReadonly unitCombatDBRo = methodParams.worldStateRo.GetUnitCombatDBRo();
            EntityHandle entityHandle = GetPortEntityHandle("entityHandle", methodParams);

            // An invalid handle or an entity the combat database does not hold returns 0. That is
            // also the value for a unit that has taken no turns, so callers cannot tell these
            // cases apart.
            if (entityHandle.IsInvalid || !unitCombatDBRo.GetHasEntity(entityHandle))
            {
                return 0;
            }

            return unitCombatDBRo.GetNumTurnsTakenThisCombat(entityHandle);
        }
    }
}
