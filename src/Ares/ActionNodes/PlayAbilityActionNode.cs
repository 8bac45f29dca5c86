/*
 * Plays another ability from a source entity at a given location, without paying its cost, as a
 * node in an action graph. Resolve exits early in preview mode or without a writable world state.
 * It turns an invalid optional target into null, resolves the ability's SharedSOs copy through the
 * asset library and hands everything to AbilityDBHelper.PlayAbilityWithoutCost along with the
 * in-use handle it chooses. Each failure logs an error and still moves on to the exit node.
 */
using LansaLix.Ares.WorldHandle;
using LansaLix.Ares.SharedSOs;
using XNode;
using UnityEngine;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class PlayAbilityActionNode : ActionNodeBase
    {
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortControl enter = new PortControl();

        [SerializeField, Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortControl exit = new PortControl();

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortAbilityData abilityData = new PortAbilityData();

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortEntityHandle sourceEntityHandle = new PortEntityHandle();

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortFixVec2 location = new PortFixVec2();

        /// <summary>
        /// May be left empty; an invalid handle here means the ability is played with no target.
        /// </summary>
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict), ActionNodePortCanBeNull]
        PortEntityHandle optionalTargetHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Plays an AbilityData at the specified location";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle? targetHandle = GetPortEntityHandle("optionalTargetHandle", methodParams);
            // Both the InvalidEntity comparison and IsInvalid lead to null, so the helper receives
            // either a valid handle or none.
            if (targetHandle == EntityHandle.InvalidEntity || targetHandle.Value.IsInvalid)
            {
                targetHandle = null;
            }

            var abilityData = GetPortAbilityData("abilityData", methodParams);
            if (abilityData == null)
            {
                Log.Error(LogGroups.GameData, "Failed to find AbilityData in PlayAbilityActionNode");
                return GetExitNode();
            }

            // The port holds the editor data, but the helper needs the SharedSOs version, looked
            // up by the same Guid.
            if (!methodParams.assetLibrary.TryGetData(abilityData.Guid, out LansaLix.Ares.SharedSOs.AbilityData sharedAbility))
            {
                Log.Error(LogGroups.GameData, "Unable to retrieve SharedSOs version of AbilityData with guid: " + abilityData.Guid);
                return GetExitNode();
            }

            var sourceEntityHandle = GetPortEntityHandle("sourceEntityHandle", methodParams);
            var location = GetPortFixVec2("location", methodParams);

            // Uses the current ability's in-use handle and falls back to the parent's when it is
            // not valid, so the played ability is tied to the nearest valid one.
            var inUseHandle = methodParams.abilityInUseHandle.IsValid ? methodParams.abilityInUseHandle : methodParams.parentAbilityInUseHandle;

            AbilityDBHelper.PlayAbilityWithoutCost(
                sourceEntityHandle, sharedAbility, inUseHandle, methodParams.statusEffectData,
                methodParams.lootableData, location, targetHandle, true, true,
                methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);

            return GetExitNode();
        }
    }
}
