using System.Collections.Generic;
using System;
using UnityEngine;

#if LANSALIX_LOGGING_ENABLED
using LansaLix.Logging;
#else
using Log_Guard = System.Diagnostics.ConditionalAttribute;
#endif


namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public class AIState
    {
        [SerializeField] [AssertNotNull]
        private string name = string.Empty;
        [SerializeField]
        private GenericSerializedListData<AIEvaluationBlock> evaluationBlocks = new GenericSerializedListData<AIEvaluationBlock>();
        [SerializeField]
        private List<AIStateTopLevelTransition> transitions = new List<AIStateTopLevelTransition>();

        public AIState()
        {}

        public AIState(string setName, IEnumerable<AIEvaluationBlock> setEvaluationBlocks)
        {
            name = setName;
            evaluationBlocks.Entries.AddRange(setEvaluationBlocks);
        }


        public string Name => name;
        public IReadOnlyList<AIEvaluationBlock> EvaluationBlocks => evaluationBlocks.Entries;
        public IReadOnlyList<AIStateTopLevelTransition> Transitions => transitions;
    }
}
