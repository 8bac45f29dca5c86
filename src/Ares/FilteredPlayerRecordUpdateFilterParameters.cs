/*
 * Stores filter criteria for a player record update: lists of status effects, units, character
 * classes, run types and action tags, plus four independent flags for ranked, unranked,
 * multiplayer and solo play. The lists start empty rather than null. Each property is an
 * IReadOnlyList view of its backing list, not a copy. The class only stores these settings. How
 * they are applied, including what happens when both rankedOnly and unrankedOnly are true, is up
 * to the code that reads them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    [System.Serializable]
	public class FilteredPlayerRecordUpdateFilterParameters
	{
		[SerializeField] private List<StatusEffectData> statusEffects = new List<StatusEffectData>();
		[SerializeField] private List<UnitData> validUnits = new List<UnitData>();
		[SerializeField] private List<CharacterClassData> validCharacterClasses = new List<CharacterClassData>();
		[SerializeField] private List<RunType> validRunTypes = new List<RunType>();
		[SerializeField] private List<ActionTagData> validActionTagDatas = new List<ActionTagData>();
		/// <summary>
		/// Each flag defaults to false unless serialized data sets it.
		/// </summary>
		[SerializeField] private bool rankedOnly;
		[SerializeField] private bool unrankedOnly;
		[SerializeField] private bool multiplayerOnly;
		[SerializeField] private bool soloPlayerOnly;

		public IReadOnlyList<StatusEffectData> StatusEffects => statusEffects;
		public IReadOnlyList<UnitData> ValidUnits => validUnits;
		public IReadOnlyList<CharacterClassData> ValidCharacterClasses => validCharacterClasses;
		public IReadOnlyList<RunType> ValidRunTypes => validRunTypes;
		public IReadOnlyList<ActionTagData> ValidActionTagDatas => validActionTagDatas;

		public bool MultiplayerOnly => multiplayerOnly;
		public bool SoloPlayerOnly => soloPlayerOnly;
		public bool RankedOnly => rankedOnly;
		public bool UnrankedOnly => unrankedOnly;

	}
}
