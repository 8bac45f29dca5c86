/*
 * Graph node that removes status-effect stacks from a unit by reading six input ports and passing
 * them unchanged to StatusEffectHelper.RemoveStatusEffect. The removal runs only outside preview
 * mode and only when a world state is present. Every path, including both early returns, yields
 * the exit node, so graph flow continues whether or not anything was removed. The node keeps no
 * state between calls; its port fields hold only the serialized editor defaults and connections.
 */
using LansaLix.Ares.WorldHandle;
using LansaLix.Ares.WorldState;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes {
	[NodeTint("#00A0A0")]
	public sealed class RemoveStatusActionNode : ActionNodeBase {
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] private PortControl enter = new PortControl();
		[SerializeField, Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] private PortControl exit = new PortControl();
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] private PortInteger amount = new PortInteger();
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] private PortStatusEffectId statusId = new PortStatusEffectId();
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override), ActionNodePortCanBeNull, Tooltip("The status effect instance to remove from. If nothing is passed in, ALL instances will be removed.")]
		private PortStatusEffectHandle statusInstanceEntityHandle = new PortStatusEffectHandle();
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] private PortEntityHandle unitEntityHandle = new PortEntityHandle();
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override), ActionNodePortCanBeNull] private PortEntityHandle sourceFilterHandle = new PortEntityHandle();
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override), ActionNodePortCanBeNull, Tooltip("If true, will remove the amount specified for all instances, regardless if a handle is passed in or not")]
		private PortBool applyToAllInstances = new PortBool();

		public override string GetDescription() {
			return "Removes stacks of status to a target unitId";
		}

		public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges) {
			// Preview resolution returns before any port is read, so previewing the graph never
			// changes world state.
			if (methodParams.isPreview) {
				return GetExitNode();
			}

			// A missing world state outside preview is only logged as a warning, and control still
			// passes to the exit node rather than stopping the graph.
			if (methodParams.worldState == null) {
				Log.Warning(LogGroups.ActionStack,
				            "Resolve called with a null world state, in non-preview mode");
				return GetExitNode();
			}

			// The string keys are the names of the port fields declared above, so renaming a port
			// field means changing its key here too.
			var amountPort = GetPortInteger("amount", methodParams);
			var entityHandlePort = GetPortEntityHandle("unitEntityHandle", methodParams);
			var sourceEntityHandle = GetPortEntityHandle("sourceFilterHandle", methodParams);
			var entityInstanceHandlePort = GetPortHandle<StatusEffect>("statusInstanceEntityHandle", methodParams);
			var applyToAllInstances = GetPortBool("applyToAllInstances", methodParams);
			var statusId = GetPortStatusEffectId("statusId", methodParams);

			// This node does no checks of its own on the unit handle, amount or status id. The
			// optional source filter, instance handle and applyToAllInstances flag are passed
			// straight to the helper even when they are empty.
			StatusEffectHelper.RemoveStatusEffect(entityHandlePort, amountPort, statusId, entityInstanceHandlePort,
				methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges,
				sourceEntityHandle, applyToAllInstances);

			return GetExitNode();
		}
	}
}
