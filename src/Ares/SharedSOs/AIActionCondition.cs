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
    public sealed class AIActionCondition
    {
        [SerializeField]
        private AIActionConditionType conditionType;
        [SerializeField]
        private AIActionConditionOperatorType conditionOperator;
        [SerializeField]
        private int value;
        [SerializeField]
        private AIActionConditionValueType valueType;
        [SerializeField]
        private StatusEffectData statusEffect;



        public bool IsConditionMetWithNoMaxValuePercentWontWork(FixedPointy.Fix actualValue)
        {
            Log.Assert(LogGroups.Gameplay, GetConditionMetaType(conditionType).HasFlag(ConditionMetaType.AbsoluteNumeric), $"Tried to evaluate a condition type that doesn't support an absolute value comparison: {conditionType}");
            Log.Assert(LogGroups.Gameplay, valueType != AIActionConditionValueType.Percent, "Tried to check AI action against a percent value without providing a maximum value");
            return IsConditionMetImpl(actualValue, -1);
        }

        public bool IsConditionMet(FixedPointy.Fix actualValue, FixedPointy.Fix actualMaxValue)
        {
            Log.Assert(LogGroups.Gameplay, GetConditionMetaType(conditionType).HasFlag(ConditionMetaType.RelativeNumeric), $"Tried to evaluate a condition type that doesn't support a relative value (percent) comparison: {conditionType}");
            return IsConditionMetImpl(actualValue, actualMaxValue);
        }

        [Flags]
        private enum ConditionMetaType
        {
            None = 0,
            AbsoluteNumeric = (1 << 0),
            RelativeNumeric = (1 << 1),
            Boolean = AbsoluteNumeric | RelativeNumeric
        }
        private static ConditionMetaType GetConditionMetaType(AIActionConditionType conditionType)
        {
            var metaType = ConditionMetaType.None;
            switch (conditionType)
            {
                case AIActionConditionType.SelfHealth:
                    metaType = ConditionMetaType.Boolean;
                    break;

                case AIActionConditionType.DistanceToAlly:
                    metaType = ConditionMetaType.AbsoluteNumeric;
                    break;

                case AIActionConditionType.DistanceToEnemy:
                    metaType = ConditionMetaType.AbsoluteNumeric;
                    break;

                case AIActionConditionType.TargetInRange:
                    metaType = ConditionMetaType.Boolean;
                    break;

                case AIActionConditionType.SelfHasStatusEffect:
                    metaType = ConditionMetaType.Boolean;
                    break;

                case AIActionConditionType.SelfDoesNotHaveStatusEffect:
                    metaType = ConditionMetaType.Boolean;
                    break;

                case AIActionConditionType.NumberOfAlliesAlive:
                    metaType = ConditionMetaType.AbsoluteNumeric;
                    break;
            }

            return metaType;
        }

        private bool IsConditionMetImpl(FixedPointy.Fix actualValue, FixedPointy.Fix actualMaxValue)
        {
            Log.Assert(LogGroups.Gameplay, conditionType != AIActionConditionType.None, "Tried to check AI ability condition when condition type was not set");
            Log.Assert(LogGroups.Gameplay, conditionOperator != AIActionConditionOperatorType.None, "Tried to check AI ability condition when condition operator was not set");
            Log.Assert(LogGroups.Gameplay, valueType != AIActionConditionValueType.None, "Tried to check AI ability condition when condition value type was not set");

            bool conditionSucceeded = false;

            var convertedActualValue = actualValue;
            var convertedRequiredValue = (FixedPointy.Fix)value;
            if (valueType == AIActionConditionValueType.Percent)
            {
                convertedActualValue = actualMaxValue != 0 ? actualValue / actualMaxValue : 0;
                convertedRequiredValue = value / (FixedPointy.Fix)100;
            }

            switch (conditionOperator)
            {
                case AIActionConditionOperatorType.Equal:
                    conditionSucceeded = convertedActualValue == convertedRequiredValue;
                    break;
                case AIActionConditionOperatorType.NotEqual:
                    conditionSucceeded = convertedActualValue != convertedRequiredValue;
                    break;
                case AIActionConditionOperatorType.LessThan:
                    conditionSucceeded = convertedActualValue < convertedRequiredValue;
                    break;
                case AIActionConditionOperatorType.GreaterThan:
                    conditionSucceeded = convertedActualValue > convertedRequiredValue;
                    break;
                case AIActionConditionOperatorType.LessThanOrEqual:
                    conditionSucceeded = convertedActualValue <= convertedRequiredValue;
                    break;
                case AIActionConditionOperatorType.GreaterThanOrEqual:
                    conditionSucceeded = convertedActualValue >= convertedRequiredValue;
                    break;
            }

            return conditionSucceeded;
        }

        public AIActionConditionType GetConditionType() => conditionType;
        public AIActionConditionOperatorType GetOperator() => conditionOperator;
        public int GetValue() => value;
        public AIActionConditionValueType GetValueType() => valueType;

        public bool TryGetStatusEffect(out StatusEffectData statusEffect)
        {
            bool hasEffect = this.statusEffect != null;
            statusEffect = this.statusEffect;
            return hasEffect;
        }
    }
}
