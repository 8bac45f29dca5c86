/*
 * Attaches an integer value to a StatData as an equipment attribute, with an optional reference to
 * a StatusEffectData.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares;

[Serializable]
public sealed class StatEntryData : IEquipmentAttribute
{
    public StatData StatData => entryStatData;

    public int Value => entryValue;

    [AssertNotNull]
    [SerializeField]
    private StatData entryStatData;

    [SerializeField]
    private int entryValue;

    [SerializeField]
    private StatusEffectData sourceHasStatusEffect;

    /// <summary>
    /// Whether the attribute is primary comes from the stat itself through IsPrimaryStat rather
    /// than from a stored flag.
    /// </summary>
    public bool IsPrimaryAttribute => entryStatData.IsPrimaryStat();

    /// <summary>
    /// Returns true along with the effect when one is assigned; otherwise it returns false and
    /// value is null.
    /// </summary>
    public bool TryGetSourceHasStatusEffect(out StatusEffectData value)
    {
        var hasValue = sourceHasStatusEffect != null;
        value = sourceHasStatusEffect;
        return hasValue;
    }
}
