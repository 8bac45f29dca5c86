/*
 * A named AI state holding its evaluation blocks and its top-level transitions, with read-only
 * views of both. The code constructor fills only the name and blocks.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares
{
    [Serializable]
    public class AIState
    {
        [AssertNotNull]
        [SerializeField]
        private string name = string.Empty;

        /// <summary>
        /// Blocks live in GenericSerializedListData and are exposed through its Entries list.
        /// </summary>
        [SerializeField]
        private GenericSerializedListData<AIEvaluationBlock> evaluationBlocks =
            new GenericSerializedListData<AIEvaluationBlock>();

        [SerializeField]
        private List<AIStateTopLevelTransition> transitions = new List<AIStateTopLevelTransition>();

        public AIState()
        {
        }

        public AIState(string setName, IEnumerable<AIEvaluationBlock> setEvaluationBlocks)
        {
            name = setName;
            // Copies the given blocks into Entries; transitions stay empty.
            evaluationBlocks.Entries.AddRange(setEvaluationBlocks);
        }

        public string Name
        {
            get { return name; }
        }

        public IReadOnlyList<AIEvaluationBlock> EvaluationBlocks
        {
            get { return evaluationBlocks.Entries; }
        }

        public IReadOnlyList<AIStateTopLevelTransition> Transitions
        {
            get { return transitions; }
        }
    }
}
