/*
 * Holds an inspector-assigned list of AbilityData assets, exposed read-only.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    public class AbilityListData : BaseData
    {
        public IReadOnlyList<AbilityData> Abilities => abilities;

        [SerializeField] private List<AbilityData> abilities = new();
    }
}
