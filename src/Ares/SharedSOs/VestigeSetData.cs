/*
 * Describes a vestige set as a Unity asset: its ordered bonus tiers, the GUID of the stat used for
 * the set bonus, an optional action tag, and a helper asset that supplies the set's name key.
 */
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares.SharedSOs
{
    public sealed class VestigeSetData : BaseData, INameable
    {
        [SerializeField]
        [AssertNotNull]
        private HelperData helperData;

        [SerializeField] [FormerlySerializedAs("setBonusTiers")] private List<VestigeSetTier> setBonusTiers = new();

        /// <summary>
        /// Holds one GUID string picked in the inspector as a StatData asset, exposed unchanged as
        /// SetBonusStatGuid.
        /// </summary>
        [ScriptableObjectToGuidList("Set Bonus Stat", typeof(StatData))]
        [SerializeField] private string setBonusStat;

        [SerializeField] private ActionTagData vestigeSetActionTag = null;

        public string SetBonusStatGuid => setBonusStat;
        public IReadOnlyList<VestigeSetTier> SetTiers => setBonusTiers;
        public HelperData HelperData => helperData;
        public ActionTagData VestigeSetActionTag => vestigeSetActionTag;

        /// <summary>
        /// Reads through helperData, so it depends on that field being assigned, as the
        /// AssertNotNull attribute on the field requires.
        /// </summary>
        public string NameKey => this.helperData.NameKey;
    }
}
