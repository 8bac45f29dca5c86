/*
 * When control enters, this node raises one resource on a target unit. It only acts when the
 * resource is mana and the target has an entry in the character class DB. Any other combination,
 * and any amount that would not increase the count, leaves state untouched. When it acts, it
 * writes the new count directly to the unit resource DB and appends a
 * WorldStateChangeModifyResource recording the old and new values. Preview runs and a null world
 * state exit first.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class AddResourceActionNode : ActionNodeBase
    {
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] private PortControl enter = new();
        [SerializeField, Output(ShowBackingValue.Never, ConnectionType.Override, TypeConstraint.Strict)] private PortControl exit = new(); 
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] private PortInteger amount = new(); 
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] private PortResourceType resourceType = new(); 
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] private PortEntityHandle targetEntityHandle = new();
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] private PortEntityHandle ownerEntityHandle = new();

        public override string GetDescription()
        {
            return "Applies amount resource to a target unitId";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            var isPreview = methodParams.isPreview;
            var worldState = methodParams.worldState;

            if (isPreview)
            {
                return GetExitNode();
            }

            if (worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var amount = GetPortInteger(nameof(this.amount), methodParams);
            var resource = GetPortResourceType(nameof(this.resourceType), methodParams);
            var unitEntityHandle = GetPortEntityHandle(nameof(targetEntityHandle), methodParams);

            var characterClassDB = methodParams.worldStateRo.GetCharacterClassDBRo();
            var unitResourceDB = methodParams.worldState.GetUnitResourceDB();

            // isPlayer becomes true only when the resource is mana and the target has a character
            // class entry. Everything else falls through to the exit with no change.
            var isPlayer = false;
            var resourceCap = 0;
            if (resource == ResourceType.ManaPoints && characterClassDB.GetHasEntity(unitEntityHandle))
            {
                isPlayer = true;
                resourceCap = int.MaxValue; // Cap is managed by character class modifiers, at this time.
            }

            if (isPlayer)
            {
                var currentResourceCount = unitResourceDB.GetResourceCount(unitEntityHandle, resource);
                // For example, current 3 and amount 2 give Min(5, int.MaxValue) = 5, which is
                // stored.
                var newResourceCount = System.Math.Min(currentResourceCount + amount, resourceCap);

                // Only increases are written. For example, current 5 and amount -2 give 3, which
                // is not above 5, so nothing is stored and no change is recorded. A zero amount is
                // skipped the same way.
                if (newResourceCount > currentResourceCount)
                {
                    unitResourceDB.SetResourceCount(unitEntityHandle, resource, newResourceCount);
                    // The change record carries the old and new counts, so consumers see the exact
                    // delta that was applied.
                    worldStateChanges.Add(
                        new WorldStateChangeModifyResource(unitEntityHandle, resource, currentResourceCount, newResourceCount, GameplayChangeContext.ActionNode)
                    );
                }
            }

            return GetExitNode();
        }
    }
}
