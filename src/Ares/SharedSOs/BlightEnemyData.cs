/*
 * Serialized enemy entry that stores a unit data reference as a GUID string, together with a rank
 * filter.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs{
    
	[Serializable]
	public class BlightEnemyData
	{
		public string Name => "Enemy";

		[ScriptableObjectToGuid("Enemy", typeof(UnitData))]
		public string enemyUnitDataId;
		public CombatEncounterEnemyDataRankFilter rankFilter = new CombatEncounterEnemyDataRankFilter();
	}
}
