/*
 * Evaluates one designer-configured AI condition by comparing a caller-supplied value against a
 * stored integer threshold with a stored operator. Callers use IsConditionMet when they have a
 * maximum that lets the value be read as a percent. They use
 * IsConditionMetWithNoMaxValuePercentWontWork when they only have an absolute value. Both entry
 * points assert that the condition type allows that kind of comparison, then share
 * IsConditionMetImpl. Status-effect conditions keep their effect asset separately, and it is read
 * through TryGetStatusEffect.
 */
using System;
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares
{
	[Serializable]
	public sealed class AIActionCondition
	{
		[SerializeField]
		private AIActionConditionType conditionType;
		[SerializeField]
		private AIActionConditionOperatorType conditionOperator;
		/// <summary>
		/// Compared directly when valueType is absolute. For Percent it is read as a whole percent,
		/// so 25 means a quarter of the maximum.
		/// </summary>
		[SerializeField]
		private int value;
		[SerializeField]
		private AIActionConditionValueType valueType;
		[SerializeField]
		private StatusEffectData statusEffect;

		public bool IsConditionMetWithNoMaxValuePercentWontWork(Fix actualValue)
		{
			Log.Assert(LogGroups.Gameplay, GetConditionMetaType(conditionType).HasFlag(ConditionMetaType.AbsoluteNumeric), $"Tried to evaluate a condition type that doesn't support an absolute value comparison: {conditionType}");
			Log.Assert(LogGroups.Gameplay, valueType != AIActionConditionValueType.Percent, "Tried to check AI action against a percent value without providing a maximum value");
			// Passes -1 as the maximum. That value is only used on the Percent path, which the
			// assert above reports as misuse.
			return IsConditionMetImpl(actualValue, actualMaxValue: -1);
		}

		public bool IsConditionMet(Fix actualValue, Fix actualMaxValue)
		{
			// Only types mapped to RelativeNumeric or Boolean pass this check; the distance and
			// ally-count types are AbsoluteNumeric only.
			Log.Assert(LogGroups.Gameplay, GetConditionMetaType(conditionType).HasFlag(ConditionMetaType.RelativeNumeric), $"Tried to evaluate a condition type that doesn't support a relative value (percent) comparison: {conditionType}");
			return IsConditionMetImpl(actualValue, actualMaxValue);
		}
		
		private bool IsConditionMetImpl(Fix actualValue, Fix actualMaxValue)
		{
			Log.Assert(LogGroups.Gameplay, conditionType != AIActionConditionType.None, "Tried to check AI ability condition when condition type was not set");
			Log.Assert(LogGroups.Gameplay, conditionOperator != AIActionConditionOperatorType.None, "Tried to check AI ability condition when condition operator was not set");
			Log.Assert(LogGroups.Gameplay, valueType != AIActionConditionValueType.None, "Tried to check AI ability condition when condition value type was not set");

			bool conditionMet = false;
			Fix actualConditionValue = actualValue;
			Fix comparisonValue = value;
			// Example: actualValue 30, actualMaxValue 120 and value 25 give 30/120 = 0.25 against
			// 25/100 = 0.25. Equal is met and LessThan is not.
			if(valueType == AIActionConditionValueType.Percent)
			{
				// A zero maximum yields a ratio of zero instead of dividing by zero.
				actualConditionValue = actualMaxValue != (Fix)0 ? actualValue / actualMaxValue : (Fix)0;
				comparisonValue = ((Fix)value) / (Fix)100;
			}

			// Any operator without a case, including None, leaves conditionMet false.
			switch(conditionOperator)
			{
				case AIActionConditionOperatorType.Equal:
					conditionMet = actualConditionValue == comparisonValue;
					break;
				case AIActionConditionOperatorType.NotEqual:
					conditionMet = actualConditionValue != comparisonValue;
					break;
				case AIActionConditionOperatorType.LessThan:
					conditionMet = actualConditionValue < comparisonValue;
					break;
				case AIActionConditionOperatorType.GreaterThan:
					conditionMet = actualConditionValue > comparisonValue;
					break;
				case AIActionConditionOperatorType.LessThanOrEqual:
					conditionMet = actualConditionValue <= comparisonValue;
					break;
				case AIActionConditionOperatorType.GreaterThanOrEqual:
					conditionMet = actualConditionValue >= comparisonValue;
					break;
			}

			return conditionMet;
		}

		private static ConditionMetaType GetConditionMetaType(AIActionConditionType conditionType)
		{
			// Types without a case, including None, map to None. None carries neither flag, so it
			// fails the assert in both public entry points.
			ConditionMetaType conditionEvalType = ConditionMetaType.None;
			
			switch(conditionType)
			{
				case AIActionConditionType.SelfHealth:
					conditionEvalType = ConditionMetaType.Boolean;
					break;
				case AIActionConditionType.DistanceToAlly:
					conditionEvalType = ConditionMetaType.AbsoluteNumeric;
					break;
				case AIActionConditionType.DistanceToEnemy:
					conditionEvalType = ConditionMetaType.AbsoluteNumeric;
					break;
				case AIActionConditionType.TargetInRange:
					conditionEvalType = ConditionMetaType.Boolean;
					break;
				case AIActionConditionType.SelfHasStatusEffect:
					conditionEvalType = ConditionMetaType.Boolean;
					break;
				case AIActionConditionType.SelfDoesNotHaveStatusEffect:
					conditionEvalType = ConditionMetaType.Boolean;
					break;
				case AIActionConditionType.NumberOfAlliesAlive:
					conditionEvalType = ConditionMetaType.AbsoluteNumeric;
					break;
			}

			return conditionEvalType;
		}

		public AIActionConditionType GetConditionType()
		{
			return conditionType;
		}

		public AIActionConditionOperatorType GetOperator()
		{
			return conditionOperator;
		}

		public int GetValue()
		{
			return value;
		}

		public AIActionConditionValueType GetValueType()
		{
			return valueType;
		}

		/// <summary>
		/// Returns false when no effect is assigned; the out value then holds the unassigned field.
		/// </summary>
		public bool TryGetStatusEffect(out StatusEffectData statusEffect)
		{
			bool hasStatusEffect = this.statusEffect != null;
			statusEffect = this.statusEffect;
			return hasStatusEffect;
		}
		
		[Flags]
		private enum ConditionMetaType
		{
			None = 0,
			AbsoluteNumeric = 1 << 0,
			RelativeNumeric = 1 << 1,
			/// <summary>
			/// Boolean sets both bits, so a Boolean condition passes the HasFlag check of either
			/// public method.
			/// </summary>
			Boolean = AbsoluteNumeric | RelativeNumeric,
		}
	}
}
