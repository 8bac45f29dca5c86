/*
 * Spawns one interactable at a random navigable point in a ring around an owner entity. Resolve
 * does nothing in preview, and warns and stops when there is no world state. It then reads the
 * owner, range and interactable ports, and a missing interactable, an invalid range or an invalid
 * owner each log an error and end the run. The spawn point comes from RandomPositionHelper, using
 * the world-state RNG, physics, navigation and the interactable's collision size.
 * InteractableHelper.SpawnInteractable then records the new entity in WorldStateChanges.
 */
using System;
using FixedPointy;
using LansaLix;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class SpawnInteractableActionNode : ActionNodeBase
    {
        
        public override string GetDescription()
        {
            return "Spawns the InteractableData within a range from the owner" ;
        }

        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortControl enter = new();
        [SerializeField, Output(backingValue: ShowBackingValue.Never, connectionType: ConnectionType.Override)]
        PortControl exit = new();
        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortEntityHandle ownerEntityHandle = new();
        /// <summary>
        /// Inner radius of the ring; it must be zero or more and no larger than maxSearchRange.
        /// </summary>
        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortFloat minSearchRange = new();
        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortFloat maxSearchRange = new();

        [SerializeField] 
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortInteractableData interactableData = new();
        
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview runs return before the RNG or any state is read, so a preview spawns
            // nothing.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }
            
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var ownerEntity = GetPortEntityHandle("ownerEntityHandle", methodParams);
            var minRange = GetPortFloat("minSearchRange", methodParams);
            var maxRange = GetPortFloat("maxSearchRange", methodParams);
            // Taken from the mutable world state; the position search below draws from it.
            var rng = methodParams.worldState.GetRNG();
            var physics = methodParams.worldStateRo.GetPhysicsRo();
            var navigation = methodParams.worldEngine.GetNavigationRo();

            if (!TryGetPortInteractableData("interactableData", methodParams, out var interactableData))
            {
                Log.Error(LogGroups.Gameplay, "No InteractableData provided in action " +  methodParams.actionData.DebugName);
                return GetExitNode();
            }

            // Only 0 <= min <= max passes. Min 2 with max 5 is accepted, and so is min equal to
            // max, while min 5 with max 2, or any negative bound, is rejected.
            if (maxRange < minRange || minRange < Fix.Zero || maxRange < Fix.Zero)
            {
                Log.Error(LogGroups.Gameplay, "Invalid range defined in action " +  methodParams.actionData.DebugName);
                return GetExitNode();
            }

            if (ownerEntity.IsInvalid)
            {
                Log.Error(LogGroups.Gameplay, "Invalid owner for " + methodParams.actionData.DebugName);
                return GetExitNode();
            }

            // The ring is centred on the owner's board position.
            var summonPosition = methodParams.worldStateRo.GetWorldBoardDBRo().GetEntityPosition(ownerEntity);
            // Length of the collision extents vector, handed to the point search along with the
            // ring. For example, extents (1, 2, 2) give 3.
            var collisionExtentsMag = interactableData.GetCollisionData().Extents.ToFixVec3().GetMagnitude();
            var position = RandomPositionHelper.RandomNavigablePointInCircle(
                "SpawnInteractableActionNode",
                summonPosition,
                minRange,
                maxRange,
                collisionExtentsMag,
                rng,
                physics,
                navigation);
           
            // Rotation is zero, both strings are empty, currency is NONE and no entity is linked,
            // so only the position and the interactable guid vary between spawns.
            InteractableHelper.SpawnInteractable(position, Fix.Zero, interactableData.Guid, string.Empty, string.Empty, CurrencyType.NONE, 
                EntityHandle.InvalidEntity, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            
            return GetExitNode();
        }
    }
}
