using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs {
	// These need to exist because C# does not support tuples with LansaLixDataLoader
	[Serializable]
	public sealed class QuestCompletionItemReward {

		/// <summary>
		/// Starts at one unless the serialized data supplies another value.
		/// </summary>
		[SerializeField]
		private int quantity = 1;

		[SerializeField]
		private LootData lootData;
		
		[SerializeField, Tooltip("Hide Item in UI")]
		private bool hideInUI;

		/// <summary>
		/// Getters only; values are set solely through serialized data.
		/// </summary>
		public LootData LootData => lootData;
		public int Quantity => quantity;
		public bool HideInUI => hideInUI;
	}
}
