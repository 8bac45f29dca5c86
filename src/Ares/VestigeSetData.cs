/*
 * Describes a vestige set: helper data that supplies its name key, an ordered list of set-bonus
 * tiers, a set-bonus stat id string and an action tag. The properties only expose fields, and
 * NameKey reads through helperData, so it needs that field assigned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares
{
    public sealed class VestigeSetData : BaseData, INameable
    {
        public string SetBonusStatGuid => setBonusStat;
        public IReadOnlyList<VestigeSetTier> SetTiers => setBonusTiers;
        public HelperData HelperData => helperData;
        public ActionTagData VestigeSetActionTag => vestigeSetActionTag;
        public string NameKey => helperData.NameKey;

        [AssertNotNull]
        [SerializeField]
        HelperData helperData;
        [SerializeField] [FormerlySerializedAs("setBonusTiers")] List<VestigeSetTier> setBonusTiers = new List<VestigeSetTier>();
        [SerializeField] [ScriptableObjectToGuidList("Set Bonus Stat", typeof(StatData))] string setBonusStat;
        [SerializeField] ActionTagData vestigeSetActionTag;
    }
}
