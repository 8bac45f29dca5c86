/*
 * Maps a player count to difficulty balance multipliers, holding one serialized entry per count
 * and looking entries up by exact match.
 */
namespace LansaLix.Ares
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    public sealed class PlayerCountBalanceData : BaseData
    {
        [SerializeField] 
        private List<PlayerCountBalanceDataEntry> balanceAdjustmentData = new List<PlayerCountBalanceDataEntry>();

        /// <summary>
        /// Linear scan that returns the first entry whose count equals playerCount, so any
        /// duplicate after it is never reached. With entries for 1, 2 and 4 players, asking for 3
        /// returns null rather than the nearest entry, so callers must handle null.
        /// </summary>
        public PlayerCountBalanceDataEntry BalanceAdjustmentDataForPlayerCount(int playerCount)
        {
            foreach (var balanceData in this.balanceAdjustmentData)
            {
                if (balanceData.GetPlayerCount() == playerCount)
                {
                    return balanceData;
                }
            }
            return null;
        }
        
        [Serializable]
        public sealed class PlayerCountBalanceDataEntry
        {
            [SerializeField] 
            private int playerCount;
            
            [SerializeField]
            private DifficultyBalanceMultipliers difficultyBalanceMultipliers = new DifficultyBalanceMultipliers();

            public int GetPlayerCount()
            {
                return playerCount;
            }

            public DifficultyBalanceMultipliers DifficultyBalanceMultipliers => difficultyBalanceMultipliers;
        }
    }
}
