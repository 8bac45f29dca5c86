/*
 * Groups combat encounters into lists. Each list carries an inclusive layer range and a tier. Each
 * encounter in a list carries a choice weight and an optional inclusive rank range switched on by
 * filterByRank. These values are only stored here, and no selection happens in these types.
 */
using LansaLix.SharedDataLoader;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.WorldGen
{
	[CreateAssetMenu(menuName = "Artemis/WorldEd/Encounter Set")]
	public class CombatEncounterSet : BaseData, INameable
	{
		public List<CombatEncounterList> CombatEncounterLists => _combatEncounterLists;

		public string NameKey => friendlyName;
		public string DebugName => $"{nameof(CombatEncounterSet)}-{name} ({NameKey} {Guid})";
		
		public string friendlyName = string.Empty;
		
		[SerializeField]
		private List<CombatEncounterList> _combatEncounterLists = new List<CombatEncounterList>();
	}
	
	[Serializable]
	public class CombatEncounterList
	{
		public List<CombatEncounterWithWeight> CombatEncounters => _combatEncounters;
		public int MinLayerInclusive => _minLayerInclusive;
		public int MaxLayerInclusive => _maxLayerInclusive;
		public int Tier => _tier;

		[SerializeField]
		private List<CombatEncounterWithWeight> _combatEncounters = new List<CombatEncounterWithWeight>();
		
		[SerializeField]
		private int _minLayerInclusive;
		/// <summary>
		/// Defaults give a new list a layer range of 0 to 99 inclusive and a tier of -1.
		/// </summary>
		[SerializeField]
		private int _maxLayerInclusive = 99;
		[SerializeField]
		private int _tier = -1;
	}

	[Serializable]
	public class CombatEncounterWithWeight
	{
		public CombatEncounter CombatEncounter => combatEncounter;
		public int ChoiceWeight => choiceWeight;
		public bool FilterByRank => filterByRank;
		public int MinRankInclusive => minRankInclusive;
		public int MaxRankInclusive => maxRankInclusive;
		
		[SerializeField] [AssertNotNull]
		private CombatEncounter combatEncounter;

		/// <summary>
		/// The weight starts at 0 unless it is set in the asset.
		/// </summary>
		[SerializeField]
		private int choiceWeight;

		/// <summary>
		/// The rank bounds are inclusive and default to 0 through 10000. They are stored whether or
		/// not filterByRank is set.
		/// </summary>
		[SerializeField]
		private bool filterByRank;
		[SerializeField]
		private int minRankInclusive;
		[SerializeField]
		private int maxRankInclusive = 10000;
	}
}
