/*
 * Creatable asset that links an achievement to the player record variable tied to its completion.
 * It only stores these two references.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// CreateAssetMenu adds this type to the editor's asset creation menu under the given path.
    /// </summary>
    [CreateAssetMenu(fileName = "SimplifiedAchievementData", menuName = "Artemis/SimplifiedAchievementData")]
    public class SimplifiedAchievementData : BaseData
    {
        [SerializeField] private QuestAchievementData achievementData;
        [SerializeField] private PlayerRecordVariableData playerRecordForCompletion;

        public QuestAchievementData AchievementData => achievementData;
        public PlayerRecordVariableData PlayerRecordForCompletion => playerRecordForCompletion;
    }
}
