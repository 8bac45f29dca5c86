/*
 * One enemy entry in serialized data: a unit data id plus a rank filter.
 */
using System;

namespace LansaLix.Ares
{
    [Serializable]
    public class BlightEnemyData
    {
        /// <summary>
        /// A constant label, the same for every instance.
        /// </summary>
        public string Name { get { return "Enemy"; } }
        [ScriptableObjectToGuid("Enemy", typeof(UnitData))]
        public string enemyUnitDataId;
        public CombatEncounterEnemyDataRankFilter rankFilter = new CombatEncounterEnemyDataRankFilter();
    }
}
