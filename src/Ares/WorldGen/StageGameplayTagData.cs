/*
 * Editor-made asset describing one stage gameplay tag. It holds localized name and description
 * keys, three sprite references, tag aliases, an encounter challenge type and an optional
 * interactable to spawn. The properties expose the sprites as address strings rather than as asset
 * references.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares.WorldGen
{
    [CreateAssetMenu(menuName = "Artemis/WorldEd/Stage Gameplay Tag Data")]
    public class StageGameplayTagData : BaseData
    {
        /// <summary>
        /// Holds a localization key, not display text; it is exposed as DisplayNameKey.
        /// </summary>
        [Localize]
        [SerializeField] private string displayName = string.Empty;
        [Localize]
        [SerializeField] private string description = string.Empty;

        [SerializeField] private AssetReferenceSprite iconDefault;
        [SerializeField] private AssetReferenceSprite iconAlternate;
        [SerializeField] private AssetReferenceSprite iconSelected;
        [SerializeField] private bool showInLegend = true;
        [ConnectionDescriptorReference(ConnectionDescriptorType.GameplayTag)]
        [SerializeField] private List<string> tagAliases = new List<string>();
        [SerializeField] private CombatEncounterChallengeType encounterChallengeType;
        [SerializeField] private InteractableData interactableToSpawn = null;

        public string DisplayNameKey => displayName;
        public string DescriptionKey => description;
        /// <summary>
        /// An unset reference, or a runtime key that is not a string, gives an empty string instead
        /// of null. The same holds for the two properties below.
        /// </summary>
        public string SpriteAddressDefault => iconDefault?.RuntimeKey as string ?? string.Empty;
        public string SpriteAddressAlternate => iconAlternate?.RuntimeKey as string ?? string.Empty;
        public string SpriteAddressSelected => iconSelected?.RuntimeKey as string ?? string.Empty;
        public bool ShowInLegend => showInLegend;
        public List<string> TagAliases => tagAliases;
        public InteractableData InteractableToSpawn => interactableToSpawn;
        public CombatEncounterChallengeType EncounterChallengeType => encounterChallengeType;
    }
}
