/*
 * Serialized data that says whether finishing a quest grants a platform achievement and which
 * achievement id it unlocks, exposed read-only through two properties.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Platform achievement unlocked by finishing a quest.
    /// </summary>
    [Serializable]
    public sealed class QuestAchievementData
    {
        [SerializeField] private bool isAchievementQuest;
        [SerializeField] private string steamAchievementId = string.Empty;

        public QuestAchievementData()
        {
        }

        public bool IsAchievementQuest => isAchievementQuest;
        public string SteamAchievementId => steamAchievementId;
    }
}
