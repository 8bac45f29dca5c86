/*
 * Maps player counts to difficulty balance multipliers, stored as a list of entries and looked up
 * by exact count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs;

public sealed class PlayerCountBalanceData : BaseData
{
    [SerializeField]
    private List<PlayerCountBalanceDataEntry> balanceAdjustmentData = new List<PlayerCountBalanceDataEntry>();

    [Serializable]
    public sealed class PlayerCountBalanceDataEntry
    {
        [SerializeField]
        private int playerCount;

        public int GetPlayerCount()
        {
            return playerCount;
        }

        public DifficultyBalanceMultipliers DifficultyBalanceMultipliers => difficultyBalanceMultipliers;

        [SerializeField]
        private DifficultyBalanceMultipliers difficultyBalanceMultipliers = new DifficultyBalanceMultipliers();
    }

    /// <summary>
    /// Scans entries in order and returns the first whose count equals the argument, so duplicate
    /// counts resolve to the earliest; no match returns null, which callers must handle.
    /// </summary>
    public PlayerCountBalanceDataEntry BalanceAdjustmentDataForPlayerCount(int playerCount)
    {
        foreach (PlayerCountBalanceDataEntry entry in balanceAdjustmentData)
        {
            if (entry.GetPlayerCount() == playerCount)
            {
                return entry;
            }
        }

        return null;
    }
}
