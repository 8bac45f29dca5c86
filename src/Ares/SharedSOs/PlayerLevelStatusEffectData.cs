using System;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Data for modifying a player's stat at certain levels.
    /// 
    /// NOTE: This is using the stats data to get the effected stat.
    /// 
    /// If the effect is additive, this SO data will add the Amount field to the previous status effect.
    /// 
    /// If the effect is not additive, this SO data will just modify the stat by the Mod field.
    /// </summary>
    [Serializable]
    public sealed class PlayerLevelStatusEffectData
    {
        /// <summary>
        /// IsAdditive picks between adding to the previous effect and a plain modify, as described
        /// above.
        /// </summary>
        [SerializeField] private StatusEffectData statusEffectData = default;
        [SerializeField] private bool isAdditive = default;
        public StatusEffectData StatusEffectData =>  statusEffectData;
        public bool IsAdditive => isAdditive;
    }
}
