/*
 * Pairs a status effect with a stack count the inspector keeps at 1 or more, and a
 * primary-attribute flag that is read-only in the inspector.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares;

[Serializable]
public sealed class StatusEffectEntryData : IEquipmentAttribute
{
    public StatusEffectData StatusEffectData => statusEffect;
    /// <summary>
    /// Reads the Guid of the assigned effect on every access, so statusEffect must be set before
    /// this is used.
    /// </summary>
    public string StatusEffectDataId => statusEffect.Guid;
    public int StackCount => stackCount;
    public bool IsPrimaryAttribute => isPrimaryAttribute;

    [Min(1)]
    [SerializeField]
    private int stackCount = 1;

    [SerializeField]
    private StatusEffectData statusEffect;

    [ReadOnly]
    [SerializeField]
    private bool isPrimaryAttribute;
}
