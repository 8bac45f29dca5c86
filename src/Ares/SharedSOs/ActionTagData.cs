/*
 * Tag asset that forwards its name key, description key, icon address and player record to a
 * serialized HelperData. It also builds a debug name from the asset name, name key and Guid.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    public sealed class ActionTagData : BaseData, INameable, IDescribeable, IAssetAddressIcon
    {
        /// <summary>
        /// Marked AssertNotNull because every property dereferences it. If it is left unassigned,
        /// any property access throws a NullReferenceException.
        /// </summary>
        [SerializeField]
        [AssertNotNull]
        private HelperData helperData;

        public string NameKey
        {
            get
            {
                return helperData.NameKey;
            }
        }

        public string DebugName => $"ActionTagData-{name} ({NameKey} {Guid})";

        public string DescriptionKey
        {
            get
            {
                return helperData.DescriptionKey;
            }
        }

        public string AssetAddressIcon
        {
            get
            {
                return helperData.AssetAddressIcon;
            }
        }

        public PlayerRecordVariableData PlayerRecord
        {
            get
            {
                return helperData.PlayerRecord;
            }
        }
    }
}
