/*
 * Spawns the pickup named by a port near a target position inside the owner's combat zone. Resolve
 * first exits in preview mode or with a null world state. It then reads its ports and exits again
 * if tutorial rules block pickup spawning, if the range is invalid, or if the pickupData port
 * yields nothing. Past those checks, it seeds an RNG from the owner's personal seed and runs
 * PickupHelper.TryFindPickupSpawnPoint once with its flag false and once with it true. If both
 * fail, it falls back to the combat zone entity's position. PickupHelper.SpawnPickup then places
 * the pickup and records the change.
 */
using System;
using System.Linq;
using FixedPointy;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTintAttribute("#00A0A0")]
    public sealed class SpawnPickupActionNode : ActionNodeBase
    {
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortControl enter = new PortControl();

        [XNode.Node.Output(backingValue: XNode.Node.ShowBackingValue.Never, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortControl exit = new PortControl();

        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortEntityHandle ownerUnitHandle = new PortEntityHandle();
        
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortFixVec2 targetPosition = new PortFixVec2();
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortFloat minSearchRange = new PortFloat();
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortFloat maxSearchRange = new PortFloat();
        
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortPickupData pickupData = new PortPickupData();
        
        public override string GetDescription()
        {
            return "Spawns the PickupData within a range from the owner";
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
            
            var ownerHandle = GetPortEntityHandle("ownerUnitHandle", methodParams);
            var targetPos = GetPortFixVec2("targetPosition", methodParams);
            var minSearchRange = GetPortFloat("minSearchRange", methodParams);
            var maxSearchRange = GetPortFloat("maxSearchRange", methodParams);

            // The pickup data is fetched here but checked only after the tutorial and range
            // checks, so a tutorial block exits silently even when the port is empty.
            var isPickupPortValid = TryGetPortPickupData("pickupData", methodParams, out PickupData pickup);
            
            var combatZoneEntityHandle = methodParams.worldStateRo.GetUnitCombatDBRo().GetCombatZoneEntityHandle(ownerHandle);
            // This is the fallback spawn point: the combat zone entity's position, kept unless a
            // search below succeeds.
            var ownerPos = methodParams.worldStateRo.GetWorldBoardDBRo().GetEntityPosition(combatZoneEntityHandle);
            
            // This exit logs nothing, and it comes before the range and pickup checks.
            if (TutorialHelper.IsPickupSpawningBlockedForTutorial(methodParams.worldStateRo.GetWorldGenerationDBRo(), methodParams.worldStateRo.GetCombatZoneDBRo(), methodParams.assetLibrary)) {
                return GetExitNode();
            }

            // The range requires 0 <= min <= max. For example, min 1 and max 4 passes, while min 4
            // with max 1 fails.
            if (maxSearchRange < minSearchRange || minSearchRange < Fix.Zero || maxSearchRange < Fix.Zero)
            {
                Log.Error(LogGroups.Gameplay, "Invalid range defined in action " + methodParams.actionData.DebugName);
                return GetExitNode();
            }

            if (!isPickupPortValid)
            {
                Log.Error(LogGroups.Gameplay, "Invalid PickupData while resolving action " + methodParams.actionData.DebugName);
                return GetExitNode();
            }
            // The personal seed is advanced only after every check has passed, so early exits
            // leave it unchanged.
            var rng = new RNG(methodParams.worldState.GetUnitCombatDB().IncrementPersonalRngSeed(ownerHandle, true));
            
            // The two passes differ only in the flag before worldEngine. If both fail, ownerPos
            // keeps the combat zone position.
            if (PickupHelper.TryFindPickupSpawnPoint(minSearchRange, maxSearchRange, targetPos, Fix.Zero, combatZoneEntityHandle, rng,
                false, methodParams.worldEngine, methodParams.worldState, out FixVec2 foundPoint)) {
                ownerPos = foundPoint;
            }
            else if (PickupHelper.TryFindPickupSpawnPoint(minSearchRange, maxSearchRange, targetPos, Fix.Zero, combatZoneEntityHandle, rng,
                true, methodParams.worldEngine, methodParams.worldState, out FixVec2 foundPointUnsafe)) {
                ownerPos = foundPointUnsafe;
            }
            
            // The same point is used for both position arguments. The guid comes from the
            // validated pickup port data.
            PickupHelper.SpawnPickup(ownerHandle, ownerPos, ownerPos, Fix.Zero, pickup.Guid, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            
            return GetExitNode();
        }

    }
}
