/*
 * Graph value node that counts a unit's in-use abilities that are either on cooldown or off it,
 * depending on a boolean input. GetInteger queries the read-only ability database for every
 * ability the unit has in use. It tests each ability's cooldown turn count against the flag.
 */
using UnityEngine;
using XNode;
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.Ares.ActionNodes
{
    public sealed class GetNumAbilitiesOnCooldownActionNode : ActionNodeBase, IActionNodeInteger
    {
        [SerializeField] [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] private PortEntityHandle unitEntityHandle = new PortEntityHandle();

        [SerializeField] [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] private PortBool getAbilitiesOnCooldown = new PortBool();

        [SerializeField] [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Multiple)] private PortInteger value = new PortInteger();

        public override string GetDescription()
        {
            return "Returns for the number of abilities on cooldown, if getAbilitiesOnCooldown is true. Returns the number of abilities OFF cooldown otherwise.";
        }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            // Only the value port is served; any other port name returns 0.
            if(portName != "value")
            {
                return 0;
            }

            EntityHandle unitEntityHandle = this.GetPortEntityHandle("unitEntityHandle", methodParams);
            bool getAbilitiesOnCooldown = this.GetPortBool("getAbilitiesOnCooldown", methodParams);
            // The count starts at 0, so a unit with no abilities in use yields 0 whichever way the
            // flag is set.
            int result = 0;

            var abilities = methodParams.worldStateRo.GetAbilityDBRo().GetAllAbilitiesInUse(unitEntityHandle);
            foreach(var ability in abilities)
            {
                var cooldown = methodParams.worldStateRo.GetAbilityDBRo().GetAbilityCooldownTurnCount(unitEntityHandle, ability);
                // The two conditions exclude each other, so each ability is counted at most once.
                // A cooldown of 0 is counted only when the flag is false.
                if((getAbilitiesOnCooldown && cooldown > 0)
                    || (!getAbilitiesOnCooldown && cooldown <= 0))
                {
                    result++;
                }
            }

            return result;
        }
    }
}
