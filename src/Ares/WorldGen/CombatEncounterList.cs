/*
 * Serializable entries that Stage filters when choosing encounters. A list carries a tier and an
 * inclusive layer range. Each weighted entry pairs an encounter with a choice weight and an
 * optional inclusive rank range. Fields are private and read through properties.
 */
using FlatBuffers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.WorldGen
{
    [Serializable]
    public class CombatEncounterList
    {
        public List<CombatEncounterWithWeight> CombatEncounters => _combatEncounters;
        public int MinLayerInclusive => _minLayerInclusive;
        public int MaxLayerInclusive => _maxLayerInclusive;
        public int Tier => _tier;

        [SerializeField]
        private List<CombatEncounterWithWeight> _combatEncounters = new List<CombatEncounterWithWeight>();
        [SerializeField]
        private int _minLayerInclusive;
        [SerializeField]
        private int _maxLayerInclusive = 99;
        /// <summary>
        /// The default of -1 makes Stage accept this list for any requested tier.
        /// </summary>
        [SerializeField]
        private int _tier = -1;
    }

    [Serializable]
    public class CombatEncounterWithWeight
    {
        public CombatEncounter CombatEncounter => combatEncounter;
        public int ChoiceWeight => choiceWeight;
        public bool FilterByRank => filterByRank;
        public int MinRankInclusive => minRankInclusive;
        public int MaxRankInclusive => maxRankInclusive;

        [SerializeField]
        [AssertNotNull]
        private CombatEncounter combatEncounter;
        [SerializeField]
        private int choiceWeight;
        [SerializeField]
        private bool filterByRank;
        [SerializeField]
        private int minRankInclusive;
        /// <summary>
        /// Checked only when filterByRank is true. With the defaults 0 and 10000, any rank in that
        /// span passes.
        /// </summary>
        [SerializeField]
        private int maxRankInclusive = 10000;
    }
}
