/*
 * Describes an NPC's friendship progression as a list of levels. Each level has a level number,
 * the points needed to complete it (100 unless set) and a player record to fire on level-up.
 * NpcData finds levels by number with linear scans that return the first match, so an entry with a
 * repeated level number is never reached. A level that is not found gives 0 points or a null
 * record.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class FriendshipLevelData
    {
        [SerializeField] int levelValue;
        [SerializeField] int friendshipPointsRequiredToComplete = 100;
        [SerializeField] PlayerRecordVariableData playerRecordToFireOnLevelUp;
        
        public int                   GetLevelValue()                      => levelValue;
        public int                   GetFriendshipPointsRequiredToComplete() => friendshipPointsRequiredToComplete;
        public PlayerRecordVariableData GetPlayerRecordToFireOnLevelUp()      => playerRecordToFireOnLevelUp;
    }
    
    public sealed class NpcData : BaseData
    {
        [SerializeField] string displayName = string.Empty;
        [SerializeField] List<FriendshipLevelData> levelData = new List<FriendshipLevelData>();
        
        public IReadOnlyList<FriendshipLevelData> LevelData       => levelData;
        public string                             DisplayName     => displayName;

        /// <summary>
        /// Returns 0 for a level that is not listed, which callers cannot tell apart from a level
        /// configured to need 0 points.
        /// </summary>
        public int GetFriendshipPointsRequiredToCompleteLevel(int level)
        {
            foreach(FriendshipLevelData foundLevelData in levelData)
            {
                if(foundLevelData.GetLevelValue() == level)
                {
                    return foundLevelData.GetFriendshipPointsRequiredToComplete();
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns null when no entry has this level number, or when the matching entry has no
        /// record assigned.
        /// </summary>
        public PlayerRecordVariableData GetPlayerRecordToFireOnLevelUp(int level)
        {
            foreach(FriendshipLevelData foundLevelData in levelData)
            {
                if(foundLevelData.GetLevelValue() == level)
                {
                    return foundLevelData.GetPlayerRecordToFireOnLevelUp();
                }
            }
            return null;
        }

        /// <summary>
        /// Starts at 0, so an empty list gives 0 and negative level numbers never raise the result;
        /// for example, levels {-1, -2} give 0, and levels {1, 3, 2} give 3.
        /// </summary>
        public int GetMaxLevel()
        {
            int maxLevel = 0;
            foreach(FriendshipLevelData foundLevelData in levelData)
            {
                maxLevel = Math.Max(maxLevel, foundLevelData.GetLevelValue());
            }
            return maxLevel;
        }
    }
}
