/*
 * Holds the movement settings of one AI action: preferred distance, distance cap, threat avoidance
 * and spread radii, and optional custom move-to arc, percent and facing values. Fixed-point fields
 * are converted with ToFix on each read.
 */
using System;
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares
{
	[Serializable]
	public sealed class AIMovementData
	{
		/// <summary>
		/// Defaults to -1 rather than zero; callers read the raw value through
		/// GetPreferredDistance.
		/// </summary>
		[SerializeField]
		private FixWrapper preferredDistance = new FixWrapper((Fix)(-1)); 
		[SerializeField]
		private FixWrapper movementDistanceCap;
		[SerializeField]
		private bool canMoveToReachTarget = true;

		/// <summary>
		/// Paired with moveToArc and moveToPercent below. Their getters return those values
		/// whatever this flag holds, so callers check IsCustomMoveToBehavior first.
		/// </summary>
		[SerializeField]
		private bool isCustomMoveToBehavior;
		/// <summary>
		/// This radius and the spread preferred radius both default to 3 units.
		/// </summary>
		[SerializeField]
		private FixWrapper threatAvoidanceRadius = new FixWrapper((Fix)3); 
		[SerializeField]
		private FixWrapper moveToArc;
		[SerializeField]
		private FixWrapper moveToPercent;

		/// <summary>
		/// Paired with moveToFacingArc, whose getter also ignores this flag.
		/// </summary>
		[SerializeField]
		private bool isCustomMoveToFacingBehavior;
		[SerializeField]
		private FixWrapper moveToFacingArc;
		[SerializeField]
		private AIStateMovementBehaviorFlag aiStateMovementBehaviorFlag;
		[SerializeField]
		private AIBehaviorType aiMovementBehaviorTarget;
		[SerializeField]
		private FixWrapper spreadBehaviorPreferredRadius = new FixWrapper((Fix)3); 
		
		public Fix GetPreferredDistance()
		{
			return preferredDistance.ToFix();
		}

		public bool GetCanMoveToReachTarget()
		{
			return canMoveToReachTarget;
		}

		public Fix GetMovementDistanceCap()
		{
			return movementDistanceCap.ToFix();
		}

		public bool IsCustomMoveToBehavior()
		{
			return isCustomMoveToBehavior;
		}
		
		public Fix GetCustomMoveToArc()
		{
			return moveToArc.ToFix();
		}

		public Fix GetCustomMoveToPercent()
		{
			return moveToPercent.ToFix();
		}
		
		public Fix GetCustomMoveToFacingArc()
		{
			return moveToFacingArc.ToFix();
		}
		
		public bool GetIsCustomMoveToFacingBehavior()
		{
			return isCustomMoveToFacingBehavior;
		}

		public AIStateMovementBehaviorFlag GetAIStateMovementBehaviorFlag()
		{
			return aiStateMovementBehaviorFlag;
		}

		public Fix ThreatAvoidanceRadius { get { return threatAvoidanceRadius.ToFix(); } }		

		public AIBehaviorType AiMovementBehaviorTarget { get { return aiMovementBehaviorTarget; } }
		
		public Fix GetSpreadBehaviorPreferredRadius()
		{
			return spreadBehaviorPreferredRadius.ToFix();
		}		
	}
}
