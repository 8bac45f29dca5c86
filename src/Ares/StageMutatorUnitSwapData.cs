/*
 * Names one replacement enemy by its UnitData GUID string, which defaults to empty, together with
 * an enemy count that defaults to 0.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares;

[Serializable]
public class StageMutatorUnitSwapData
{
    [AssertNotNull]
    [ScriptableObjectToGuid("Replacement Enemy", typeof(UnitData))]
    [SerializeField]
    private string replacementEnemyDataId = string.Empty;

    [SerializeField]
    private int enemyCount;
    
    public string ReplacementEnemyDataId => replacementEnemyDataId;
    public int EnemyCount => enemyCount;
}
