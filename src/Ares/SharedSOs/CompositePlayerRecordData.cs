/*
 * Holds three serialized lists of player record conditions, named for checks where all must be
 * true, where one must be true, and where all must be false. No evaluation happens here; other
 * code reads the lists and combines the results.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public class CompositePlayerRecordData
    {
        [SerializeField] private List<PlayerRecordCondition> playerRecordConditionsWhichMustAllBeTrue = new List<PlayerRecordCondition>();
        [SerializeField] private List<PlayerRecordCondition> playerRecordConditionsWhereOneMustBeTrue = new List<PlayerRecordCondition>();
        [SerializeField] private List<PlayerRecordCondition> playerRecordConditionsWhereAllMustBeFalse = new List<PlayerRecordCondition>();
        
        /// <summary>
        /// Each property returns the backing list itself as IReadOnlyList, so callers cannot add or
        /// remove entries through it but will see any later changes.
        /// </summary>
        public IReadOnlyList<PlayerRecordCondition> PlayerRecordConditionsWhichMustAllBeTrue => playerRecordConditionsWhichMustAllBeTrue;
        public IReadOnlyList<PlayerRecordCondition> PlayerRecordConditionsWhereOneMustBeTrue => playerRecordConditionsWhereOneMustBeTrue;
        public IReadOnlyList<PlayerRecordCondition> PlayerRecordConditionsWhereAllMustBeFalse => playerRecordConditionsWhereAllMustBeFalse;
    }
}
