using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.SharedDataLoader;
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs;

/// <summary>
/// Data per upgrade entry, hooks up a StatusEffect as an upgrade
/// </summary>
[Serializable]
public sealed class PassiveUpgradeDraftEntryData
{
    /// <summary>
    /// statusEffectData is the effect this entry offers. requiredMatchingStatusEffects starts empty
    /// and is exposed only as a read-only view.
    /// </summary>
    [SerializeField, AssertNotNull]
    private StatusEffectData statusEffectData;
    public StatusEffectData StatusEffectData => statusEffectData;
        
    public IReadOnlyList<StatusEffectData> RequiredMatchingStatusEffects => requiredMatchingStatusEffects;
        
    [SerializeField]
    private List<StatusEffectData> requiredMatchingStatusEffects = new();
}
