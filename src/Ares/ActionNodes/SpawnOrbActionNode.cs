/*
 * Drops a health orb pickup near a target position inside the owner's combat zone. Resolve skips
 * preview calls and calls with a null world state, then validates the search range. It takes the
 * pickup guid from the health orb entry in the global game data. It then searches for a spawn
 * point with PickupHelper.TryFindPickupSpawnPoint, first with its flag false and then with it
 * true. If neither search finds a point, the orb spawns at the combat zone entity's position. The
 * RNG is seeded from the owner's personal seed once the range check has passed.
 */
using System;
using System.Linq;
using FixedPointy;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTintAttribute("#00A0A0")]
    public sealed class SpawnOrbActionNode : ActionNodeBase
    {
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortControl enter = new PortControl();

        [XNode.Node.Output(backingValue: XNode.Node.ShowBackingValue.Never, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortControl exit = new PortControl();

        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortEntityHandle ownerEntityHandle = new PortEntityHandle();
        
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortFixVec2 targetPosition = new PortFixVec2();
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortFloat minSearchRange = new PortFloat();
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortFloat maxSearchRange = new PortFloat();
        
        public override string GetDescription()
        {
            return "Spawns a resto orb within a range from the owner";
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
            
            var ownerHandle = GetPortEntityHandle("ownerEntityHandle", methodParams);
            var targetPos = GetPortFixVec2("targetPosition", methodParams);
            var minSearchRange = GetPortFloat("minSearchRange", methodParams);
            var maxSearchRange = GetPortFloat("maxSearchRange", methodParams);

            if (maxSearchRange < minSearchRange || minSearchRange < Fix.Zero || maxSearchRange < Fix.Zero)
            {
                Log.Error(LogGroups.Gameplay, "Invalid range defined in action " + methodParams.actionData.DebugName);
                return GetExitNode();
            }
            // The guid is fixed by the global game data instead of coming from a port.
            var pickupGuid = methodParams.assetLibrary.GetOrLoadGlobalGameData().GetHealthOrbData().GetPickupData().Guid;

            var combatZoneEntityHandle = methodParams.worldStateRo.GetUnitCombatDBRo().GetCombatZoneEntityHandle(ownerHandle);
            // This starts as the combat zone's position and is overwritten only by a successful
            // search, so it also serves as the fallback spawn point.
            var ownerPos = methodParams.worldStateRo.GetWorldBoardDBRo().GetEntityPosition(combatZoneEntityHandle);
            // IncrementPersonalRngSeed is called through the writable combat DB, so this step
            // relies on the non-null world state checked above.
            var rng = new RNG(methodParams.worldState.GetUnitCombatDB().IncrementPersonalRngSeed(ownerHandle, true));
            
            // Both search attempts use the same rng instance.
            if (PickupHelper.TryFindPickupSpawnPoint(minSearchRange, maxSearchRange, targetPos, Fix.Zero, combatZoneEntityHandle, rng,
                false, methodParams.worldEngine, methodParams.worldState, out FixVec2 foundPoint)) {
                ownerPos = foundPoint;
            }
            else if (PickupHelper.TryFindPickupSpawnPoint(minSearchRange, maxSearchRange, targetPos, Fix.Zero, combatZoneEntityHandle, rng,
                true, methodParams.worldEngine, methodParams.worldState, out FixVec2 foundPointUnsafe)) {
                ownerPos = foundPointUnsafe;
            }

            // The chosen point is passed as both position arguments.
            PickupHelper.SpawnPickup(ownerHandle, ownerPos, ownerPos, Fix.Zero, pickupGuid, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            
            return GetExitNode();
        }

    }
}
