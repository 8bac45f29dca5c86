using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.WorldGen
{
    /// <summary>
    /// Part of a stage objective: complete once the stage record holds Count entries of
    /// StageRecordVariable.
    /// </summary>
    [Serializable]
    public sealed class StageSubObjective
    {
        [SerializeField] private StageRecordCustomVariable stageRecordVariable;
        [SerializeField] private int count = 1;

        public StageRecordCustomVariable StageRecordVariable => stageRecordVariable;
        public int Count => count;
    }
}
