/*
 * Defines a villain as an asset: localization keys for name and description, its stage and combat
 * encounter, two interactables, the unit it fights as, and Addressables sprite references for a
 * HUD icon and a banner. The properties return the fields unchanged, except the two address
 * getters, which turn the sprite references into strings.
 */
using LansaLix.Ares.WorldGen;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares
{
    public sealed class VillainData : BaseData, INameable, IDescribeable, IAssetAddressIcon
    {
        public string NameKey => displayName;
        public string DescriptionKey => description;
        
        public Stage Stage => stage;
        public CombatEncounter CombatEncounter => combatEncounter;

        public InteractableData VoteInteractable => voteInteractable;
        public InteractableData AdvanceToVillainInteractable => advanceToVillainInteractable;
        public UnitData VillainUnit => villainUnit;

        /// <summary>
        /// Both addresses take the reference's RuntimeKey as a string, so a null reference or a key
        /// that is not a string yields an empty string.
        /// </summary>
        public string AssetAddressIcon => assetAddressHudIcon?.RuntimeKey as string ?? string.Empty;

        public string AssetAddressBanner => assetAddressBanner?.RuntimeKey as string ?? string.Empty;

        [Localize] [SerializeField] string displayName = string.Empty;
        [Description] [Localize][SerializeField] string description = string.Empty;
        [SerializeField][AssertNotNull] Stage stage;
        [AssertNotNull] [SerializeField] CombatEncounter combatEncounter;
        [AssertNotNull] [SerializeField] InteractableData voteInteractable;
        [SerializeField][AssertNotNull] InteractableData advanceToVillainInteractable;
        [SerializeField][AssertNotNull] UnitData villainUnit;
        [SerializeField] AssetReferenceSprite assetAddressHudIcon;
        [SerializeField] AssetReferenceSprite assetAddressBanner;
    }
}
