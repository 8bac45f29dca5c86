/*
 * Stores a per-stage list of FMOD combat music events; the property returns the same serialized
 * List instance, so callers can add to or change it.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace LansaLix.Ares
{
    [CreateAssetMenu(fileName = "NEW_StageAudioData", menuName = "Artemis/WorldEd/StageAudioData")]
    public class StageAudioData : BaseData
    {
        public List<EventReference> StageCombatMusicPlaylist => stageCombatMusicPlaylist;
        
        [Header("Audio Customization Options")]
        [Space]

        [Tooltip("")]
        [SerializeField]
        private List<EventReference> stageCombatMusicPlaylist = new List<EventReference>();
    }
}
