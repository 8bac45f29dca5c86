/*
 * Answers whether an equipment or ability matches a search term by checking a block of localized
 * text that is built once per item and kept by Guid. Each public overload picks a text builder and
 * passes it to HasSearchTermInternal, which builds the text on the first lookup and reuses it
 * afterwards. As a result, the text stays in the language that was active when it was built until
 * Clear empties the cache.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using System;
using System.Collections.Generic;

namespace LansaLix {
	public sealed class CollectionSearchCache {
		private readonly Dictionary<string, string> itemTextToSearch = new();

		public void Clear() {
			itemTextToSearch.Clear();
		}

		public bool HasSearchTerm(EquipmentData equipmentData, string searchTerm, LocalizationSystem.State.IReadonly localizationRo) {
			return HasSearchTermInternal(equipmentData, searchTerm, localizationRo, CreateTextToSearchEquipment);
		}

		public bool HasSearchTerm(AbilityData abilityData, string searchTerm, LocalizationSystem.State.IReadonly localizationRo) {
			return HasSearchTermInternal(abilityData, searchTerm, localizationRo, CreateTextToSearchNameAndDescription);
		}

		private bool HasSearchTermInternal<T>(T baseData, string searchTerm, LocalizationSystem.State.IReadonly localizationRo, Func<T, LocalizationSystem.State.IReadonly, string> createTextToSearchFn) where T : BaseData {
            if (!itemTextToSearch.TryGetValue(baseData.Guid, out var textToSearch)) {
				textToSearch = createTextToSearchFn(baseData, localizationRo);
				itemTextToSearch[baseData.Guid] = textToSearch;
			}
			// This is a case-insensitive substring test, so "sword" matches a name of "Iron
			// Sword", and an empty term matches every item.
			return textToSearch.Contains(searchTerm, StringComparison.OrdinalIgnoreCase);
		}

		private static string CreateTextToSearchNameAndDescription<T>(T data, LocalizationSystem.State.IReadonly localizationRo) where T : INameable, IDescribeable {
			using var _ = GenericPools.GetStringBuilder(out var sb);

			// Each part goes on its own line, so a term is matched within one part and not across
			// the line break between parts.
			sb.AppendLine(localizationRo.LocalizeSafe(data.NameKey));
			sb.AppendLine(localizationRo.LocalizeSafe(data.DescriptionKey));

			return sb.ToString();
		}

		private static string CreateTextToSearchEquipment(EquipmentData equipmentData, LocalizationSystem.State.IReadonly localizationRo) {
			using var _ = GenericPools.GetStringBuilder(out var sb);

			sb.AppendLine(localizationRo.LocalizeSafe(equipmentData.NameKey));
			sb.AppendLine(localizationRo.LocalizeSafe(equipmentData.DescriptionKey));
			var attributeData = equipmentData.GetEquipmentAttributeStatEntries();
			foreach (var attribute in attributeData) {
				// Only primary attributes are added, so secondary stat names never make an item
				// match.
				if (attribute.IsPrimaryAttribute) {
					sb.AppendLine(localizationRo.LocalizeSafe(attribute.StatData.NameKey));
				}
			}

			foreach (var vestigeSetData in equipmentData.GetVestigeSetDatas()) {
				sb.AppendLine(localizationRo.LocalizeSafe(vestigeSetData.NameKey));
			}

			return sb.ToString();
		}
	}
}
