/*
 * A reusable asset, created from the Artemis menu, that holds a list of stat entries and a list of
 * status-effect entries. It fulfils IEquipmentAttributes by returning those same lists as
 * read-only views.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
	[CreateAssetMenu(menuName = "Artemis/AttributeEntryListReference")]
	public sealed class AttributeEntryListReference : ScriptableObject, IEquipmentAttributes
	{
		[SerializeField]
		private StatEntryListData statEntryList = new StatEntryListData();

		[SerializeField]
		private StatusEffectEntryListData statusEffectEntryList = new StatusEffectEntryListData();

		/// <summary>
		/// Returns the live list, so changes made through it alter the asset's data.
		/// </summary>
		public List<StatEntryData> StatEntries => statEntryList.StatEntries;

		public List<StatusEffectEntryData> StatusEffectEntries => statusEffectEntryList.StatusEffectEntries;

		public IReadOnlyList<StatEntryData> GetEquipmentAttributeStatEntries()
		{
			return StatEntries;
		}

		public IReadOnlyList<StatusEffectEntryData> GetEquipmentAttributeStatusEffectEntries()
		{
			return StatusEffectEntries;
		}
	}
}
