/*
 * Places one interactable at a random navigable point around an owner entity. Resolve does nothing
 * in preview mode. Otherwise it reads the owner, the minimum and maximum search distances and the
 * InteractableData from its ports, then validates them. It asks RandomPositionHelper for a point
 * near the owner's board position, padded by the interactable's collision size, and
 * InteractableHelper.SpawnInteractable creates the interactable there, recording the change in
 * WorldStateChanges. Each failure path logs and goes to the exit node without spawning.
 */
using System;
using System.Linq;
using FixedPointy;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTintAttribute("#00A0A0")]
    public sealed class SpawnInteractableActionNode : ActionNodeBase
    {
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortControl enter = new PortControl();

        [XNode.Node.Output(backingValue: XNode.Node.ShowBackingValue.Never, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortControl exit = new PortControl();

        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortEntityHandle ownerEntityHandle = new PortEntityHandle();
        
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortFloat minSearchRange = new PortFloat();
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortFloat maxSearchRange = new PortFloat();
        
        [XNode.Node.Input(backingValue: XNode.Node.ShowBackingValue.Unconnected, connectionType: XNode.Node.ConnectionType.Override, typeConstraint: XNode.Node.TypeConstraint.Strict)]
        [SerializeField] private PortInteractableData interactableData = new PortInteractableData();
        
        public override string GetDescription()
        {
            return "Spawns the InteractableData within a range from the owner";
        }
        
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview runs exit before any RNG or world state is touched.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            // Outside preview, the RNG and the spawn both need a writable world state, so a
            // missing one is logged as a warning and nothing spawns.
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }
            
            EntityHandle spawnerHandle = GetPortEntityHandle("ownerEntityHandle", methodParams);
            Fix minSearchRange = GetPortFloat("minSearchRange", methodParams);
            Fix maxSearchRange = GetPortFloat("maxSearchRange", methodParams);

            // This node uses the world state's shared RNG, not a per-unit seed.
            RNG rng = methodParams.worldState.GetRNG();
            
            WorldStatePhysics.IReadonly physicsRo = methodParams.worldStateRo.GetPhysicsRo();
            
            LansaLix.Ares.Navigation.WorldStateNavigation.IReadonly navRo = methodParams.worldEngine.GetNavigationRo();

            // This is checked before the range, so a node missing both logs only the
            // InteractableData error.
            if (!TryGetPortInteractableData("interactableData", methodParams, out InteractableData interactableData)) {
                Log.Error(LogGroups.Gameplay, "No InteractableData provided in action " + methodParams.actionData.DebugName);
                return GetExitNode();
            }

            // A valid range needs 0 <= min <= max. For example, min 2 and max 5 passes, while min
            // 5 with max 2, or min -1, is rejected.
            if (maxSearchRange < minSearchRange || minSearchRange < Fix.Zero || maxSearchRange < Fix.Zero)
            {
                Log.Error(LogGroups.Gameplay, "Invalid range defined in action " + methodParams.actionData.DebugName);
                return GetExitNode();
            }

            if (spawnerHandle.IsInvalid)
            {
                Log.Error(LogGroups.Gameplay, "Invalid owner for " + methodParams.actionData.DebugName);
                return GetExitNode();
            }

            FixedPointy.FixVec2 sourcePosition = methodParams.worldStateRo.GetWorldBoardDBRo().GetEntityPosition(spawnerHandle);
            
            // Gives a padding for the radius of the interactable.
            Fix radiusPadding = interactableData.GetCollisionData().Extents.ToFixVec3().GetMagnitude();

            // Searches around sourcePosition using the min and max distances, the padding, the
            // shared RNG and the physics and navigation read views. The node's name is passed as
            // the first argument.
            FixedPointy.FixVec2 spawnPosition = RandomPositionHelper.RandomNavigablePointInCircle(
                                                    nameof(SpawnInteractableActionNode),
                                                    sourcePosition, minSearchRange, maxSearchRange, 
                                                    radiusPadding,
                                                    rng, physicsRo, navRo, true, 0, 360);

            // Only the guid comes from the port data. The remaining arguments are fixed: zero, two
            // empty strings, no currency and an invalid entity handle.
            InteractableHelper.SpawnInteractable(spawnPosition, Fix.Zero, interactableData.Guid, string.Empty, string.Empty, CurrencyType.NONE, EntityHandle.InvalidEntity,
                methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);

            return GetExitNode();
        }
    }
}
