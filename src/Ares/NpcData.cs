/*
 * Stores an NPC's display name and a list of friendship levels, and answers lookups by level
 * number against that list. Each lookup scans levelData in order and matches on the entry's level
 * value, so the list need not be sorted. FriendshipLevelData is the serialized entry that holds a
 * level's number, its point requirement and the player record to fire on level up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix.Utility;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class NpcData : BaseData
    {
        [SerializeField]
        private string displayName = string.Empty;
        public string DisplayName => displayName;

        [SerializeField]
        private List<FriendshipLevelData> levelData = new();
        public IReadOnlyList<FriendshipLevelData> LevelData => levelData;

        /// <summary>
        /// Returns the first matching entry's requirement, so with duplicate level values the
        /// earlier entry wins. An unknown level gives 0 rather than an error, the same result as a
        /// level that needs no points.
        /// </summary>
        public int GetFriendshipPointsRequiredToCompleteLevel(int level)
        {
            foreach (FriendshipLevelData data in levelData)
            {
                if (data.GetLevelValue() == level)
                {
                    return data.GetFriendshipPointsRequiredToComplete();
                }
            }

            return 0;
        }

        /// <summary>
        /// Same scan as above; returns null both when no entry has this level and when the matching
        /// entry has no record set.
        /// </summary>
        public PlayerRecordVariableData GetPlayerRecordToFireOnLevelUp(int level)
        {
            foreach (FriendshipLevelData data in levelData)
            {
                if (data.GetLevelValue() == level)
                {
                    return data.GetPlayerRecordToFireOnLevelUp();
                }
            }

            return null;
        }

        /// <summary>
        /// Starts from 0, so an empty list, or one holding only negative level values, gives 0; for
        /// levels 1, 3 and 2 it returns 3.
        /// </summary>
        public int GetMaxLevel()
        {
            int maxLevel = 0;

            foreach (FriendshipLevelData data in levelData)
            {
                maxLevel = Math.Max(maxLevel, data.GetLevelValue());
            }

            return maxLevel;
        }
    }

    [System.Serializable]
    public sealed class FriendshipLevelData
    {
        [SerializeField]
        private int levelValue;

        /// <summary>
        /// New entries added in the inspector start at 100 points.
        /// </summary>
        [SerializeField]
        private int friendshipPointsRequiredToComplete = 100;

        [SerializeField]
        private PlayerRecordVariableData playerRecordToFireOnLevelUp;

        public int GetLevelValue()
        {
            return levelValue;
        }

        public int GetFriendshipPointsRequiredToComplete()
        {
            return friendshipPointsRequiredToComplete;
        }

        public PlayerRecordVariableData GetPlayerRecordToFireOnLevelUp()
        {
            return playerRecordToFireOnLevelUp;
        }
    }
}
