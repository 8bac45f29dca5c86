/*
 * Describes a villain as a data asset. It holds name and description keys for localisation, the
 * stage, combat encounter and unit the villain uses, two interactables, and addressable sprites
 * for a HUD icon and a banner. It implements the naming, description and icon interfaces, so code
 * written against those interfaces can read NameKey, DescriptionKey and AssetAddressIcon without
 * knowing this type. The sprite references are turned into string addresses only when a property
 * is read.
 */
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares.SharedSOs
{
    [LocalizeGenerateDataKeys]
    public sealed class VillainData : BaseData, INameable, IDescribeable, IAssetAddressIcon
    {
        [Localize(false), SerializeField]
        private string displayName = string.Empty;

        [Localize(false), SerializeField] [Description]
        private string description = string.Empty;

        /// <summary>
        /// The fields marked AssertNotNull are expected to be filled in the asset. The two sprite
        /// references below carry no such mark and may be left unassigned.
        /// </summary>
        [SerializeField] [AssertNotNull]
        private Stage stage;

        [SerializeField] [AssertNotNull]
        private CombatEncounter combatEncounter;

        [SerializeField] [AssertNotNull]
        private InteractableData voteInteractable;
        
        [SerializeField] [AssertNotNull]
        private InteractableData advanceToVillainInteractable;
        
        [SerializeField] [AssertNotNull]
        private UnitData villainUnit;
        
        [SerializeField] 
        private AssetReferenceSprite assetAddressHudIcon;
        [SerializeField]
        private AssetReferenceSprite assetAddressBanner;
        
        /// <summary>
        /// The stored display name and description strings are handed out as keys, matching what
        /// the naming and description interfaces ask for.
        /// </summary>
        public string NameKey => displayName;
        public string DescriptionKey => description;
        public Stage Stage => stage;
        public CombatEncounter CombatEncounter => combatEncounter;
        public InteractableData VoteInteractable => voteInteractable;
        public InteractableData AdvanceToVillainInteractable => advanceToVillainInteractable;
        public UnitData VillainUnit => villainUnit;
        
        public string AssetAddressIcon
        {
            get
            {
                // If the field is null, the null-conditional gives null, and "as string" gives
                // null when RuntimeKey is not a string. The ?? operator turns either case into
                // string.Empty, so callers never receive null.
                return assetAddressHudIcon?.RuntimeKey as string ?? string.Empty;
            }
        }

        public string AssetAddressBanner
        {
            get
            {
                // Uses the same conversion as AssetAddressIcon, but for the banner sprite, and
                // likewise returns string.Empty instead of null.
                return assetAddressBanner?.RuntimeKey as string ?? string.Empty;
            }
        }
    }
}
