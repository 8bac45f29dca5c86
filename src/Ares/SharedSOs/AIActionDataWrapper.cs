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
    [Serializable][AssertNotNullCustom]
    public sealed class AIActionDataWrapper
    {
        [SerializeField]
        private AIActionType actionType;
        [SerializeField]
        private TargetFilterMode targetUnitPositionFilter;
        [SerializeField]
        private int cooldown;
        [SerializeField]
        [Range(0, 100)]
        private int oddsToStartOnCooldown;
        [SerializeField]
        [Range(0, 100)]
        private int oddsToGoOnCooldown;
        [SerializeField]
        private TeamAlignment targetTeamFilter = TeamAlignment.Friendly | TeamAlignment.Opponent;
        [SerializeField]
        private List<AIActionCondition> conditions = new List<AIActionCondition>();
        [SerializeField]
        private AIAbilityData aiAbilityData;
        [SerializeField]
        private AIMovementData aiMovementData;
        [SerializeField]
        private AIStateTransition stateTransition;



        public AIActionType GetActionType() => actionType;
        public bool IsAbility => actionType == AIActionType.Ability;
        public bool IsMovement => actionType == AIActionType.Movement;
        public TeamAlignment GetTargetUnitTeamFilter() => targetTeamFilter;
        public TargetFilterMode GetTargetUnitPositionFilter() => targetUnitPositionFilter;
        public int GetCooldown() => cooldown;
        public int GetOddsToStartOnCooldown() => oddsToStartOnCooldown;
        public int GetOddsToGoOnCooldown() => oddsToGoOnCooldown;
        public IEnumerable<AIActionCondition> GetConditions() => conditions;
        public bool TryGetAbility(out AIAbilityData value)
        {
            value = null;
            bool hasValue = false;
            if (actionType == AIActionType.Ability && aiAbilityData != null)
            {
                value = aiAbilityData;
                hasValue = true;
            }
            return hasValue;
        }
        public bool TryGetMovement(out AIMovementData value)
        {
            value = null;
            bool hasValue = false;
            if (actionType == AIActionType.Movement && aiMovementData != null)
            {
                value = aiMovementData;
                hasValue = true;
            }
            return hasValue;
        }
        public bool TryGetDirectAttackMovementData(out AIMovementData movementData)
        {
            movementData = null;
            bool success = false;
            if (actionType == AIActionType.Ability && aiAbilityData != null && aiMovementData != null && aiAbilityData.GetTiming() == AIActionTimingType.OnNextTurnDirectAttack)
            {
                movementData = aiMovementData;
                success = true;
            }
            return success;
        }
        public bool TryGetStateTransition(out AIStateTransition value)
        {
            bool hasValue = stateTransition != null;
            value = stateTransition;
            return hasValue;
        }
        public string DebugName
        {
            get
            {
                string name;
                if (IsAbility && TryGetAbility(out var aiAbility))
                {
                    name = aiAbility.GetAbility().DebugName;
                }
                else if (IsMovement && TryGetMovement(out var aiMovement))
                {
                    name = "Movement";
                }
                else
                {
                    name = $"<unknown action type>";
                }

                return name;
            }
        }
    }
}
