/*
 * Holds an inspector-edited list of vestige set entries and answers whether a given stat GUID is
 * the set bonus stat of any entry in it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares
{
    public sealed class SetBonusListData : BaseData
    {
        [SerializeField]
        private List<VestigeSetData> setBonuses = new List<VestigeSetData>();

        public IReadOnlyList<VestigeSetData> SetBonusDatas => this.setBonuses;

        public bool IsSetBonusStat(string statGuid)
        {
            // This is a linear scan with ordinal string equality that stops at the first match, so
            // an empty list gives false.
            foreach (VestigeSetData vestigeSetData in setBonuses)
            {
                if (vestigeSetData.SetBonusStatGuid == statGuid)
                {
                    return true;
                };
            }
            return false;
        }
    }
}
