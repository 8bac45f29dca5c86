/*
 * Stage-level audio asset that holds an ordered list of FMOD events to use as the stage's combat
 * music playlist.
 */
using System.Collections.Generic;
using FMODUnity;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [CreateAssetMenu(menuName = "Artemis/WorldEd/StageAudioData", fileName = "NEW_StageAudioData")]
    public class StageAudioData : BaseData
    {
        /// <summary>
        /// Returns the live serialized list, not a copy, so adding to or removing from it changes
        /// the asset's data.
        /// </summary>
        public List<EventReference> StageCombatMusicPlaylist => stageCombatMusicPlaylist;

        
        [Tooltip("")]

        [Space]
        
        
        [Header("Audio Customization Options")]
        [SerializeField]
        private List<EventReference> stageCombatMusicPlaylist = new();
    }
}
