/*
 * Maps a challenge rating to a stage difficulty through an inspector-edited list of pairs, which
 * is searched linearly on every lookup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs{
	
	[System.Serializable]
	public class ChallengeRatingStageDifficultyMap {
		
		[SerializeField]
		private List<ChallengeRatingStageDifficultyTuple> map = new List<ChallengeRatingStageDifficultyTuple>();

		public int StageDifficultyForChallengeRating(int challengeRating) {
			
			// The first pair with a matching rating wins, so duplicate ratings later in the list
			// are never reached.
			foreach (var tuple in map) {
				if (tuple.ChallengeRating == challengeRating) {
					return tuple.StageDifficulty;
				}
			}

			// With no match, a warning is logged and the rating itself is returned, so rating 7
			// yields 7; an empty list does this for every rating.
			Log.Warning(LogGroups.Gameplay, $"There is no stage difficulty specified for stage with challenge rating {challengeRating}. Defaulting to the challenge rating itself.");
			return challengeRating;
		}
		
		[System.Serializable]
		public class ChallengeRatingStageDifficultyTuple {
			[SerializeField]
			private int challengeRating;
			[SerializeField]
			private int stageDifficulty;

			public int ChallengeRating => challengeRating;
			public int StageDifficulty => stageDifficulty;
		}
	}
	
}
