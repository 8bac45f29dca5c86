using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// One block of AI actions evaluated together; an action's index in the block keys its
    /// cooldown, so the order of the list matters.
    /// </summary>
    [Serializable]
    public sealed class AIEvaluationBlock
    {
        [SerializeField]
        private List<AIActionDataWrapper> actions = new List<AIActionDataWrapper>();

        public IReadOnlyList<AIActionDataWrapper> GetActions()
        {
            return actions;
        }
    }
}
