/*
 * Keeps a serialized list of ability GUID strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    [Serializable]
    public sealed class AbilityGuidListData
    {
        /// <summary>
        /// Returns the live list, so edits made by callers change the stored entries.
        /// </summary>
        public List<string> AbilityEntries => abilityEntries;

        [SerializeField, ScriptableObjectToGuidList("Ability", typeof(AbilityData))]
        private List<string> abilityEntries = new List<string>();
    }
}
