/*
 * Sends the text port to chat by adding a world-state change. Normally this is a chat entry aimed
 * at an optional target entity. When debugOnly is set, it is instead a debug chat entry that is
 * emitted only in the editor.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class ChatActionNode : ActionNodeBase
    {
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortControl enter = new PortControl();
        [Output(connectionType = ConnectionType.Override)] [SerializeField] private PortControl exit = new PortControl();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortString text = new PortString();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortBool debugOnly = new PortBool();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] [ActionNodePortCanBeNull] [Tooltip("If set will echo the text to the linked entity only.")] private PortEntityHandle targetEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Outputs the input text to the chat window. If debugOnly is flagged, will not localize the text.";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // There is no preview or null-world guard here, so every resolve appends to
            // worldStateChanges.
            string text = GetPortString(nameof(this.text), methodParams);
            EntityHandle textTarget = GetPortEntityHandle(nameof(targetEntityHandle), methodParams);

            bool debugText = GetPortBool(nameof(debugOnly), methodParams);
            if (debugText)
            {
                // Outside the editor, debug text is dropped and the node just continues. The
                // target port is ignored on this path.
                if (CoreUtilShared.IsEditor())
                {
                    worldStateChanges.Add(new WorldStateChangeDebugChat(text, EntityHandle.InvalidEntity), false);
                }
            }
            else
            {
                // The same call is made whether or not a target is linked, because the port may be
                // left empty.
                worldStateChanges.Add(new WorldStateChangeChat(text, textTarget), false);
            }

            return GetExitNode();
        }
    }
}
