namespace LansaLix.Ares {
	using System;
	using UnityEngine;
	using SharedDataLoader;
	using SharedSOs;
	using Random = System.Random;

	// All fields need to be marked with the Serializable attribute in order to be serialized by our custom serializer.
	// Any non-serializable field is required to be documented here for auditing purposes as to why it can remain lacking the Serializable attribute:

	[Serializable]
	public class CombatEncounterEnemyData {
		/// <summary>
		/// Read as the number of this enemy to spawn.
		/// </summary>
		public int enemyCount; // This is serialized using the .Net serializer
		[ScriptableObjectToGuid("Enemy", typeof(UnitData))]
		public string enemyUnitDataId = null;

		public string Name {
			get {
				return "Enemy";
			}
		}

		/// <summary>
		/// Rank filtering is off by default; when enabled, the default range is 0 to 10000.
		/// </summary>
		public CombatEncounterEnemyDataRankFilter rankFilter = new CombatEncounterEnemyDataRankFilter();
	}

	[Serializable]
	public class CombatEncounterEnemyDataRankFilter {
		public bool filterByRank = false;
		public int minRank;
		public int maxRank = 10000;
	}
}
