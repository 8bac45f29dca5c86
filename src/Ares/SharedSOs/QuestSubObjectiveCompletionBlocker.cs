using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Keeps a sub-objective from completing while its condition holds; its progress is kept per
    /// player under Id.
    /// </summary>
    [Serializable]
    public sealed class QuestSubObjectiveCompletionBlocker
    {
        [SerializeField][Guid] private string id = GuidProvider.Asset.CreateGuid(true);
        [SerializeField] private PlayerRecordCondition blockerCondition = new PlayerRecordCondition();

        public string Id => id;
        public PlayerRecordCondition BlockerCondition => blockerCondition;
    }
}
