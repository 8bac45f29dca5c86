/*
 * Pairs one StatusEffectData with an isAdditive flag; both are set in the inspector and read
 * through get-only properties.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares;

[Serializable]
public sealed class PlayerLevelStatusEffectData
{
    [SerializeField]
    private StatusEffectData statusEffectData;

    [SerializeField]
    private bool isAdditive;

    public StatusEffectData StatusEffectData => statusEffectData;

    public bool IsAdditive => isAdditive;
}
