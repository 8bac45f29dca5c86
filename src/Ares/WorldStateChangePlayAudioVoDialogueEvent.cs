/*
 * Carries the int array that identifies a voice-over dialogue event, for playing that audio.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangePlayAudioVoDialogueEvent : WorldStateChange
    {
        /// <summary>
        /// Stores the array reference as passed, so later changes the caller makes to that array
        /// show through Guid.
        /// </summary>
        public WorldStateChangePlayAudioVoDialogueEvent(int[] guid)
        {
            Guid = guid;
        }

        public int[] Guid { get; }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangePlayAudioVoDialogueEvent)}-Guid:{Guid}";
        }
    }
}
