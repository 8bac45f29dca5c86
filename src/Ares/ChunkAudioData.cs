/*
 * Holds per-chunk audio settings as an inspector-created asset: two flags for stopping the current
 * ambience or music when the player enters, and FMOD event references for ambience, music,
 * NPC-interaction music and combat music overrides. The read-only properties return the serialized
 * fields unchanged, so the asset does no playback itself and other systems only read these values.
 */
using FMODUnity;
using UnityEngine;

namespace LansaLix.Ares
{
    [CreateAssetMenu(menuName = "Artemis/WorldEd/ChunkAudioData")]
    public class ChunkAudioData : BaseData
    {
        public bool SilenceAmbienceOnEnter => silenceAmbienceOnEnter;
        public bool SilenceMusicOnEnter => silenceMusicOnEnter;
        public EventReference AmbienceOverride => ambienceOverride;
        public EventReference MusicOverride => musicOverride;
        public EventReference CombatMusic => combatMusic;
        public EventReference NpcInteractMusic => npcInteractMusic;
        

        /// <summary>
        /// The silence flags and the override references are separate fields with no link between
        /// them in this class, so a chunk can set a flag, an override, both or neither.
        /// </summary>
        [Header("Audio Customization Options")]
        [SerializeField, Tooltip("Current Ambience stopped when player enters tagged chunk. Ambience may restart later")]
        private bool silenceAmbienceOnEnter = false;
        [SerializeField, Tooltip("Current Music stopped when player enters tagged chunk. Music may restart later")] 
        bool silenceMusicOnEnter = false;

        [SerializeField, Space, Tooltip("Current Ambience will be overridden with this Event while the player is on the tagged Chunk")]
        EventReference ambienceOverride = new EventReference();
        [SerializeField, Space, Tooltip("Current music will be overridden with this Event while the player is on the tagged Chunk")] 
        EventReference musicOverride = new EventReference();
        [Tooltip("Current Music will be overridden with this Event while the player interacts with NPCs")]
        [SerializeField, Space]
        EventReference npcInteractMusic = new EventReference();
        [SerializeField, Space, Tooltip("Current Music will be overridden with this Event while the player is in combat on the tagged Chunk")]
        EventReference combatMusic = new EventReference();
    }
}
