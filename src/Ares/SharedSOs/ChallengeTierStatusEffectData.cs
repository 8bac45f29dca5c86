/*
 * Wraps one serialized list of status effect entries and exposes it read-only so challenge tiers
 * can share it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs;

public sealed class ChallengeTierStatusEffectData : BaseData
{
    [SerializeField]
    private List<StatusEffectEntryData> statusEffectData = new();
    
    public IReadOnlyList<StatusEffectEntryData> StatusEffectData => statusEffectData;
}
