/*
 * Links a player record variable to a status effect; both references are marked AssertNotNull and
 * are exposed through read-only properties.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares;

[Serializable]
public sealed class PurchasableStatusEffectEntryData
{
    public PlayerRecordVariableData PlayerRecord => playerRecord;
    public StatusEffectData StatusEffectData => statusEffectData;

    [AssertNotNull]
    [SerializeField]
    private PlayerRecordVariableData playerRecord;
    
    [AssertNotNull]
    [SerializeField]
    private StatusEffectData statusEffectData;
}
