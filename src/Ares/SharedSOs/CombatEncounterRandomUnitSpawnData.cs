/*
 * Configures a random unit spawn during combat encounters: an earliest-allowed encounter count, a
 * per-segment spawn cap, a forced-spawn count and the unit to spawn. All four are returned as
 * stored, and nothing checks them against each other.
 */
using UnityEngine;

namespace LansaLix.Ares.SharedSOs;

public sealed class CombatEncounterRandomUnitSpawnData : BaseData
{
    [SerializeField]
    private int minCombatEncountersUntilAllowedToSpawn;
    [SerializeField]
    private int maxRandomSpawnsPerSegment;
    [SerializeField]
    private int maxCombatEncountersUntilForcedSpawn;
    [AssertNotNull]
    [SerializeField]
    private UnitData unitToSpawn;

    public int MinCombatEncountersUntilAllowedToSpawn => minCombatEncountersUntilAllowedToSpawn;
    public int MaxRandomSpawnsPerSegment => maxRandomSpawnsPerSegment;
    public int MaxCombatEncountersUntilForcedSpawn => maxCombatEncountersUntilForcedSpawn;
    public UnitData UnitToSpawn => unitToSpawn;
}
