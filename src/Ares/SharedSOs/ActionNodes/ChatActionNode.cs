/*
 * Posts text to the chat as a world state change. Debug text is posted only in the editor and is
 * never tied to an entity, while normal chat is tied to the target entity. There is no preview or
 * world-state check, so the chat change is added during preview as well.
 */
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
[Node.NodeTint("#00A0A0")]
public sealed class ChatActionNode : ActionNodeBase
{
	[Node.Input(connectionType = Node.ConnectionType.Override), SerializeField]
	PortControl enter = new();

	[Node.Output(Node.ShowBackingValue.Never, connectionType = Node.ConnectionType.Override), SerializeField]
	PortControl exit = new();

	[Node.Input(connectionType = Node.ConnectionType.Override), SerializeField]
	PortString text = new();

	[Node.Input(connectionType = Node.ConnectionType.Override), SerializeField]
	PortBool debugOnly = new();

	[Node.Input(connectionType = Node.ConnectionType.Override), SerializeField, ActionNodePortCanBeNull, Tooltip("If set will echo the text to the linked entity only.")]
	PortEntityHandle targetEntityHandle = new();

	public override string GetDescription()
	{
		return "Outputs the input text to the chat window. If debugOnly is flagged, will not localize the text.";
	}

	public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
	{
		string text = GetPortString(nameof(this.text), methodParams);
		EntityHandle targetEnt = GetPortEntityHandle(nameof(this.targetEntityHandle), methodParams);
		bool debugOnly = GetPortBool(nameof(this.debugOnly), methodParams);
		
		// Echo as debug text, ignoring any localization.
		if (debugOnly)
		{
			// Outside the editor, debug text is dropped entirely and no change is added.
			if (CoreUtilShared.IsEditor())
			{
				// The debug path always passes an invalid entity, so targetEntityHandle has no
				// effect when debugOnly is set.
				worldStateChanges.Add(new WorldStateChangeDebugChat(text, EntityHandle.InvalidEntity), false);
			}
		}
		// Echo from the unit.
		else
		{
			// targetEnt is passed as read; because the port may be left unconnected, it can be an
			// invalid handle here.
			worldStateChanges.Add(new WorldStateChangeChat(text, targetEnt), false);
		}

		return GetExitNode();
	}
}
}
