using System.Collections.Generic;
using FixedPointy;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// A totem placed on the board: its model, its collision and the auras it gives units within
    /// AuraRange.
    /// </summary>
    [LocTable("SoTotemDataStringTable")]
    public sealed class TotemData : BaseData, INameable, IDescribeable, ICollidable, IAssetAddress
    {
        [SerializeField]
        [Localize(false)]
        private string totemName = string.Empty;

        [Description]
        [Localize(false)]
        [SerializeField]
        private string description = string.Empty;

        [SerializeField]
        private AssetReference assetAddress;

        [SerializeField]
        private CollisionData collisionData = new CollisionData(CollisionType.Static, CollisionShape.Capsule, 1, 1);

        /// <summary>
        /// Measured from the totem to the edge of a unit's targeting radius.
        /// </summary>
        [SerializeField]
        private Fix auraRange;

        [SerializeField]
        private List<TotemAuraData> auras = new List<TotemAuraData>();

        public string NameKey => totemName;
        public string DescriptionKey => description;
        public string DebugName => $"{nameof(TotemData)}-{name} ({NameKey} {Guid})";
        public string AssetAddress => assetAddress?.AssetGUID ?? string.Empty;
        public Fix AuraRange => auraRange;
        public IReadOnlyList<TotemAuraData> Auras => auras;

        public CollisionData GetCollisionData() => collisionData;
    }
}
