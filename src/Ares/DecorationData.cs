/*
 * Holds the data for a placeable decoration: a name, collision data, an addressable prefab and a
 * tag. Its setters go through EditorOnlySetter rather than writing the fields directly. When no
 * collision data is serialized, it defaults to type none, a cube shape and two dimensions of 1.0.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares {
    public sealed class DecorationData : BaseData, ICollidable, IAssetAddress {
        [SerializeField] private string decorationName = "";

        public string Name {
            get => this.decorationName;
            set => EditorOnlySetter.Set(ref this.decorationName, value);
        }

        [SerializeField] private CollisionData collisionData = new CollisionData(
            CollisionType.none, CollisionShape.cube, 1.0f, 1.0f);

        [SerializeField] private AssetReference assetAddress;

        [SerializeField] private DecorationTag decorationTag;
        public DecorationTag DecorationTag => this.decorationTag;

        /// <summary>
        /// Returns the stored CollisionData instance itself.
        /// </summary>
        public CollisionData GetCollisionData() { return this.collisionData; }

        /// <summary>
        /// The getter returns the reference's AssetGUID, or empty if it is unassigned. The setter
        /// wraps the given string in a new AssetReference, so the value written is treated as an
        /// asset GUID.
        /// </summary>
        public string AssetAddress {
            get => this.assetAddress?.AssetGUID ?? string.Empty;
            set => EditorOnlySetter.Set(ref this.assetAddress, new AssetReference(value));
        }

        public void SetCollisionData(CollisionData setCollisionData) {
            EditorOnlySetter.Set(ref this.collisionData, setCollisionData);
        }
    }
}
