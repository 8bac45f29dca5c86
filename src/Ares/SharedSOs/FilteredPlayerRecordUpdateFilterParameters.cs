/*
 * Serializable filter criteria for a player record update: lists of status effects, units,
 * character classes, run types and action tags, plus flags for ranked, unranked, multiplayer and
 * solo play. The lists are exposed only as read-only views of the stored lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares.SharedSOs{
	[Serializable]
	public class FilteredPlayerRecordUpdateFilterParameters {
		
		[SerializeField]
		private List<StatusEffectData>  statusEffects = new List<StatusEffectData>();
		[SerializeField]
		private List<UnitData>          validUnits = new List<UnitData>();
		[SerializeField]
		private List<CharacterClassData> validCharacterClasses = new List<CharacterClassData>();
		[SerializeField]
		private List<RunType>           validRunTypes = new List<RunType>();
		[SerializeField]
		private List<ActionTagData>     validActionTagDatas = new List<ActionTagData>();
		/// <summary>
		/// Ranked and unranked, and multiplayer and solo, are independent fields; nothing here
		/// stops both of a pair from being set.
		/// </summary>
		[SerializeField]
		private bool                    rankedOnly;
		[SerializeField]
		private bool                    unrankedOnly;
		[SerializeField]
		private bool                    multiplayerOnly;
		[SerializeField]
		private bool                    soloPlayerOnly;
        
		/// <summary>
		/// Each view is the stored list itself, so edits to the serialized data show through, but
		/// the interface offers no way to add or remove entries.
		/// </summary>
		public System.Collections.Generic.IReadOnlyList<StatusEffectData> StatusEffects => statusEffects;
		public System.Collections.Generic.IReadOnlyList<UnitData> ValidUnits => validUnits;
		public System.Collections.Generic.IReadOnlyList<CharacterClassData> ValidCharacterClasses => validCharacterClasses;
		public System.Collections.Generic.IReadOnlyList<RunType> ValidRunTypes => validRunTypes;
		public System.Collections.Generic.IReadOnlyList<ActionTagData> ValidActionTagDatas => validActionTagDatas;
		public bool MultiplayerOnly => multiplayerOnly;
		public bool SoloPlayerOnly => soloPlayerOnly;
		public bool RankedOnly => rankedOnly;
		public bool UnrankedOnly => unrankedOnly;
	}
}
