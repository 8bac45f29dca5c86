/*
 * Editor-authored data that links an interactable to a world-generation stage, along with an
 * addressable icon, other books to exclude and player record conditions. The list properties
 * return the serialized lists themselves, so a caller that adds or removes entries changes the
 * asset.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares
{
    public sealed class StageBookData : BaseData, IAssetAddressIcon
    {
        [SerializeField, AssertNotNull]
        InteractableData interactableData;

        [SerializeField, AssertNotNull]
        WorldGen.Stage targetStage;


        [SerializeField]
        private AssetReferenceSprite assetAddressIcon;

        [SerializeField]
        List<StageBookData> booksExcludedWhenSelected = new List<StageBookData>();
        [SerializeField]
        List<PlayerRecordCondition> playerRecordConditions = new List<PlayerRecordCondition>();

        public InteractableData InteractableData => interactableData;

        public WorldGen.Stage TargetStage => targetStage;

        public List<StageBookData> BooksExcludedWhenSelected => booksExcludedWhenSelected;

        /// <summary>
        /// Yields the icon's runtime key when the reference is set and its key is a string, and an
        /// empty string otherwise, so callers never get null.
        /// </summary>
        public string AssetAddressIcon => assetAddressIcon?.RuntimeKey as string ?? string.Empty;

        public List<PlayerRecordCondition> PlayerRecordConditions => playerRecordConditions;
    }
}
