/*
 * Describes one character face decal: a localization name key, primary and secondary asset
 * references, a decal type, an icon sprite, a fixed-point position offset and a default tint. It
 * meets the asset address interfaces by turning each reference into a string, and an empty string
 * stands for an unassigned reference.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares
{
    public sealed class CharacterFaceDecalData : BaseData, INameable, IAssetAddress, IAssetAddressIcon
    {
        [SerializeField]
        [Localize(false)]
        private string faceDecalName = string.Empty;
        [SerializeField]
        private AssetReference assetAddress;
        [SerializeField]
        private AssetReference secondaryAssetAddress;
        [SerializeField]
        private CharacterFaceDecalType decalType;
        [SerializeField]
        private AssetReferenceSprite assetAddressIcon;
        /// <summary>
        /// Starts at (0.5, 0.5), with each float converted to a fixed-point value when the field is
        /// initialized.
        /// </summary>
        [SerializeField]
        private FixedPointy.FixVec2 positionOffset = new FixedPointy.FixVec2(new FixedPointy.Fix(0.5f), new FixedPointy.Fix(0.5f));
        [SerializeField]
        private FixColor3 defaultTint = FixColor3.White;

        public string NameKey => faceDecalName;
        public string DebugName => $"CharacterFaceDecalData-{name} ({NameKey} {Guid})";

        /// <summary>
        /// The two decal addresses use the reference's AssetGUID, while the icon uses its
        /// RuntimeKey cast to a string. All three fall back to an empty string when the reference
        /// is null.
        /// </summary>
        public string AssetAddress => this.assetAddress?.AssetGUID ?? string.Empty;
        public string SecondaryAssetAddress => this.secondaryAssetAddress?.AssetGUID ?? string.Empty;
        public string AssetAddressIcon => this.assetAddressIcon?.RuntimeKey as string ?? string.Empty;
        public CharacterFaceDecalType DecalType => this.decalType;
        public FixedPointy.FixVec2 PositionOffset => this.positionOffset;
        public FixColor3 DefaultTint => this.defaultTint;
    }
}
