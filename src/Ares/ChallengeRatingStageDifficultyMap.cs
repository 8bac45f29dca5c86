/*
 * Maps challenge ratings to stage difficulties through a designer-edited list of pairs. Unmapped
 * ratings pass through unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
	[Serializable]
	public class ChallengeRatingStageDifficultyMap
	{
		[Serializable]
		public class ChallengeRatingStageDifficultyTuple
		{
			[SerializeField]
			private int challengeRating;
			[SerializeField]
			private int stageDifficulty;

			public int ChallengeRating
			{
				get { return challengeRating; }
			}

			public int StageDifficulty
			{
				get { return stageDifficulty; }
			}
		}
		
		[SerializeField]
		private List<ChallengeRatingStageDifficultyTuple> map = new List<ChallengeRatingStageDifficultyTuple>();

		public int StageDifficultyForChallengeRating(int challengeRating)
		{
			// A linear scan that returns the first match, so with duplicate ratings the later
			// entries are ignored.
			foreach (var item in map)
			{
				if (item.ChallengeRating == challengeRating)
				{
					return item.StageDifficulty;
				}
			}

			// Example: with no entry for rating 7, this logs a warning and returns 7.
			Log.Warning(LogGroups.Gameplay, $"There is no stage difficulty specified for stage with challenge rating {challengeRating}. Defaulting to the challenge rating itself.");
			return challengeRating;
		}
	}
}
