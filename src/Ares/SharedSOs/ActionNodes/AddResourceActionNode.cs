/*
 * Raises a unit's mana when the node's target is an entity known to the character class database.
 * Resolve exits in preview mode or without a world state, then reads the amount, resource type and
 * target from its ports. In the mana case it writes the new count into the unit resource database
 * and records a WorldStateChangeModifyResource holding the old and new values. Any other resource
 * type, or a target outside the character class database, leaves state untouched.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;
using static XNode.Node;

using AmountT = System.Int32;
namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class AddResourceActionNode : ActionNodeBase
    {
        [Input(ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortControl enter = new PortControl();
        [Output(ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortControl exit = new PortControl();
        [Input(ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortInteger amount = new PortInteger();
        [Input(ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortResourceType resourceType = new PortResourceType();
        [Input(ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortEntityHandle targetEntityHandle = new PortEntityHandle();
        [Input(ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortEntityHandle ownerEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Applies amount resource to a target unitId";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            AmountT amount = GetPortInteger("amount", methodParams);
            ResourceType resourceType = GetPortResourceType("resourceType", methodParams);
            EntityHandle unitEntityHandle = GetPortEntityHandle("targetEntityHandle", methodParams);

            var characterClassDb = methodParams.worldStateRo.GetCharacterClassDBRo();

            var resourceDb = methodParams.worldState.GetUnitResourceDB();
            
            bool applyDeltaChange = false;
            int maxManaToRestore = 0;
            // Only mana on entities present in the character class database takes the write path;
            // every other combination falls through to the exit.
            if (resourceType == ResourceType.ManaPoints && characterClassDb.GetHasEntity(unitEntityHandle))
            {
                applyDeltaChange = true;
                // The cap is set to int.MaxValue, so Min returns the sum itself for any sum that
                // fits in an int.
                maxManaToRestore = int.MaxValue;
            }
            
            if (applyDeltaChange)
            {
                var currentResource = resourceDb.GetResourceCount(unitEntityHandle, resourceType);
                var resourceToRestore = System.Math.Min(currentResource + amount, maxManaToRestore);
                // The write happens only if the count rises: current 5 with amount 3 gives 8 and
                // records 5 to 8, while an amount of 0 or less changes nothing and records
                // nothing.
                if (resourceToRestore > currentResource)
                {
                    resourceDb.SetResourceCount(unitEntityHandle, resourceType, resourceToRestore);
                    // The recorded change carries both the old and new counts and is tagged with
                    // the action node context.
                    worldStateChanges.Add(new WorldStateChangeModifyResource(unitEntityHandle, resourceType, currentResource, resourceToRestore, GameplayChangeContext.ActionNode), false);
                }
            }
            
            
            return GetExitNode();
        }
    }
}
