/*
 * Queues a voiceover dialogue audio event as a world state change instead of playing it directly,
 * as a node in an action graph. Resolve does nothing in preview mode or without a writable world
 * state. It adds no change when the audio event port holds no value.
 */
using FMODUnity;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class PlayAudioVoActionNode : ActionNodeBase
    {
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortControl enter = new PortControl();

        [SerializeField, Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortControl exit = new PortControl();

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortAudioEvent audioEvent = new PortAudioEvent();

        public override string GetDescription()
        {
            return "Plays an audio voiceover event";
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

            var audioEvent = GetPortAudioEvent("audioEvent", methodParams);

            // An empty port is not an error; the node simply moves on with nothing queued.
            if (audioEvent.HasValue)
            {
                // The event's GUID is split into its four integer fields, Data1 through Data4 in
                // that order, so the queued change carries plain ints.
                int[] arr = new int[] { audioEvent.Value.Guid.Data1, audioEvent.Value.Guid.Data2, audioEvent.Value.Guid.Data3, audioEvent.Value.Guid.Data4 };
                worldStateChanges.Add(new WorldStateChangePlayAudioVoDialogueEvent(arr));
            }

            return GetExitNode();
        }
    }
}
