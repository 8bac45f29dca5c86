/*
 * A designer-authored asset for one stage gameplay tag. It holds localization keys for name and
 * description, three addressable icons, a legend flag, tag aliases, an encounter challenge type
 * and an interactable to spawn. Each field is exposed through a read-only property.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares.SharedSOs.WorldGen
{
    [CreateAssetMenu(menuName = "Artemis/WorldEd/Stage Gameplay Tag Data")]
    public class StageGameplayTagData : BaseData
    {
        [SerializeField, Localize(false)] private string displayName = String.Empty;
        [SerializeField, Localize(false)] private string description = String.Empty;
        [SerializeField] private AssetReferenceSprite iconDefault = default;
        [SerializeField] private AssetReferenceSprite iconAlternate = default;
        [SerializeField] private AssetReferenceSprite iconSelected = default;
        /// <summary>
        /// Defaults to true, so a newly created asset has the flag set until a designer clears it.
        /// </summary>
        [SerializeField] private bool showInLegend = true;
        /// <summary>
        /// The aliases are gameplay tag strings, and the attribute tells the editor to treat them
        /// as GameplayTag references.
        /// </summary>
        [SerializeField, ConnectionDescriptorReference(ConnectionDescriptorType.GameplayTag)] private List<string> tagAliases = new List<string>();
        [SerializeField] private CombatEncounterChallengeType encounterChallengeType = default;
        [SerializeField] InteractableData interactableToSpawn = default;

        public string DisplayNameKey => displayName;
        public string DescriptionKey => description;
        /// <summary>
        /// The three sprite addresses follow the same rule: an empty string when the reference is
        /// unset or its key is not a string.
        /// </summary>
        public string SpriteAddressDefault => (iconDefault?.RuntimeKey as string) ?? string.Empty;
        public string SpriteAddressAlternate => (iconAlternate?.RuntimeKey as string) ?? string.Empty;
        public string SpriteAddressSelected => (iconSelected?.RuntimeKey as string) ?? string.Empty;
        public bool ShowInLegend => showInLegend;
        public List<string> TagAliases => tagAliases;
        public InteractableData InteractableToSpawn => interactableToSpawn;
        public CombatEncounterChallengeType EncounterChallengeType => encounterChallengeType;
    }
}
