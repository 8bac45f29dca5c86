/*
 * Serializable condition that names a loot item and how many are required, one by default.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs{
	
	[Serializable]
	public class InteractionRequireItemCondition {

		[SerializeField]
		private LootData itemData;
		[SerializeField]
		private int count = 1;

		public LootData ItemData => itemData;
		public int Count => count;
	}
}
