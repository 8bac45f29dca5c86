/*
 * Holds per-chunk audio settings as a Unity asset made from the editor menu. It has two flags that
 * stop the current ambience or music when the player enters, and four FMOD event references that
 * replace ambience, music, NPC-interaction music and combat music. The private serialized fields
 * are set in the Inspector. They are exposed only through read-only properties, so runtime code
 * can read them but cannot change them.
 */
using FMODUnity;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [CreateAssetMenu(menuName = "Artemis/WorldEd/ChunkAudioData")]
    public class ChunkAudioData : BaseData
    {


        [Header("Audio Customization Options")]
        [Tooltip(
            "Current Ambience stopped when player enters tagged chunk. Ambience may restart later")]
        [SerializeField]
        private bool silenceAmbienceOnEnter;
        
        
        [Tooltip(
            "Current Music stopped when player enters tagged chunk. Music may restart later")]
        [SerializeField]
        private bool silenceMusicOnEnter;

        [Space]
        [Tooltip("Current Ambience will be overridden with this Event while the player is on the tagged Chunk")]
        [SerializeField]
        private EventReference ambienceOverride;

        [Tooltip("Current music will be overridden with this Event while the player is on the tagged Chunk")]
        [Space]
        [SerializeField]
        private EventReference musicOverride;

        [Space]
        [Tooltip("Current Music will be overridden with this Event while the player interacts with NPCs")]
        [SerializeField]
        private EventReference npcInteractMusic;
        
        [Tooltip("Current Music will be overridden with this Event while the player is in combat on the tagged Chunk")]
        [Space]
        [SerializeField]
        private EventReference combatMusic;
        
        /// <summary>
        /// Each property returns its field unchanged. Nothing in this class combines a silence flag
        /// with an override, so how the two interact is decided wherever they are read.
        /// </summary>
        public bool SilenceAmbienceOnEnter => silenceAmbienceOnEnter;
        public bool SilenceMusicOnEnter => silenceMusicOnEnter;
        public EventReference AmbienceOverride => ambienceOverride;
        public EventReference MusicOverride => musicOverride;
        public EventReference CombatMusic => combatMusic;
        public EventReference NpcInteractMusic => npcInteractMusic;
    }
}
