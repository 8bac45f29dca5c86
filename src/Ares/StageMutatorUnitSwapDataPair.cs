/*
 * Maps one enemy, named by its UnitData GUID, to a list of StageMutatorUnitSwapData replacements;
 * IsValid checks that every ID in the pair is filled in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares;

[Serializable]
public class StageMutatorUnitSwapDataPair
{
    [AssertNotNull]
    [ScriptableObjectToGuid("Enemy To Replace", typeof(UnitData))]
    [SerializeField]
    private string enemyToReplaceDataId;

    [AssertNotNull]
    [SerializeField]
    private List<StageMutatorUnitSwapData> replacementEnemies = new List<StageMutatorUnitSwapData>();

    public bool IsValid
    {
        get
        {
            // Checks the enemy-to-replace ID first, then scans the replacements and stops at the
            // first empty ID; an empty replacement list still counts as valid. For example, a set
            // enemy ID with replacements "a" and "" gives false.
            bool valid = !string.IsNullOrEmpty(enemyToReplaceDataId);
            if (valid)
            {
                foreach (StageMutatorUnitSwapData swapData in replacementEnemies)
                {
                    if (string.IsNullOrEmpty(swapData.ReplacementEnemyDataId))
                    {
                        valid = false;
                        break;
                    }
                }
            }
            return valid;
        }
    }

    public string EnemyToReplaceDataId => enemyToReplaceDataId;
    public IReadOnlyList<StageMutatorUnitSwapData> ReplacementEnemies => replacementEnemies;
}
