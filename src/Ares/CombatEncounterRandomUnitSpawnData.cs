/*
 * Configures one randomly spawned unit for combat encounters. It holds a minimum encounter count
 * before spawning is allowed, a cap on random spawns per segment, an encounter count at which the
 * spawn is forced, and the unit itself. The values are only stored and read here.
 */
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class CombatEncounterRandomUnitSpawnData : BaseData
    {
        [SerializeField]
        private int minCombatEncountersUntilAllowedToSpawn = 0;
        [SerializeField]
        private int maxRandomSpawnsPerSegment;
        [SerializeField]
        private int maxCombatEncountersUntilForcedSpawn;
        /// <summary>
        /// AssertNotNull marks this unit reference as required.
        /// </summary>
        [AssertNotNull]
        [SerializeField]
        private UnitData unitToSpawn;

        public int MinCombatEncountersUntilAllowedToSpawn => this.minCombatEncountersUntilAllowedToSpawn;
        public int MaxRandomSpawnsPerSegment => this.maxRandomSpawnsPerSegment;
        public int MaxCombatEncountersUntilForcedSpawn => this.maxCombatEncountersUntilForcedSpawn;
        public UnitData UnitToSpawn => this.unitToSpawn;
    }
}
