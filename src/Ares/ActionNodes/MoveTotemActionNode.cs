/*
 * Moves an existing totem to a target position when its owner is allowed to use it. Resolve reads
 * the owner, the totem and the position from its ports. It rejects invalid handles and any case
 * TotemHelper.CanUseTotem refuses, logging an error each time. Otherwise it hands the move to
 * TotemHelper.MoveTotem, recording changes in worldStateChanges. Every path returns the exit node,
 * so the graph keeps running after a failed move.
 */
using FixedPointy;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class MoveTotemActionNode : ActionNodeBase
    {
        public override string GetDescription()
        {
            return "Moves the totem to the target position";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode(); //Preview doesn't support games state changes
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // All three inputs are read before any validation takes place.
            EntityHandle ownerUnitHandle = GetPortEntityHandle(nameof(ownerUnitHandle), methodParams);
            EntityHandle totemHandle = GetPortEntityHandle(nameof(totemHandle), methodParams);
            FixVec2 targetPosition = GetPortFixVec2(nameof(targetPosition), methodParams);

            // Handle checks come before any database view is fetched. An invalid owner or totem is
            // logged as an error and the move is skipped.
            if (ownerUnitHandle.IsInvalid)
            {
                Log.Error(LogGroups.Gameplay, $"Invalid {nameof(ownerUnitHandle)}");
                return GetExitNode();
            }


            if (totemHandle.IsInvalid)
            {
                Log.Error(LogGroups.Gameplay, $"Invalid {nameof(totemHandle)}");
                return GetExitNode();
            }

            WorldEngine worldEngine = methodParams.worldEngine;
            AssetLibrary assetLibrary = methodParams.assetLibrary;

            // The checks use only read-only views. Only MoveTotem below receives the writable
            // world state.
            var worldStateRo = methodParams.worldStateRo;
            TotemDB.IReadonly totemDBRo = worldStateRo.GetTotemDBRo();
            UnitCombatDB.IReadonly unitCombatDBRo = worldStateRo.GetUnitCombatDBRo();
            CombatZoneDB.IReadonly combatZoneDBRo = worldStateRo.GetCombatZoneDBRo();

            // CanUseTotem checks the owner and totem pair against the totem, unit combat and
            // combat zone databases. A refusal is logged with the action's debug name and both
            // handles so the failing action can be traced.
            if (!TotemHelper.CanUseTotem(ownerUnitHandle, totemHandle, totemDBRo, unitCombatDBRo, combatZoneDBRo))
            {
                Log.Error(LogGroups.Gameplay,
                    $"Invalid owner unit or totem, invalid combat turn state, or totem was removed while resolving action {methodParams.actionData.DebugName} ownerUnitHandle:{ownerUnitHandle} totemHandle:{totemHandle}");
                return GetExitNode();
            }

            // The target position is passed on unchanged. This node does no range or navigation
            // check of its own before moving.
            TotemHelper.MoveTotem(totemHandle, targetPosition, worldEngine, methodParams.worldState, assetLibrary, worldStateChanges);
            return GetExitNode();
        }

        [SerializeField] [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)]
        private PortControl enter = new PortControl();

        [Node.Output(backingValue = Node.ShowBackingValue.Never, connectionType = Node.ConnectionType.Override)] [SerializeField]
        private PortControl exit = new PortControl();

        [SerializeField] [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)]
        private PortEntityHandle ownerUnitHandle = new PortEntityHandle();

        [SerializeField] [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)]
        private PortEntityHandle totemHandle = new PortEntityHandle();

        [SerializeField] [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)]
        private PortFixVec2 targetPosition = new PortFixVec2();
    }
}
