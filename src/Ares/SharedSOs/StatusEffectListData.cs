using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// A reusable list of status effect ids.
    /// </summary>
    public sealed class StatusEffectListData : BaseData
    {
        [ScriptableObjectToGuidList("Status Effects", typeof(StatusEffectData))]
        [SerializeField] private List<string> items = new List<string>();

        public List<string> Items => items;
    }
}
