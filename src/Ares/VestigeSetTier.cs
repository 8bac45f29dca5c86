/*
 * One tier of a vestige set, holding a stat threshold, helper data entries and status effects kept
 * as string ids. All of these are set in the inspector and exposed only through read-only
 * properties.
 */
using System.Collections.Generic;
using UnityEngine;
namespace LansaLix.Ares
{
    [System.Serializable]
    public sealed class VestigeSetTier
    {
        [SerializeField]
        private int statThreshold;

        public IReadOnlyList<string> TierStatusEffectsGuids => this.tierStatusEffects;
        public IReadOnlyList<HelperData> HelperData => this.helperData;
        public int StatThreshold => this.statThreshold;
        [SerializeField]
        private List<HelperData> helperData = new List<HelperData>();

        [SerializeField, ScriptableObjectToGuidList("StatusEffects", typeof(StatusEffectData))]
        private List<string> tierStatusEffects = new List<string>();
    }
}
