/*
 * One tier of a vestige set: status effects referenced by GUID, helper data, and a stat threshold.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class VestigeSetTier
    {
        /// <summary>
        /// Keeps the status effects picked in the editor as a list of GUID strings, not as asset
        /// references.
        /// </summary>
        [ScriptableObjectToGuidList("StatusEffects", typeof(StatusEffectData))]
        [SerializeField] private List<string> tierStatusEffects = new List<string>();
        [SerializeField] private List<HelperData> helperData = new List<HelperData>();
        [SerializeField] private int statThreshold;

        public IReadOnlyList<string> TierStatusEffectsGuids => tierStatusEffects;
        public IReadOnlyList<HelperData> HelperData => helperData;
        public int StatThreshold => statThreshold;
    }
}
