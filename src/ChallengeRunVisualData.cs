using System.Collections.Generic;
using LansaLix.Ares;
using UnityEngine;
using LansaLix.Ares.SharedSOs;

namespace LansaLix
{
	/// <summary>
	/// Preloaded data assets that need to be available for additional use cases of the character visual info.
	///
	/// Primarily, this should be used for meta game data, that which is flavor, independent of the backing
	/// game data, that mode and animations and other such things.
	/// </summary>
	[CreateAssetMenu(fileName = "ChallengeRunVisualData", menuName = "Artemis /AllGameData/ChallengeRunVisualData")]
	public sealed class ChallengeRunVisualData : ScriptableObject
	{
		/// <summary>
		/// Read-only view of the serialized list; callers cannot change it through this property.
		/// </summary>
		public IReadOnlyList<ChallengeRunData> ChallengeRunDatas => challengeRunDatas;

		[SerializeField]
		private List<ChallengeRunData> challengeRunDatas = new();
	}
}
