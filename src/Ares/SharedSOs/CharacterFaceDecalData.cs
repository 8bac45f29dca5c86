/*
 * Describes a character face decal: a name key, primary and secondary asset references, a decal
 * type, an icon sprite, a fixed-point position offset and a default tint, all exposed read-only.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using FixedPointy;

namespace LansaLix.Ares.SharedSOs;

public sealed class CharacterFaceDecalData : BaseData, INameable, IAssetAddress, IAssetAddressIcon
{
    [Localize(false)]
    [SerializeField]
    private string faceDecalName = string.Empty;
    [SerializeField]
    private AssetReference assetAddress;
    [SerializeField]
    private AssetReference secondaryAssetAddress;
    [SerializeField]
    private CharacterFaceDecalType decalType;
    [SerializeField]
    private AssetReferenceSprite assetAddressIcon;
    [SerializeField]
    private FixVec2 positionOffset = new(new Fix(0.5f), new Fix(0.5f));
    [SerializeField]
    private FixColor3 defaultTint = FixColor3.White;

    public string NameKey => faceDecalName;
    public string DebugName => $"{nameof(CharacterFaceDecalData)}-{name} ({NameKey} {Guid})";

    /// <summary>
    /// The two asset addresses return each reference's AssetGUID, while the icon returns its
    /// runtime key as a string. Any unassigned reference gives an empty string instead of null.
    /// </summary>
    public string AssetAddress => assetAddress?.AssetGUID ?? string.Empty;
    public string SecondaryAssetAddress => secondaryAssetAddress?.AssetGUID ?? string.Empty;
    public string AssetAddressIcon => assetAddressIcon?.RuntimeKey as string ?? string.Empty;
    public CharacterFaceDecalType DecalType => decalType;
    public FixVec2 PositionOffset => positionOffset;
    public FixColor3 DefaultTint => defaultTint;
}
