/*
 * Wraps a serialized list of stat entries and returns the stored list itself, so callers change it
 * directly.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class StatEntryListData
    {
        [SerializeField] List<StatEntryData> statEntries = new List<StatEntryData>();

        public List<StatEntryData> StatEntries => statEntries;
    }
}
