/*
 * Asset listing stage objectives as strings tagged for StageObjective. StageObjectives is a
 * read-only view of the same list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.WorldGen
{
    public sealed class StageObjectiveSet : BaseData
    {
        public IReadOnlyList<string> StageObjectives => stageObjectives;
        [SerializeField]
        [ScriptableObjectToGuidList("Stage Objectives", typeof(StageObjective))]
        private List<string> stageObjectives = new List<string>();
    }
}
