/*
 * One status effect on equipment, with its stack count and a primary-attribute flag.
 */
using LansaLix.SharedDataLoader;
using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class StatusEffectEntryData : IEquipmentAttribute
    {
        /// <summary>
        /// Min keeps the value entered in the inspector at one or more.
        /// </summary>
        [Min(1)]
        [SerializeField] private int stackCount = 1;
        [SerializeField] private StatusEffectData statusEffect;
        /// <summary>
        /// Shown read-only in the inspector, and nothing in this class sets it.
        /// </summary>
        [SerializeField] [ReadOnly] private bool isPrimaryAttribute;

        public StatusEffectData StatusEffectData => this.statusEffect;
        public string StatusEffectDataId => this.statusEffect.Guid;
        public int StackCount => this.stackCount;
        public bool IsPrimaryAttribute => this.isPrimaryAttribute;
    }
}
