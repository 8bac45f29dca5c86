using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Met when every one of its player record conditions holds; a list of these is met when all
    /// of them are.
    /// </summary>
    [Serializable]
    public sealed class QuestUnlockCondition
    {
        [SerializeField] private List<PlayerRecordCondition> requiredPlayerRecordConditions = new List<PlayerRecordCondition>();

        public List<PlayerRecordCondition> RequiredPlayerRecordConditions => requiredPlayerRecordConditions;
    }
}
