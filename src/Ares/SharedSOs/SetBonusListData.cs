/*
 * Asset holding the list of vestige set bonuses, which answers whether a stat GUID is any set's
 * bonus stat.
 */
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    public sealed class SetBonusListData : BaseData
    {
        [SerializeField] private List<VestigeSetData> setBonuses = new List<VestigeSetData>();

        public IReadOnlyList<VestigeSetData> SetBonusDatas => setBonuses;

        /// <summary>
        /// Runs a linear scan using string equality. An empty list or a GUID that matches no set
        /// returns false.
        /// </summary>
        public bool IsSetBonusStat(string statGuid)
        {
            foreach (var bonus in this.setBonuses)
            {
                if (bonus.SetBonusStatGuid == statGuid)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
