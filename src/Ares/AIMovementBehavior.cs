/*
 * Holds the tunable weights for scoring candidate AI movement positions, each stored as a
 * FixWrapper and returned as Fix. MaxScore combines a subset of them into an upper bound for
 * callers.
 */
using System;
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares
{
	[Serializable]
	public class AIMovementBehavior
	{
		[SerializeField]
		private FixWrapper distanceFromPreferredRadiusScoreWeight = new FixWrapper(0.625f);
		[SerializeField]
		private FixWrapper distanceFromPreferredPositionScoreWeight = new FixWrapper(0.25f);
		[SerializeField]
		private FixWrapper distanceBehindTargetPosPlaneScoreWeight = new FixWrapper(0.25f);
		[SerializeField]
		private FixWrapper distanceFromBestGlobalPathScoreWeight = new FixWrapper(0.25f);
		[SerializeField]
		private FixWrapper threatAvoidanceWeight = new FixWrapper(2f);
		[SerializeField]
		private FixWrapper spreadBehaviorWeight = new FixWrapper(1f);
		[SerializeField]
		private FixWrapper swarmBehaviorWeight = new FixWrapper(100f);
		[SerializeField]
		private FixWrapper centerPreferenceWeight = new FixWrapper(1f);

		public Fix DistanceFromPreferredRadiusScoreWeight
		{
			get { return distanceFromPreferredRadiusScoreWeight.ToFix(); }
		}

		public Fix DistanceFromPreferredPositionScoreWeight
		{
			get { return distanceFromPreferredPositionScoreWeight.ToFix(); }
		}
		
		public Fix DistanceBehindTargetPosPlaneScoreWeight
		{
			get { return distanceBehindTargetPosPlaneScoreWeight.ToFix(); }
		}
		
		public Fix DistanceFromBestGlobalPathScoreWeight
		{
			get { return distanceFromBestGlobalPathScoreWeight.ToFix(); }
		}
		
		public Fix ThreatAvoidanceWeight
		{
			get { return threatAvoidanceWeight.ToFix(); }
		}
		
		/// <summary>
		/// Sums only the preferred-radius, preferred-position and behind-plane weights; with
		/// defaults that is 0.625 + 0.25 + 0.25 = 1.125. The global path, threat, spread, swarm and
		/// center weights are left out.
		/// </summary>
		public Fix MaxScore => distanceFromPreferredRadiusScoreWeight.ToFix() + distanceFromPreferredPositionScoreWeight.ToFix() + distanceBehindTargetPosPlaneScoreWeight.ToFix();
		
		public Fix SpreadBehaviorWeight
		{
			get { return spreadBehaviorWeight.ToFix(); }
		}
		
		public Fix SwarmBehaviorWeight
		{
			get { return swarmBehaviorWeight.ToFix(); }
		}
		
		public Fix CenterPreferenceWeight
		{
			get { return centerPreferenceWeight.ToFix(); }
		}
	}
}
