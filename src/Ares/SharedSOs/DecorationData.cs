/*
 * Describes a decoration asset: an editable name, a tag, collision settings and an Addressables
 * reference to its asset, with writes routed through EditorOnlySetter.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares.SharedSOs
{
    public sealed class DecorationData : BaseData, ICollidable, IAssetAddress
    {
        public string Name
        {
            get => decorationName;
            set => EditorOnlySetter.Set(ref decorationName, value);
        }
        
        public DecorationTag DecorationTag => decorationTag;
        
        [SerializeField] private string decorationName = "";
        /// <summary>
        /// New assets start with static capsule collision built from the two values 1 and 1.
        /// </summary>
        [SerializeField] private CollisionData collisionData = new CollisionData(CollisionType.Static, CollisionShape.Capsule,
            1, 1);
        [SerializeField] private AssetReference assetAddress;
        [SerializeField] private DecorationTag decorationTag;
        public CollisionData GetCollisionData() => collisionData;
        public string AssetAddress
        {
            // Yields the reference's GUID, or an empty string when no reference is assigned.
            get => assetAddress?.AssetGUID ?? string.Empty;
            // Wraps the given string in a new AssetReference, which takes it as an asset GUID.
            set => EditorOnlySetter.Set(ref assetAddress, new AssetReference(value));
        }
        public void SetCollisionData(CollisionData setCollisionData)
        {
            EditorOnlySetter.Set(ref collisionData, setCollisionData);
        }
    }
}
