/*
 * Plays an ability from a source entity at a location by calling PlayAbilityWithoutCost as one
 * step of an action graph. Resolve turns the optional target into null when it is unset or
 * invalid, and resolves the ability port to its shared asset-library copy. It picks this node's
 * ability-in-use handle or falls back to the parent one, then passes everything to the ability
 * helper. Preview mode, a missing world state, a null ability or a failed lookup all skip the play
 * and go straight to the exit node.
 */
using FixedPointy;
using LansaLix.Ares.WorldHandle;
using System;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class PlayAbilityActionNode : ActionNodeBase
    {
        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)] private PortControl enter = new PortControl();
        [SerializeField, Node.Output(backingValue: Node.ShowBackingValue.Never, connectionType: Node.ConnectionType.Override)] private PortControl exit = new PortControl();

        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)] private PortAbilityData abilityData = new PortAbilityData();
        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)] private PortEntityHandle sourceEntityHandle = new PortEntityHandle();
        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)] private PortFixVec2 location = new PortFixVec2();
        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override), ActionNodePortCanBeNull]
        private PortEntityHandle optionalTargetHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Plays an AbilityData at the specified location";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview == true)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // The plain handle is wrapped in a nullable so an absent target can be passed as null.
            // Both the InvalidEntity value and any handle reporting IsInvalid collapse to null, so
            // the helper sees a single "no target" case.
            Nullable<EntityHandle> optionalTargetHandle = GetPortEntityHandle(nameof(this.optionalTargetHandle), methodParams);
            if (optionalTargetHandle.GetValueOrDefault() == EntityHandle.InvalidEntity || optionalTargetHandle.GetValueOrDefault().IsInvalid)
            {
                optionalTargetHandle = null;
            }

            // A null port value and a failed shared lookup are logged separately, so the log shows
            // which step failed.
            AbilityData abilityData = GetPortAbilityData(nameof(this.abilityData), methodParams);
            if (abilityData == null)
            {
                Log.Error(LogGroups.GameData, $"Failed to find AbilityData in {nameof(PlayAbilityActionNode)}");
                return GetExitNode();
            }
            if (!methodParams.assetLibrary.TryGetData(abilityData.Guid, out AbilityData sharedAbilityData))
            {
                Log.Error(LogGroups.GameData, "Unable to retrieve SharedSOs version of AbilityData with guid: " + abilityData.Guid);
                return GetExitNode();
            }

            EntityHandle sourceEntityHandle = GetPortEntityHandle(nameof(this.sourceEntityHandle), methodParams);
            FixVec2 location = GetPortFixVec2(nameof(this.location), methodParams);

            // Uses this node's own ability-in-use handle when valid; otherwise the parent handle
            // is passed as is, even if it is also invalid.
            Handle<AbilityInUse> abilityInUseHandle = methodParams.abilityInUseHandle.IsValid ? methodParams.abilityInUseHandle : methodParams.parentAbilityInUseHandle;

            // Control continues to exit whether or not the ability played.
            AbilityDBHelper.PlayAbilityWithoutCost(sourceEntityHandle, sharedAbilityData, abilityInUseHandle, methodParams.statusEffectData, methodParams.lootableData, location, optionalTargetHandle, true, true, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);

            return GetExitNode();
        }
    }
}
