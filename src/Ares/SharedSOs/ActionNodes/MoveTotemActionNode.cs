/*
 * Moves an existing totem to a position taken from a port, but only during real resolution with a
 * world state present. Both the owner and totem handles must be valid. TotemHelper.CanUseTotem
 * must also accept the pair against the totem, unit-combat and combat-zone read-only views before
 * TotemHelper.MoveTotem writes the change. Every branch, success or failure, continues to the exit
 * control port, so the graph keeps running past this node.
 */
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using XNode;
using static XNode.Node;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class MoveTotemActionNode : ActionNodeBase
    {
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortControl enter = new PortControl();
        [SerializeField, Output(backingValue: ShowBackingValue.Never, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortControl exit = new PortControl();
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortEntityHandle ownerUnitHandle = new PortEntityHandle();
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortEntityHandle totemHandle = new PortEntityHandle();
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortFixVec2 targetPosition = new PortFixVec2();

        public override string GetDescription() => "Moves the totem to the target position";

        public sealed override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview passes return before any port is read, so this node changes nothing in a
            // preview.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // All three ports are read before any validation takes place.
            EntityHandle ownerUnitHandle = GetPortEntityHandle("ownerUnitHandle", methodParams);
            EntityHandle totemHandle = GetPortEntityHandle("totemHandle", methodParams);
            FixVec2 targetPosition = GetPortFixVec2("targetPosition", methodParams);
            // Handle checks log as errors, unlike the warning for a missing world state above.
            // targetPosition is not checked here and goes to MoveTotem exactly as read.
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
            WorldState.IReadonly worldState = methodParams.worldStateRo;
            TotemDB.IReadonly totemDB = worldState.GetTotemDBRo();
            UnitCombatDB.IReadonly unitCombatDB = worldState.GetUnitCombatDBRo();
            CombatZoneDB.IReadonly combatZoneDB = worldState.GetCombatZoneDBRo();
            // These checks run against the read-only views. The move below uses the mutable
            // methodParams.worldState and records into worldStateChanges.
            if (!TotemHelper.CanUseTotem(ownerUnitHandle, totemHandle, totemDB, unitCombatDB, combatZoneDB))
            {
                // The message lists all the possible causes together because CanUseTotem reports
                // only pass or fail.
                Log.Error(LogGroups.Gameplay, $"Invalid owner unit or totem, invalid combat turn state, or totem was removed while resolving action {methodParams.actionData.DebugName} {nameof(ownerUnitHandle)}:{ownerUnitHandle} {nameof(totemHandle)}:{totemHandle}");
                return GetExitNode();
            }

            // MoveTotem also receives worldEngine and assetLibrary. The node does not inspect any
            // outcome of the move.
            TotemHelper.MoveTotem(totemHandle, targetPosition, worldEngine, methodParams.worldState, assetLibrary, worldStateChanges);

            return GetExitNode();
        }
    }
}
