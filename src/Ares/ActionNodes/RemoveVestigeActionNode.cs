/*
 * Graph node that removes an inventory item, named by a GUID string, from a target entity by
 * delegating to InventoryDBHelper.RemoveInventoryItemByGuid. Preview runs and a missing world
 * state both skip the removal, and all paths return the exit node so the graph carries on.
 */
using LansaLix.Ares.WorldState;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes {
	[NodeTint("#00A0A0")]
	public sealed class RemoveVestigeActionNode : ActionNodeBase {
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] private PortControl enter = new PortControl();
		[SerializeField, Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] private PortControl exit = new PortControl();
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] private PortEntityHandle targetEntityHandle = new PortEntityHandle();
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] private PortString equipmentGuid = new PortString();

		public override string GetDescription() {
			return "If the player has equipment with the GUID input, remove it";
		}

		public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges) {
			// Returning before the ports are read keeps preview runs free of inventory changes.
			if (methodParams.isPreview) {
				return GetExitNode();
			}

			if (methodParams.worldState == null) {
				Log.Warning(LogGroups.ActionStack,
				            "Resolve called with a null world state, in non-preview mode");
				return GetExitNode();
			}
			// Neither the entity handle nor the GUID string is checked here; an invalid handle or
			// an empty GUID goes to the helper as is.
			var entityHandlePort = GetPortEntityHandle("targetEntityHandle", methodParams);
			var guid = GetPortString("equipmentGuid",  methodParams);
			// The world engine, world state, asset library and change set are all passed through,
			// so whatever the helper changes is recorded against this resolve call.
			InventoryDBHelper.RemoveInventoryItemByGuid(entityHandlePort, guid, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);

			return GetExitNode();
		}
	}
}
