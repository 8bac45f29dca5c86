/*
 * Asset that maps dialogue NPCs to named FMOD audio cues. Each entry pairs an NpcDialogueData with
 * a list of cue names and event references. GetNpcAudioCueEvent picks the NPC by its InkName and
 * then asks that entry for the cue. It returns a default EventReference whenever the NPC or the
 * cue is not found.
 */
using FMODUnity;
using LansaLix.Ares;
using System.Collections.Generic;
using UnityEngine;
using LansaLix.Ares.SharedSOs;

namespace LansaLix
{
    [CreateAssetMenu(fileName = "NpcDialogueAudioData", menuName = "Artemis/AllGameData/NpcDialogueAudioData")]
    public sealed class NpcDialogueAudioData : ScriptableObject
    {
        [System.Serializable]
        public sealed class NpcAudioCueData
        {
            [SerializeField]
            private NpcDialogueData npcData;
            public NpcDialogueData NpcData => npcData;
            
            [SerializeField]
            private List<AudioCueData> audioCueData = new();
            public List<AudioCueData> AudioCueData => audioCueData;

            public EventReference GetAudioCueEvent(string cueName)
            {
                // A null or empty cue name returns the default event without searching.
                if (string.IsNullOrEmpty(cueName))
                {
                    return default;
                }
                
                foreach (var currentNpcAudioCueData in audioCueData)
                {
                    // Cue names match case-insensitively because both sides are lowered; the first
                    // matching entry wins.
                    if (cueName.ToLower() == currentNpcAudioCueData.CueName.ToLower())
                    {
                        return currentNpcAudioCueData.AudioCueEvent;
                    }
                }

                return default;
            }
        }

        [System.Serializable]
        public sealed class AudioCueData
        {
            [SerializeField]
            private string cueName = string.Empty;
            public string CueName { get { return cueName; } }

            [SerializeField]
            private EventReference audioCueEvent;
            public EventReference AudioCueEvent { get { return audioCueEvent; } }
        }

        [SerializeField]
        private List<NpcAudioCueData> npcAudioCueDatas = new();

        public EventReference GetNpcAudioCueEvent(string inkName, string cueName)
        {
            foreach (var currentNpcAudioCueData in npcAudioCueDatas)
            {
                // The NPC name comparison is exact and case-sensitive. The first entry with a
                // matching InkName decides the result, so a later entry with the same name is
                // never searched, even if this one lacks the cue.
                if (currentNpcAudioCueData.NpcData.InkName == inkName)
                {
                    return currentNpcAudioCueData.GetAudioCueEvent(cueName);
                }
            }

            return default;
        }
    }
}
