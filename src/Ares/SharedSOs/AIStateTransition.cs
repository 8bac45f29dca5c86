/*
 * Serialized holder for the name of the state an AI transition moves to, read either raw or
 * through a try-get.
 */
using System;
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class AIStateTransition
    {
        [SerializeField]
        private string                              transitionToStateName       = string.Empty;

        public string TransitionToStateName => transitionToStateName;
        /// <summary>
        /// Null and empty names both count as absent; value still receives the raw field, so it can
        /// be an empty string.
        /// </summary>
        public bool TryGetTransitionToStateName(out string value){
            var hasValue = string.IsNullOrEmpty(transitionToStateName) == false;
            value = transitionToStateName;
            return hasValue;
        }
    }
}
