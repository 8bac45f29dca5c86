/*
 * Wraps a serialized list of StatusEffectEntryData that starts empty; the property returns the
 * list itself, not a copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares;

[Serializable]
public sealed class StatusEffectEntryListData
{
    public List<StatusEffectEntryData> StatusEffectEntries => statusEffectEntries;

    [SerializeField]
    private List<StatusEffectEntryData> statusEffectEntries = new();
}
