/*
 * Objective asset with a title and a list of sub-objectives. SubObjectives returns the live list
 * rather than a copy.
 */
using FlatBuffers;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.WorldGen
{
    public sealed class StageObjective : BaseData
    {
        public string Title => title;
        [SerializeField]
        private string title = string.Empty;

        public List<StageSubObjective> SubObjectives => subObjectives;
        [SerializeField]
        private List<StageSubObjective> subObjectives = new List<StageSubObjective>();
    }
}
