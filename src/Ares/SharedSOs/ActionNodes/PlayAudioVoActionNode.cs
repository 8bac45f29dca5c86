/*
 * Queues a voice-over dialogue event as a world state change rather than playing any sound here.
 * Resolve reads an FMOD event reference from the audio port and, when one is present, splits its
 * GUID into four integers stored in the change record.
 */
using FMODUnity;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class PlayAudioVoActionNode : ActionNodeBase
    {
        [Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)]
        [SerializeField] private PortControl enter = new PortControl();
        [Node.Output(backingValue: Node.ShowBackingValue.Never, connectionType: Node.ConnectionType.Override)]
        [SerializeField] private PortControl exit = new PortControl();
        [Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)]
        [SerializeField] private PortAudioEvent audioEvent = new PortAudioEvent();

        public override string GetDescription()
        {
            return "Plays an audio voiceover event";
        }

        /// <summary>
        /// Returns the exit node on every path; preview mode and a missing world state queue
        /// nothing.
        /// </summary>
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

            // A null result means no event was supplied; nothing is queued, but control still
            // continues.
            EventReference? audioEventReference = GetPortAudioEvent(nameof(audioEvent), methodParams);

            if (audioEventReference != null)
            {
                // Data1 through Data4 are copied in that order, so the GUID can be rebuilt from
                // the array in the same order.
                int[] eventGuid = new int[] { ((EventReference)audioEventReference).Guid.Data1, ((EventReference)audioEventReference).Guid.Data2, ((EventReference)audioEventReference).Guid.Data3, ((EventReference)audioEventReference).Guid.Data4 };
                worldStateChanges.Add(new WorldStateChangePlayAudioVoDialogueEvent(eventGuid));
            }

            return GetExitNode();
        }
    }
}
