/*
 * Names a status effect granted as a set bonus by its GUID string, together with an additive flag.
 */
using System;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class SetBonusStatusEffectData
    {
        /// <summary>
        /// Stored as a GUID rather than an object reference; FormerlySerializedAs makes data saved
        /// under the old field name load into this field.
        /// </summary>
        [ScriptableObjectToGuidList("Set Bonus Status Effect", typeof(StatusEffectData))]
        [FormerlySerializedAs("statusEffectData")]
        [SerializeField]
        private string statusEffectGuid;

        [SerializeField] private bool isAdditive;

        public string StatusEffectGuid => statusEffectGuid;
        public bool IsAdditive => isAdditive;
    }
}
