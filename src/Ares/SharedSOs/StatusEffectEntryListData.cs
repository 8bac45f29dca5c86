/*
 * Wraps a serialized list of status effect entries. The property returns the stored list itself,
 * so changes made through it alter this object's data.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class StatusEffectEntryListData
    {
        [SerializeField] List<StatusEffectEntryData> statusEffectEntries = new List<StatusEffectEntryData>();                
        
        public List<StatusEffectEntryData> StatusEffectEntries => statusEffectEntries;
    }
}
