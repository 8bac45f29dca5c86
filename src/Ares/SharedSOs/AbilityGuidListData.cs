/*
 * Stores abilities as a serialized list of GUID strings. The property returns that same list, so
 * edits made through it change the stored data.
 */
using System.Collections.Generic;
using System;
using UnityEngine;


namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class AbilityGuidListData
    {
        [SerializeField] [ScriptableObjectToGuidListAttribute("Ability", typeof(AbilityData))]
        private List<string> abilityEntries = new List<string>();

        public List<string> AbilityEntries => abilityEntries;
    }
}
