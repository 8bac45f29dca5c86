/*
 * Holds the designer-set settings for one AI ability action and exposes them through read-only
 * getters; the shown members have no setters. The fixed-point fields are stored as FixWrapper and
 * converted with ToFix on each read, so callers always receive Fix values.
 */
using System;
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares
{
	[Serializable]
	public sealed class AIAbilityData
	{
		[SerializeField]
		private AbilityData abilityData;
		/// <summary>
		/// Defaults to true, so a newly added ability entry requires reaching its target unless a
		/// designer clears it.
		/// </summary>
		[SerializeField]
		private bool abilityMustReachTarget = true;
		[SerializeField]
		private bool playAnimationIfNoTargetsHit = true;
		[SerializeField]
		private AIActionTimingType timing;
		/// <summary>
		/// Defaults to AimAtAttacker rather than the enum's first member.
		/// </summary>
		[SerializeField]
		private AIActionIntentTargetOnHitBehavior intentTargetOnHitBehavior = AIActionIntentTargetOnHitBehavior.AimAtAttacker;
		[SerializeField]
		private bool aimAtAttackerOnAllyKilled;
		[SerializeField]
		private AIActionIntentType intent;
		[SerializeField]
		private StatusEffectData countdownStatusEffect;
		[SerializeField]
		private AIStateTargetBehaviorFlag aiStateTargetBehaviorFlag;
		/// <summary>
		/// Starts at zero, and the radius below starts at one unit. Both are read through the
		/// GetThreatOverlap getters, whose names differ from these fields.
		/// </summary>
		[SerializeField]
		private FixWrapper aiTargetOverlapAvoidanceWeight = FixWrapper.Zero;
		[SerializeField]
		private FixWrapper aiTargetOverlapRadius = new FixWrapper(1f);

		public AbilityData GetAbility()
		{
			return abilityData;
		}

		public bool GetAbilityMustReachTarget()
		{
			return abilityMustReachTarget;
		}

		public bool GetPlayAnimationIfNoTargetsHit()
		{
			return playAnimationIfNoTargetsHit;
		}

		public AIActionTimingType GetTiming()
		{
			return timing;
		}

		public AIActionIntentTargetOnHitBehavior GetIntentTargetOnHitBehavior()
		{
			return intentTargetOnHitBehavior;
		}

		public AIActionIntentType GetIntent()
		{
			return intent;
		}

		public StatusEffectData CountdownStatusEffect { get { return countdownStatusEffect; } }

		/// <summary>
		/// True whenever a countdown status effect is assigned; test it before using
		/// CountdownStatusEffect to avoid working with a null reference.
		/// </summary>
		public bool HasCountdownStatusEffect { get { return countdownStatusEffect != null;} }		

		public AIStateTargetBehaviorFlag GetAIStateTargetBehaviorFlag()
		{
			return aiStateTargetBehaviorFlag;
		}

		public Fix GetThreatOverlapAvoidanceWeight()
		{
			return aiTargetOverlapAvoidanceWeight.ToFix();
		}

		public Fix GetThreatOverlapRadius()
		{
			return aiTargetOverlapRadius.ToFix();
		}

		public bool AimAtAttackerOnAllyKilled { get { return aimAtAttackerOnAllyKilled; } }
	}
}
