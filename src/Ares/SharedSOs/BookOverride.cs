using UnityEngine;
using System;

namespace LansaLix.Ares.SharedSOs
{
	/// <summary>
	/// Links a stage book to the status effect that unlocks it; both references are marked
	/// AssertNotNull and exposed read-only.
	/// </summary>
	[Serializable]
	public sealed class BookOverride
	{
		public StatusEffectData UnlockedByStatusEffect => unlockedByStatusEffect;

		public StageBookData Book => book;

		[SerializeField]
		[AssertNotNull]
		private StatusEffectData unlockedByStatusEffect;

		[AssertNotNull]
		[SerializeField]
		private StageBookData book;
	}
}
