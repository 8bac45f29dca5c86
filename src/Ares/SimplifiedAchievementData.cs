/*
 * Asset, creatable from the editor's Create menu, that pairs a quest achievement reference with a
 * player record variable reference and exposes both serialized fields read-only.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace LansaLix.Ares
{
    [CreateAssetMenu(fileName = "SimplifiedAchievementData", menuName = "Artemis/SimplifiedAchievementData")]
    public class SimplifiedAchievementData : BaseData
    {
        [SerializeField]
        private QuestAchievementData achievementData;

        [SerializeField]
        private PlayerRecordVariableData playerRecordForCompletion;

        public QuestAchievementData AchievementData => achievementData;
        public PlayerRecordVariableData PlayerRecordForCompletion => playerRecordForCompletion;
    }
}
