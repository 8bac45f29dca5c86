/*
 * Counts a unit's in-use abilities by cooldown state and exposes the count as an integer output. A
 * boolean input chooses which abilities are counted: those with a positive cooldown turn count, or
 * those at zero or below.
 */
using LansaLix;
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    /// <summary>
    /// Value node; GetInteger walks the ability DB again each time it is asked.
    /// </summary>
    public sealed class GetNumAbilitiesOnCooldownActionNode : ActionNodeBase, IActionNodeInteger
    {
        public override string GetDescription()
        {
            return "Returns for the number of abilities on cooldown, if getAbilitiesOnCooldown is true. Returns the number of abilities OFF cooldown otherwise.";
        }

        [SerializeField]
        [Node.Input(
            Node.ShowBackingValue.Unconnected,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Override
        )]
        PortEntityHandle unitEntityHandle = new PortEntityHandle();

        [Node.Input(
            Node.ShowBackingValue.Unconnected,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Override
        )]
        [SerializeField] 
        PortBool getAbilitiesOnCooldown = new PortBool();
        
        
        [Node.Output(
            Node.ShowBackingValue.Never,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false, 
            connectionType = Node.ConnectionType.Multiple
        )]
        [SerializeField]
        PortInteger value = new PortInteger();

        /// <summary>
        /// Returns 0 for any port other than "value", and also 0 when the unit has no abilities in
        /// use.
        /// </summary>
        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "value")
            {
                return 0;
            }

            EntityHandle ownerUnitHandle = GetPortEntityHandle("unitEntityHandle", methodParams);
            bool collectOnCooldown = GetPortBool("getAbilitiesOnCooldown", methodParams);

            int numAbilities = 0;
            foreach (var abilityInUseHandle in methodParams.worldStateRo.GetAbilityDBRo().GetAllAbilitiesInUse(ownerUnitHandle))
            {
                int cooldownTurnCount = methodParams.worldStateRo.GetAbilityDBRo().GetAbilityCooldownTurnCount(ownerUnitHandle, abilityInUseHandle);
                
                // The two cases split at zero. For cooldowns of 2, 0 and -1, the result is 1 when
                // counting abilities on cooldown and 2 otherwise, so each ability falls into
                // exactly one of the two counts.
                if((collectOnCooldown && cooldownTurnCount > 0) || (!collectOnCooldown && cooldownTurnCount <= 0))
                {
                    numAbilities++;
                }
            }
            return numAbilities;
        }
    }
}
