/*
 * Wraps a serialized list of StatEntryData that starts empty, and returns that same list so
 * callers can modify it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares;

[Serializable]
public sealed class StatEntryListData
{
    public List<StatEntryData> StatEntries => statEntries;

    [SerializeField]
    private List<StatEntryData> statEntries = new List<StatEntryData>();
}
