/*
 * One stat entry on equipment: a stat, an integer value, and an optional status effect the source
 * must have.
 */
using FixedPointy;
using LansaLix.SharedDataLoader;
using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class StatEntryData : IEquipmentAttribute
    {
        [AssertNotNull]
        [SerializeField] private StatData entryStatData;
        [SerializeField] private int entryValue;
        [SerializeField] private StatusEffectData sourceHasStatusEffect;

        public StatData StatData => this.entryStatData;
        public int Value => this.entryValue;
        public bool IsPrimaryAttribute => this.entryStatData.IsPrimaryStat();
        
        /// <summary>
        /// Returns true and the effect when one is assigned; otherwise it returns false with a null
        /// value.
        /// </summary>
        public bool TryGetSourceHasStatusEffect(out StatusEffectData value)
        {
            var returnedVal = this.sourceHasStatusEffect != null;
            value = this.sourceHasStatusEffect;
            return returnedVal;
        }
    }
}
