/*
 * Links a player record variable to a status effect; both fields carry AssertNotNull, so every
 * entry is expected to set both references.
 */
using System;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class PurchasableStatusEffectEntryData
    {
        [AssertNotNull]
        [SerializeField] private PlayerRecordVariableData playerRecord = default;
        [AssertNotNull]
        [SerializeField] private StatusEffectData statusEffectData = default;

        public PlayerRecordVariableData PlayerRecord => playerRecord;
        public StatusEffectData StatusEffectData => statusEffectData;
    }
}
