/*
 * Holds the player's collection as plain wrapper objects around game data, each pairing the data
 * with mutable flags such as locked or mastered that the UI reads. Abilities form a tree: each
 * AbilityWrapper wraps its ascensions as further AbilityWrappers and its main upgrades as
 * AugmentWrappers sorted for display. CopyTo gives another instance its own lists that hold the
 * same wrapper objects.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using System.Collections.Generic;

namespace LansaLix {
	public sealed class PlayerCollectionsWrapper {
		public sealed class VestigeWrapper {
			public readonly EquipmentData equipmentData;
			public bool isLocked;
			public bool isMastered;

			public VestigeWrapper(EquipmentData setEquipmentData) {
				equipmentData = setEquipmentData;
			}
		}

		public sealed class AugmentWrapper {
			public readonly AbilityUpgradeData abilityUpgradeData;
			public bool isLocked;

			public AugmentWrapper(AbilityUpgradeData setAbilityUpgradeData) {
				abilityUpgradeData = setAbilityUpgradeData;
			}
		}

		public sealed class AbilityWrapper {
			public readonly AbilityData abilityData;
			public bool isLocked;
			public readonly List<AbilityWrapper> ascenionAbilityWrappers = new();
			public readonly List<AugmentWrapper> augmentWrappers = new();

			public AbilityWrapper(AbilityData setAbilityData, LocalizationSystem.State.IReadonly localizationRo) {
				abilityData = setAbilityData;
				// This is recursive, so an ascension's own ascensions are wrapped too, and all of
				// them share one localization state.
				foreach (var ascension in abilityData.Ascensions) {
					ascenionAbilityWrappers.Add(new AbilityWrapper(ascension, localizationRo));
				}

				foreach (var augmentUpgradeData in abilityData.MainUpgrades) {
					augmentWrappers.Add(new AugmentWrapper(augmentUpgradeData));
				}

				// Orders by rarity ascending, then by localized name ignoring case, so two
				// upgrades of equal rarity named "Bolt" and "arc" sort "arc" first.
				augmentWrappers.Sort((a, b) => {
					var rarityA = a.abilityUpgradeData.Rarity;
					var rarityB = b.abilityUpgradeData.Rarity;
					if (rarityA != rarityB) {
						return rarityA.CompareTo(rarityB);
					}

					var nameA = localizationRo.Localize(a.abilityUpgradeData.NameKey, null);
					var nameB = localizationRo.Localize(b.abilityUpgradeData.NameKey, null);
					return string.Compare(nameA, nameB, System.StringComparison.InvariantCultureIgnoreCase);
				});
			}
		}

		public sealed class ConsumableWrapper {
			public enum ConsumableType {
				Potion,
				Fish,
				Key,
			}

			public readonly EquipmentData consumableData;
			public readonly ConsumableType consumableType;
			public bool isLocked;

			public ConsumableWrapper(EquipmentData setConsumableData, ConsumableType setConsumableType) {
				consumableData = setConsumableData;
				consumableType = setConsumableType;
			}
		}

		public List<VestigeWrapper> vestigeWrappers = new();
		public List<AbilityWrapper> abilityWrappers = new();
		public List<ConsumableWrapper> consumableWrappers = new();

		public void CopyTo(PlayerCollectionsWrapper other) {
			// Only the lists are new, so a change to isLocked on a wrapper is seen through both
			// instances, while adding to one list leaves the other unchanged.
			other.vestigeWrappers = new List<VestigeWrapper>(vestigeWrappers);
			other.abilityWrappers = new List<AbilityWrapper>(abilityWrappers);
			other.consumableWrappers = new List<ConsumableWrapper>(consumableWrappers);
		}
	}
}
