/*
 * Stores one list of status effect entries as its own asset and exposes it read-only, so runs can
 * reference it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class ChallengeTierStatusEffectData : BaseData
    {
        [SerializeField]
        private List<StatusEffectEntryData> statusEffectData = new List<StatusEffectEntryData>();

        public IReadOnlyList<StatusEffectEntryData> StatusEffectData => this.statusEffectData;
    }
}
