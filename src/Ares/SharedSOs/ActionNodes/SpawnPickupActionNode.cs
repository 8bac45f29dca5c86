/*
 * Spawns a pickup near a target position, inside the owner unit's combat zone, when an action
 * graph reaches this node. Resolve reads the owner handle, the target position, the minimum and
 * maximum search range and the pickup data from its input ports. It leaves early, with nothing
 * spawned, in preview mode, without a world state, when the tutorial blocks pickups, on an invalid
 * range or when no pickup data is found. Otherwise it looks for a spawn point twice and then
 * spawns the pickup through PickupHelper.
 */
using FixedPointy;
using LansaLix.SharedDataLoader;
using FixedPointy;
using XNode;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using TrapHandle = LansaLix.Ares.EntityHandle;
using UnitHandle = LansaLix.Ares.EntityHandle;

namespace LansaLix.Ares.SharedSOs.ActionNodes {
[Node.NodeTint("#00A0A0")]
public sealed class SpawnPickupActionNode : ActionNodeBase {
    /// <summary>
    /// Every return in Resolve is GetExitNode(), so control leaves through the exit path whether or
    /// not a pickup was spawned.
    /// </summary>
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortControl enter = new PortControl();
    [Node.Output(Node.ShowBackingValue.Never,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortControl exit = new PortControl();
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortEntityHandle ownerUnitHandle = new PortEntityHandle();
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortFixVec2 targetPosition = new PortFixVec2();
    /// <summary>
    /// The two range inputs must satisfy 0 &lt;= min &lt;= max. For example, min 2 and max 1 is
    /// rejected and logged as an error, and nothing spawns.
    /// </summary>
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortFloat minSearchRange = new PortFloat();
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortFloat maxSearchRange = new PortFloat();
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortPickupData pickupData = new PortPickupData();

    public override string GetDescription() {
        return "Spawns the PickupData within a range from the owner";
    }

    public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges) {
        // Preview returns before any world read, so a preview never spawns a pickup or advances
        // the owner's RNG seed.
        if (methodParams.isPreview) {
            return GetExitNode();
        }

        if(methodParams.worldState == null) {
            Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
            return GetExitNode();
        }
        EntityHandle ownerUnitHandle = GetPortEntityHandle("ownerUnitHandle", methodParams);
        FixVec2 targetPosition = GetPortFixVec2("targetPosition", methodParams);
        Fix minSearchRange = GetPortFloat("minSearchRange", methodParams);
        Fix maxSearchRange = GetPortFloat("maxSearchRange", methodParams);
        bool foundPickup = TryGetPortPickupData("pickupData", methodParams, out PickupData pickupData);

        // The combat zone entity's own position is the default spawn point. It is kept only if
        // both searches below fail.
        EntityHandle targetCombatZoneHandle = methodParams.worldStateRo.GetUnitCombatDBRo().GetCombatZoneEntityHandle(ownerUnitHandle);
        FixVec2 chosenSpawnPosition = methodParams.worldStateRo.GetWorldBoardDBRo().GetEntityPosition(targetCombatZoneHandle);

        // This check comes before the seed increment, so a spawn blocked by the tutorial does not
        // use up the owner's personal RNG seed.
        if (TutorialHelper.IsPickupSpawningBlockedForTutorial(methodParams.worldStateRo.GetWorldGenerationDBRo(), methodParams.worldStateRo.GetCombatZoneDBRo(), methodParams.assetLibrary))
        {
            return GetExitNode();
        }

        if(maxSearchRange < minSearchRange || minSearchRange < Fix.Zero || maxSearchRange < Fix.Zero){
            Log.Error(LogGroups.Gameplay, "Invalid range defined in action " + methodParams.actionData.DebugName);
            return GetExitNode();
        }

        if (!foundPickup)
        {
            Log.Error(LogGroups.Gameplay, "Invalid PickupData while resolving action " + methodParams.actionData.DebugName);
            return GetExitNode();
        }

        // The RNG is seeded from the owner's personal seed, and the call also increments that seed
        // in the mutable world state. Each spawn that gets this far therefore draws from a fresh
        // seed.
        RNG pickupSpawnRNG = new RNG(methodParams.worldState.GetUnitCombatDB().IncrementPersonalRngSeed(ownerUnitHandle));
        // The first search passes false for the boolean argument and the second passes true. The
        // same RNG value and range go to both searches.
        if (PickupHelper.TryFindPickupSpawnPoint(minSearchRange, maxSearchRange, targetPosition, Fix.Zero, targetCombatZoneHandle, pickupSpawnRNG, false, methodParams.worldEngine, methodParams.worldState, out FixVec2 validPosition))
        {
            chosenSpawnPosition = validPosition;
        }
        else if (PickupHelper.TryFindPickupSpawnPoint(minSearchRange, maxSearchRange, targetPosition, Fix.Zero, targetCombatZoneHandle, pickupSpawnRNG, true, methodParams.worldEngine, methodParams.worldState, out FixVec2 fallbackPosition))
        {
            chosenSpawnPosition = fallbackPosition;
        }
        // The chosen position is passed as both position arguments. The spawn is recorded into
        // worldStateChanges under the owner's handle.
        PickupHelper.SpawnPickup(ownerUnitHandle, chosenSpawnPosition, chosenSpawnPosition, Fix.Zero, pickupData.Guid, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);

        return GetExitNode();
    }
}

}
